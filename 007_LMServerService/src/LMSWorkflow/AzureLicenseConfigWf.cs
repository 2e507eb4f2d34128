/*
 * Registers this License Manager Server (LMS) with Azure table storage for a customer under either
 * a PAYG or a BYOL license. The caller sets the input properties, including LicenseType (which
 * picks the license table), and then calls one of the two Execute methods. That method runs a
 * chain of steps on a background thread: validation, storage setup, registry entries and table
 * inserts. Each step reports failure through an empty string or false, and the chain stops at the
 * first failure. The outcome is only visible through ProgressVal and ProgressMsg, where -1 marks a
 * failure and 100 marks success.
 */
using AzureTSProviderLib;
using EventLoggerLib;
using LMServerService.Helpers;
using LMServerService.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

namespace LMServerService.LMSWorkflow
{
	/// <summary>
	/// Holds the registration inputs and the progress state for one registration run; the private
	/// helpers are only called from the threads that the public Execute methods start.
	/// </summary>
	internal class AzureLicenseConfigWf
    {
		#region Member Fields 

		/// <summary>
		/// Runs the PowerShell calls that fetch the SKU and create the storage account; both take
		/// the same six input properties.
		/// </summary>
		readonly PowershellExecutor _powershellExeObj = new PowershellExecutor();
		/// <summary>
		/// Writes the storage host, account and share values into the registry in
		/// CreateLicenseEntry.
		/// </summary>
		readonly ServerRegistryEntry _servRegObj = new ServerRegistryEntry();
        private string _licenseType;
        /// <summary>
        /// Set only by the LicenseType setter, so LicenseType must be assigned before validation or
        /// the table inserts build an AzureTSProvider from it.
        /// </summary>
        private string _licenseTableName;
        /// <summary>
        /// Each Execute call overwrites this with a new thread and starts it without waiting for
        /// it.
        /// </summary>
        private Thread _thWfExecutor;

        #endregion	

		#region Properties 

        /// <summary>
        /// These inputs are passed unchanged to the PowerShell calls; StorageAccountName is also
        /// stored as the customer name in both table entities.
        /// </summary>
        public string StorageAccountName { get; internal set; }
		public string StorageAccountPassword { get; internal set; }
		public string ResourceGroup { get; internal set; }
		public string SubscriptionId { get; internal set; }
        public string VmName { get; internal set; }
        public string CustomerId { get; internal set; }
        /// <summary>
        /// Setting this property also chooses the license table, compared case-insensitively:
        /// "BYOL" selects licenseMaster and "PayG" selects licenseMasterAz.
        /// </summary>
        public string LicenseType
        {
            get
            {
                return _licenseType;
            }
            internal set
            {
                _licenseType = value;
                switch (_licenseType.ToLower())
                {
                    case "byol":
                        _licenseTableName = "licenseMaster";
                        break;
                    case "payg":
                        _licenseTableName = "licenseMasterAz";
                        break;
                    // Any other value is stored but leaves _licenseTableName as it was before.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Written from the worker thread; any other thread reads only the most recent pair of
        /// values set by SetProgressMessage.
        /// </summary>
        public int ProgressVal { get; set; }
        public string ProgressMsg { get; set; }

        #endregion

        #region Member functions 

        /// <summary>
        /// Logs every workflow message under the LMService category with the WorkFlow event id.
        /// </summary>
        void writeSystemMessage(string message, EventLogEntryType entrytype)
        {
			Program.EventLogger.WriteToLog(message, entrytype,(EventLoggerLib.CategoryType)CategoryTask.LMService, (EventIdType)EventIdType.WorkFlow);
        }

        void SetProgressMessage(int val, string message)
        {
            ProgressVal = val;
            ProgressMsg = message;
        }

        /// <summary>
        /// Returns false with a user-facing message in errorResult, and that message becomes the
        /// progress text. On success errorResult stays "SUCCESS". Storage and other exceptions are
        /// caught here and also return false.
        /// </summary>
        bool ValidateInputParams(out string errorResult)
        {
            errorResult = "SUCCESS";

            try
            {
                string lmsGUID = LicenseMgrService.LicenseManagerGUID;
                // Without a GUID this server has no row key for lmsMaster, so registration stops.
                if (string.IsNullOrEmpty(lmsGUID))
                {
                    Program.EventLogger.WriteToLog("[License Registration] LMS identifier missing! Registration process cannot be completed. ", EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.LMService, (EventIdType)EventIdType.WorkFlow);
                    errorResult = "LMS identifier missing! Registration process cannot be completed.";
                    return false;
                }

                AzureTSProvider tableStorageProviderForLMS = new AzureTSProvider("lmsMaster");
                // Loads every lmsMaster row once, and both duplicate checks below scan this same
                // list.
                var lstFromLMS = tableStorageProviderForLMS.GetAll<LMSMasterEntity>(nameof(LMSMasterEntity));
                // Blocks a second registration of the same customer on any server.
                if (lstFromLMS.FirstOrDefault(entry => entry.CustomerID == CustomerId) != null)
                {
                    errorResult = string.Format("Multiple registration request. The customer [{0}] has already been registered with LMS. ", CustomerId);
                    Program.EventLogger.WriteToLog("[License Registration]" + errorResult, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.LMService, (EventIdType)EventIdType.WorkFlow);
                    return false;
                }

                // Blocks this server from being registered twice, because RegisterLMSInAzTable
                // later inserts an entity built from this same GUID.
                if (lstFromLMS.FirstOrDefault(entry => entry.RowKey == lmsGUID) != null)
                {
                    errorResult = "Multiple registration request. The LMS has already been registered for a customer.";
                    Program.EventLogger.WriteToLog("[License Registration]" + errorResult, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.LMService, (EventIdType)EventIdType.WorkFlow);
                    return false;
                }

                //verify customer exists in the LMS license database. 
                AzureTSProvider tableStorageProviderForLicenseMgr = new AzureTSProvider(_licenseTableName);
                // The license row is looked up by customer id in the table chosen by LicenseType.
                var licenseInfoFromDb = tableStorageProviderForLicenseMgr.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, CustomerId);
                if (licenseInfoFromDb != null)
                {
                    // PAYG creates its own license row later in CreateLicenseEntryInAzTable, so an
                    // existing row means the customer was already registered.
                    if (LicenseType.ToLower() == "payg")
                    {
						errorResult = "A Customer with ID => [" + CustomerId + "] has already been registered with the License Server";
						Program.EventLogger.WriteToLog("[License Registration]" + errorResult, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.Platform, (EventIdType)EventIdType.Platform);
                        return false;
                    }
                }
                else
                {
                    // BYOL never inserts a license row, so the customer must already have one.
                    if (LicenseType.ToLower() == "byol")
                    {
						errorResult = "A Customer with ID => [" + CustomerId + "] is not a valid customer entry.";
						Program.EventLogger.WriteToLog("[License Registration]" + errorResult, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.Platform, (EventIdType)EventIdType.Platform);
                        return false;
                    }
                }
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException ex)
            {
                // Storage failures get a generic message for the user, while the log receives the
                // exception text.
                errorResult = "[Exception] Connection to the license inventory failed. Please check LMS logs for more details";
                Program.EventLogger.WriteToLog("[License Registration] Connection to the license inventory failed. \nSystem Error:\n" + ex.Message, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.Platform, (EventIdType)EventIdType.Platform);
                return false;
            }
            catch (Exception ex)
            {
                Program.EventLogger.WriteToLog("[License Registration] Failed to validate the customer with ID => [" + CustomerId + "]\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, (EventLoggerLib.CategoryType)CategoryTask.Platform, (EventIdType)EventIdType.Platform);
                errorResult = "[Exception] Failed to validate the customer with ID => [" + CustomerId + "]";
                return false;
            }

            return true;
        }

		/// <summary>
		/// Returns the SKU string, or an empty string if the script returns nothing or throws;
		/// callers test only for string.Empty.
		/// </summary>
		string GetSKUFromAzure()
		{
			string azureSku;

			try
			{
                azureSku = _powershellExeObj.FetchSku(StorageAccountName, StorageAccountPassword,
                    SubscriptionId, ResourceGroup, VmName, CustomerId);

                if (azureSku == string.Empty)
				{
					writeSystemMessage("Failed to retrive SKU from license authority.", EventLogEntryType.Error);
				}
				else
				{
					writeSystemMessage(string.Format("Retrived Sku For :{0}", VmName), EventLogEntryType.Information);
				}
			}
			catch (Exception ex)
			{
				writeSystemMessage(string.Format("Failed to retrive SKU. System error:\n {0}",ex.Message), EventLogEntryType.Error);
				azureSku = string.Empty;
			}

			return azureSku;
		}

		/// <summary>
		/// Returns the storage details from the script, or an empty string on any failure. The PAYG
		/// workflow passes the SKU in, and BYOL uses the default.
		/// </summary>
		string ConfigureAzureStorage(string azureSku="")
		{
			string azureStorageInfo;

			try
			{
				azureStorageInfo = _powershellExeObj.CreateAzureStorage(StorageAccountName, StorageAccountPassword,
					SubscriptionId, ResourceGroup, VmName, CustomerId);
				if (azureStorageInfo == string.Empty)
				{
					writeSystemMessage("Failed to create storage account for ", EventLogEntryType.Error);
				}
				else
				{
					writeSystemMessage("Successfully created storage account", EventLogEntryType.Information);
				}
			}
			catch (Exception ex)
			{
				writeSystemMessage(string.Format("Failed to create storage account. System error:\n {0}", ex.Message), EventLogEntryType.Error);
				azureStorageInfo = string.Empty;
			}

			return azureStorageInfo;
		}

		/// <summary>
		/// Expects at least three '|'-separated fields in azureStorageInfo. Fewer fields throw
		/// IndexOutOfRangeException, which is caught and returns false.
		/// </summary>
		bool CreateLicenseEntry(string azureStorageInfo)
		{
			bool success = false;

			try
			{
                var values = azureStorageInfo.Split('|');
                // An empty third field, logged as the share name, fails the step without writing
                // to the registry.
                if (!string.IsNullOrEmpty(values[2]))
                {
                    // The first field is the account name, which becomes the Azure Files host, for
                    // example "acct" gives "acct.file.core.windows.net".
                    string storageHost = values[0] + ".file.core.windows.net";
                    var storageEntryResult = _servRegObj.CreateRegistryEntries(storageHost, values[0], values[1], values[2]);
                    // The registry helper reports failure in its returned text, not by throwing,
                    // so any result containing "Failed" counts as a failure.
                    if (storageEntryResult.Contains("Failed"))
                    {
                        writeSystemMessage("Failed to create license entry", EventLogEntryType.Error);
                    }
                    else
                    {
                        writeSystemMessage("License registry entries created .", EventLogEntryType.Information);
                        success = true;
                    }
                }
                else
                {
                    writeSystemMessage("Failed to retrive the share name for the storage account", EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
			{
				writeSystemMessage(string.Format("Failed to create storage registry entry. System error:\n {0}", ex.Message), EventLogEntryType.Error);
			}

			return success;
		}

		bool CreateLicenseEntryInAzTable(string sku)
		{
			bool success = true;

			try
			{
				// Takes the third '-'-separated segment of the SKU and reads its first five
				// characters as the edge count. For example, a segment starting "00050" gives
				// EdgeCount 50. A shorter SKU or a non-numeric value throws and makes the method
				// return false.
				string edgeCount = sku.Split('-')[2].Substring(0, 5);
				DateTime licenseExpiry = new DateTime(2050, 1, 1);
				AzureTSProvider tableStorageProvider = new AzureTSProvider(_licenseTableName);
				// Only the edge count comes from the SKU; the core, user and backend capacity
				// counts are zero and the expiry date is a constant.
				LicenseMasterEntity entity = new LicenseMasterEntity(CustomerId)
				{
					CustomerName = StorageAccountName,
					EdgeCount = Convert.ToInt32(edgeCount),
					LicenseExpiryDate = licenseExpiry,
					CoreCount = 0,
					UserCount = 0,
					BackendCapacity = 0
				};
				tableStorageProvider.Insert<LicenseMasterEntity>(entity);
				writeSystemMessage("License Master table configured for customer .", EventLogEntryType.Information);
			}
			catch (Exception ex)
			{
				writeSystemMessage(string.Format("Failed to create license master table entry. System error:\n {0}", ex.Message), EventLogEntryType.Error);
				success = false;
			}

			return success;
		}

        /// <summary>
        /// Runs last in both workflows, so this server is recorded in lmsMaster only after its
        /// license setup succeeded. A later registration attempt is then rejected by
        /// ValidateInputParams.
        /// </summary>
        bool RegisterLMSInAzTable()
        {
            bool success = true;
            try
            {
                AzureTSProvider tableStorageProvider = new AzureTSProvider("lmsMaster");
                string machineName = Dns.GetHostName();
                string serverIpV4 = Utilities.GetIpv4Address(machineName);

                // Records the local host name and its IPv4 address, and stores the license type in
                // lower case.
                LMSMasterEntity entity = new LMSMasterEntity(LicenseMgrService.LicenseManagerGUID)
                {
                    CustomerID = CustomerId,
                    CustomerName = StorageAccountName,
                    IPAddress = serverIpV4,
                    HostName = machineName,
                    LicenseType = LicenseType.ToLower()
                };
                tableStorageProvider.Insert<LMSMasterEntity>(entity);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException adpStorEx)
            {
                writeSystemMessage(string.Format("Storage exception while creating LMS master table entry. System error:\n {0}", adpStorEx.Message), EventLogEntryType.Error);
                success = false;
            }
            catch (Exception ex)
            {
                writeSystemMessage(string.Format("Exception while creating LMS master table entry. System error:\n {0}", ex.Message), EventLogEntryType.Error);
                success = false;
            }
            return success;
        }

        #endregion

        #region Public functions  

        /// <summary>
        /// Returns as soon as the thread starts. The steps must run in this order because the SKU
        /// feeds the table entry and the storage info feeds the registry entries.
        /// </summary>
        public void Execute_PAYG_WorkFlow()
        {
			_thWfExecutor = new Thread(()=>
				{
                SetProgressMessage(15, "Validating registration parameters..");
					
					string validationErrMrssage;
					if (!ValidateInputParams(out validationErrMrssage))
					{
						// -1 together with the validation text is the only signal of failure the
						// caller gets.
						SetProgressMessage(-1, validationErrMrssage);
						return;
					}

                    SetProgressMessage(15, "Retrieving License Information...");
                    string azureSku = GetSKUFromAzure();
					if (azureSku == string.Empty)
					{
						SetProgressMessage(-1, "Failed to retrive License Information. Check License Manager logs for details.");
						return;
					}

                    SetProgressMessage(35, "Performing backend configurations...");
					string azureStorageInfo = ConfigureAzureStorage(azureSku);
					if (azureStorageInfo == string.Empty)
					{
						SetProgressMessage(-1, "Failed to configure backend storage. Check License Manager logs for details.");
						return;
					}

                    SetProgressMessage(65, "Registering license information...");
					if (!CreateLicenseEntry(azureStorageInfo))
					{
						SetProgressMessage(-1, "Failed to register the license.  Check License Manager logs for details.");
						return;
					}

                    // Only PAYG creates the license row, which matches the validation rule that
                    // PAYG customers must not have one yet.
                    if (!CreateLicenseEntryInAzTable(azureSku))
                    {
                        SetProgressMessage(-1, "Failed to register the license.  Check License Manager logs for details.");
                        return;
                    }

                    if (!RegisterLMSInAzTable())
                    {
                        SetProgressMessage(-1, "Failed to register the License Manager Server.Check License Manager logs for details. ");
                        return;
                    }

                    SetProgressMessage(100, "Successfully configured License Manager Server for PAYG.");
				});
            _thWfExecutor.Start();
        }

        /// <summary>
        /// Same chain as PAYG without the SKU fetch and the license row insert, since BYOL
        /// validation requires that row to exist already.
        /// </summary>
        public void Execute_BYOL_WorkFlow()
        {
			_thWfExecutor = new Thread(()=>
				{
					SetProgressMessage(15, "Validating registration parameters..");

					string validationErrMrssage;
					if (!ValidateInputParams(out validationErrMrssage))
					{
						SetProgressMessage(-1, validationErrMrssage);
						return;
					}

                    SetProgressMessage(35, "Performing backend configurations...");
					// Called without a SKU, so it uses the empty default.
					string azureStorageInfo = ConfigureAzureStorage();
					if (azureStorageInfo == string.Empty)
					{
						SetProgressMessage(-1, "Failed configure backend storage. Check License Manager logs for details.");
						return;
					}

                    SetProgressMessage(55, "Registering license information...");
					if (!CreateLicenseEntry(azureStorageInfo))
					{
						SetProgressMessage(-1, "Failed to register the license.  Check License Manager logs for details. ");
						return;
					}

                    SetProgressMessage(75, "Registering the License Manager Server...");
                    if (!RegisterLMSInAzTable())
                    {
                        SetProgressMessage(-1, "Failed to register the License Manager Server.  Check License Manager logs for details. ");
                        return;
                    }

					SetProgressMessage(100, "Successfully configured License Manager Server for BYOL.");
				});

            _thWfExecutor.Start();
        }

        #endregion
    }
}
