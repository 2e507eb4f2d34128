/*
 * Keeps one process-wide manager that binds this license server to a customer and cloud licensing
 * mode, stores the per-customer registration records, and recomputes the customer's license entry
 * from cloud resources. Registration writes an LMS entry, a license master entry and a
 * mode-specific cloud helper. The other Register methods then store connection entries under the
 * helper's customer ID and start a background recount. Recounts come from a timer, from command
 * 128, or from those Register calls, and all of them pass through one lock. Deregistration and
 * re-registration delete the customer's stored records table by table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommonModules;
using LicenseManagerCryptoLib;
using LMServerService.LMSCacher;
using LMServerService.LMSWorkflow.GaldaLorCloudHelper;
using LMServerService.LMSWorkflow.GaldaLorCloudHelper.Azure;
using LMServerService.LMSWorkflow.GaldaLorLicenseAggregator;
using LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora;
using LMServerService.Logger;
using LMServerService.Models;
using LMServerService.StorageProvider;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;


namespace LMServerService.LMSWorkflow
{
    /// <summary>
    /// Only reachable through Instance, because the constructor is private. The constructor
    /// registers command 128 once, when the Lazy value is first built.
    /// </summary>
    class GaldaLorCloudHelperMgr
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the constructor at most once,
        /// even when several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<GaldaLorCloudHelperMgr> LazyInstance = new Lazy<GaldaLorCloudHelperMgr>(() => new GaldaLorCloudHelperMgr());
        /// <summary>
        /// Guards UpdateLicensesFromResource so that only one recount at a time reads and replaces
        /// the license entry, whichever of the timer, command or Task.Run calls started it.
        /// </summary>
        private readonly Object syncRoot = new Object();
        /// <summary>
        /// Set by InitializeCloudHelperManager or by the first successful
        /// RegisterLMSWithCustomerID. Registration checks it for null, so it creates a timer only
        /// when none exists yet.
        /// </summary>
        System.Threading.Timer _updateLicenseTimer;

        /// <summary>
        /// 6 * 60 * 60 * 1000 = 21,600,000 milliseconds, used as the period and, at registration,
        /// also as the first due time.
        /// </summary>
        const int _timerInterval = 6 * 60 * 60 * 1000;    // 6 hours


        public static GaldaLorCloudHelperMgr Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// Null until InitializeCloudHelper succeeds. Methods that read CustomerId or Mode through
        /// it need an earlier successful initialization or registration.
        /// </summary>
        public ICloudProviderHelper CloudHelper
        {
            get
            {
                return _cloudHelper;
            }
        }

        /// <summary>
        /// The command callback hands the recount to Task.Run and returns, so the command
        /// dispatcher is not held while the aggregators run.
        /// </summary>
        private GaldaLorCloudHelperMgr()
        {
            // hook the license update call in the command center
            CommandCenter.AddCommand(128, new GenericCommand<GaldaLorCloudHelperMgr>(this, cmd =>
            {
                // use a task to avoid blocking the current thread
                Task.Run(() => cmd.UpdateLicensesFromResource());
            }));
        }

        /// <summary>
        /// Replaced on every InitializeCloudHelper call. It stays null when the mode is not
        /// recognized or a helper constructor throws.
        /// </summary>
        private ICloudProviderHelper _cloudHelper = null;

        /// <summary>
        /// The helper type is chosen from the lowercased mode, so "AzureCVO" and "azurecvo" both
        /// give an Azure helper. A null mode throws NullReferenceException at ToLower.
        /// </summary>
        private void InitializeCloudHelper(string customerId, string mode)
        {
            // Clearing the old helper first means a failed switch leaves null rather than a helper
            // for the previous customer or mode.
            if (_cloudHelper != null)
            {
                _cloudHelper = null;
            }

            switch (mode.ToLower())
            {
                case "azurecvo":
                case "azureanf":
                case "azurecm":
                    _cloudHelper = new AzureCloudProviderHelper(customerId, mode);
                    break;

                case "awscvo":
                case "awscvs":
                case "awscm":
                    _cloudHelper = new AWSCloudProviderHelper(customerId, mode);
                    break;

                case "gcpcvo":
                case "gcpcvs":
                case "gcpcm":
                    _cloudHelper = new GCPCloudProviderHelper(customerId, mode);
                    break;

                default:
                    // InitializeCloudHelperManager reads this message to tell an LMS that does not
                    // use GaldaLor licensing apart from a real failure.
                    throw new ClientErrorCustomException("ERROR_INVALID_RESOURCE_MODE");
            }
        }

        /// <summary>
        /// Writes a fresh license record for the customer with every count at zero. Real values
        /// arrive only when UpdateLicensesFromResource replaces this record.
        /// </summary>
        private void CreateLicenseMasterEntry(string customerId, string customerName, string mode)
        {
            int edgeCount = 0;

            #region Special case
            // This comparison is case-sensitive against the enum names, unlike the lowercased
            // switch in InitializeCloudHelper.
            if(mode.Equals(GaldaLorLicenseModes.azurecm.ToString()) ||
                mode.Equals(GaldaLorLicenseModes.awscm.ToString()) ||
                mode.Equals(GaldaLorLicenseModes.gcpcm.ToString())) 
            {
                edgeCount = 0;
            }
            #endregion

            // The record is keyed by customer ID. UpdateLicensesFromResource and the cleanup code
            // read and delete it under the LicenseMasterEntity type name with that customer ID.
            CacheProvider licenseCache = new CacheProvider("netapplicenseMaster");

            // CustomerName falls back to the customer ID when the name is null or empty. The
            // year-9999 expiry stays in place until a recount writes the aggregated expiry date.
            LicenseMasterEntity license = new LicenseMasterEntity(customerId)
            {
                BackendCapacity = 0,
                CSGCount = 0,
                Comments = "N.A.",
                CoreCount = 0,
                CustomerName = (string.IsNullOrEmpty(customerName)) ? customerId : customerName,
                EdgeCount = edgeCount,
                LicenseExpiryDate = new DateTime(9999, 12, 31),
                LicenseExtDuration = 0,
                UserCount = 0,                                
            };

            licenseCache.Insert(license, true);
        }

        /// <summary>
        /// Needs CloudHelper to be set, since the customer ID used for the lookup comes from it.
        /// </summary>
        private void UpdateLicensesFromResource()
        {
            // Holding the lock across the read, the aggregation and the Replace stops two
            // overlapping recounts from writing results in an interleaved order.
            lock (syncRoot)
            {
                CacheProvider licenseCache = new CacheProvider("netapplicenseMaster");
                // The license record is looked up by the LicenseMasterEntity type name and the
                // current helper's customer ID.
                LicenseMasterEntity license = licenseCache.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, Instance.CloudHelper.CustomerId);

                // When the record exists, a new GaldaLorLicenseContext goes through an aggregator
                // chain built from the CVS aggregator outward to the CM aggregator. The
                // aggregators write their results into that shared context, which the lines below
                // copy into the record.
                if (license != null)
                {
                    // Create license context
                    LicenseContext licenseContext = new GaldaLorLicenseContext();

                    // Start the recursive, Chain of Responsibility based license aggregator process
                    new CMLicenseAggregator().SetAggregator(new IPALicenseAggregator().SetAggregator(new GaldaLorLicenseAggregator.Zuora.ZuoraLicenseAggregator().SetAggregator(new CMCapacityLicenseAggregator().SetAggregator(new CVOLicenseAggregator().SetAggregator(new CVSLicenseAggregator()))))).Calculate(licenseContext);

                    // Update the license
                    license.EdgeCount = licenseContext.LicenseCount;
                    // EdgeCount, Comments and LicenseExpiryDate are overwritten from the context.
                    // The other fields set in CreateLicenseMasterEntry keep their stored values.
                    license.Comments = licenseContext.GetLicenseAggregationSummary();
                    license.LicenseExpiryDate = licenseContext.LicenseExpiryDate;
                    licenseCache.Replace(typeof(LicenseMasterEntity).Name, Instance.CloudHelper.CustomerId, license, true);

                    PrilaRiaLogger.Instance.log.Information("[CloudHelperMgr] Updating the license count to [{0}]", licenseContext.GetLicenseCount());
                }
                else
                {
                    // A missing record only logs an error and changes nothing. Callers get no
                    // exception.
                    PrilaRiaLogger.Instance.log.Error("[CloudHelperMgr] Failed to find a valid license entry for customer. License update aborted");
                }
            }
        }

        /// <summary>
        /// Timer callback. Every exception is caught and logged here, because an exception left
        /// unhandled on a System.Threading.Timer thread would end the process.
        /// </summary>
        private void OnTimedEvent(Object stateInfo)
        {
            try
            {
                PrilaRiaLogger.Instance.log.Information("[CloudHelperMgr] Resource based license update scheduler triggered.");
                CacheProvider lmsMasterCache = new CacheProvider("lmsMaster");
                // Looks up this server's LMS entry by LicenseManagerGUID. If the server has been
                // deregistered, the timer keeps firing but skips the recount.
                LMSMasterEntity lms = lmsMasterCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                if (lms == null)
                {
                    PrilaRiaLogger.Instance.log.Warning("[CloudHelperMgr] LMS not bound to a customer. Skipping license update check.");
                    return;
                }

                this.UpdateLicensesFromResource();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[CloudHelperMgr] Exception when executing the resource check schduler. Error details:\n{0}", ex.Message);

                PrilaRiaLogger.Instance.log.Error(errMsg);
                PrilaRiaLogger.Instance.log.Error(ex, "Stack Trace");

                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "[CloudHelperMgr] Inner Exception");
                }
            }
        }

        /// <summary>
        /// Deletes the customer's stored records in a fixed order: connection entries, site
        /// metrics, sites, then the license record. It works through StorageProviderHandler rather
        /// than CacheProvider.
        /// </summary>
        private void CleanupCustomerDetails(string customerID)
        {
            try
            {
                // remove all SPNs
                PrilaRiaLogger.Instance.log.Information("[Az-Cleanup] Cleaning up NSS/Zuora credentials...");
                StorageProviderHandler spnCache = new StorageProviderHandler("connectioninfoMaster", false);

                // Each entry returned for the customer ID is deleted by its own partition and row
                // key.
                foreach (ConnectionInfoEntity spn in spnCache.GetAll<ConnectionInfoEntity>(customerID))
                {
                    spnCache.DeleteEntry<ConnectionInfoEntity>(spn.PartitionKey, spn.RowKey);
                }

                // remove all aggregated metrics
                PrilaRiaLogger.Instance.log.Information("[Az-Cleanup] Cleaning up site metrcis...");
                StorageProviderHandler metricCache = new StorageProviderHandler("siteMetrics", false);

                foreach (SiteMetricsEntity metric in metricCache.GetAll<SiteMetricsEntity>(customerID))
                {
                    metricCache.DeleteEntry<SiteMetricsEntity>(metric.PartitionKey, metric.RowKey);
                }

                // remove all sites
                PrilaRiaLogger.Instance.log.Information("[Az-Cleanup] Cleaning up site details...");
                StorageProvider.StorageProviderHandler siteCache = new StorageProvider.StorageProviderHandler("siteMaster", false);

                foreach (SiteMasterEntity site in siteCache.GetAll<SiteMasterEntity>(customerID))
                {
                    siteCache.DeleteEntry<SiteMasterEntity>(site.PartitionKey, site.RowKey);
                }


                // remove license records
                PrilaRiaLogger.Instance.log.Information("[Az-Cleanup] Cleaning up license details...");
                StorageProviderHandler licenseCache = new StorageProviderHandler("netapplicenseMaster", false);
                // The license record is removed by the LicenseMasterEntity type name and the
                // customer ID, matching how CreateLicenseMasterEntry stores it.
                licenseCache.DeleteEntry<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, customerID);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. A re-registration therefore goes on even if
                // only some records were removed.
                PrilaRiaLogger.Instance.log.Error("[Az-Cleanup] Exception generated cleaning up records");
                PrilaRiaLogger.Instance.log.Error("Details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Startup entry point. When this server already has an LMS entry, it rebuilds the cloud
        /// helper from the stored customer ID and license type and starts the timer.
        /// </summary>
        public void InitializeCloudHelperManager()
        {
            PrilaRiaLogger.Instance.log.Information("[CloudHelperMgr] Intializing Cloud Manager Helper...");

            try
            {
                CacheProvider lmsMasterCache = new CacheProvider("lmsMaster");
                LMSMasterEntity lms = lmsMasterCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                if (lms != null)
                {
                    this.InitializeCloudHelper(lms.CustomerID, lms.LicenseType);

                    PrilaRiaLogger.Instance.log.Information("[CloudHelperMgr] Intializing License Update Scheduler...");

                    TimerCallback timerCallback = new TimerCallback(this.OnTimedEvent);
                    // A due time of 0 makes the first recount run right away, then every
                    // 21,600,000 ms after that.
                    _updateLicenseTimer = new System.Threading.Timer(timerCallback, null, 0, _timerInterval);
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information("[CloudHelperMgr] LMS not registered. No initializations required.");
                }
            }
            catch (ClientErrorCustomException ex)
            {
                // The invalid-mode message is logged as information rather than an error, so an
                // LMS whose stored license type is not a GaldaLor mode starts quietly.
                if (ex.Message == "ERROR_INVALID_RESOURCE_MODE")
                {
                    PrilaRiaLogger.Instance.log.Information("[CloudHelperManager] Cloud Helper initialization skipped. LMS not configured for GaldaLor licensing.");
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, "[CloudHelperManager] Exception initializing Cloud Helper Manager");

                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }
            }
        }

        /// <summary>
        /// Binds this server to a customer. Only StorageException is turned into
        /// EXCEPTION_STORAGE_EXCEPTION. The ClientErrorCustomException errors thrown here, and any
        /// other exception, reach the caller unchanged.
        /// </summary>
        public void RegisterLMSWithCustomerID(string customerId, string customerName, string mode)
        {
            try
            {
                bool isLMSReregistration = false;

                // check against multiple registrations
                StorageProviderHandler lmsMasterCache = new StorageProviderHandler("lmsMaster", false);
                // Reads every LMS entry, so the checks below can test both the customer ID and
                // this server's GUID.
                IList<LMSMasterEntity> lmsEntries = lmsMasterCache.GetAll<LMSMasterEntity>(typeof(LMSMasterEntity).Name);
                var existingLMSEntry = lmsEntries.FirstOrDefault(entry => entry.CustomerID == customerId);

                if (existingLMSEntry != null)
                {
                    #region Special case for Cloud Manager customers
                    // A customer that is already registered is let through only in a CM mode and
                    // only from a different server. For example, a customer already bound to
                    // server A, registering from server B in "awscm", is a re-registration. The
                    // same request from server A, or in "azurecvo", throws
                    // ERROR_CUSTOMER_ALREADY_REGISTERED.
                    if (GaldaLorLicenseModes.azurecm.ToString() == mode ||
                        GaldaLorLicenseModes.awscm.ToString() == mode ||
                        GaldaLorLicenseModes.gcpcm.ToString() == mode)
                    {
                        if (existingLMSEntry.RowKey != LicenseMgrService.LicenseManagerGUID)
                        {
                            isLMSReregistration = true;
                        }
                    }
                    #endregion

                    if (!isLMSReregistration)
                    {
                        PrilaRiaLogger.Instance.log.Error("[GaldaLor LMS Registration] Mutiple registration request. The customer [{0}] has already been registered with an LMS. ", customerId);
                        throw new ClientErrorCustomException("ERROR_CUSTOMER_ALREADY_REGISTERED");
                    }
                }

                // Runs after the customer check, so a re-registration still fails if this server
                // is already bound to any customer.
                if (lmsEntries.FirstOrDefault(entry => entry.RowKey == LicenseMgrService.LicenseManagerGUID) != null)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor LMS Registration] Mutiple registration request. The LMS has already been registered for a customer.");
                    throw new ClientErrorCustomException("ERROR_LMS_ALREADY_REGISTERED");
                }

                // register LMS with customer ID
                PrilaRiaLogger.Instance.log.Information("[GaldaLor LMS Registration] Registering information with LMS inventory.");
                // The host name and the IPv4 address resolved from it are stored on the entry.
                // DeRegisterLMS later compares this address with the caller's lmsIP.
                string hostName = Dns.GetHostName();
                string ipAddr = Helpers.Utilities.GetIpv4Address(hostName);

                LMSMasterEntity lms = new LMSMasterEntity(LicenseMgrService.LicenseManagerGUID)
                {
                    CustomerID = customerId,
                    CustomerName = customerId,
                    IPAddress = ipAddr,
                    HostName = hostName,
                    LicenseType = mode
                };

                PrilaRiaLogger.Instance.log.Verbose("LMS Entry -> {@0}", lms);

                // The old customer's data and the other server's LMS entry are removed before the
                // new entry is inserted. The customer then has only this server's entry left.
                if (isLMSReregistration == true)
                {
                    // remove any existing resource entries (this would happen for Cloud Manager re-registration 
                    this.CleanupCustomerDetails(existingLMSEntry.CustomerID);
                    lmsMasterCache.DeleteEntry<LMSMasterEntity>(existingLMSEntry.PartitionKey, existingLMSEntry.RowKey);
                }

                CacheProvider lmsCache = new CacheProvider("lmsMaster");
                lmsCache.Insert(lms, true);

                // create license master entry
                PrilaRiaLogger.Instance.log.Information("[GaldaLor LMS Registration] Registering information with License inventory.");
                // The license record is written before InitializeCloudHelper. If the mode is not
                // recognized, the helper throws after both entries are already stored.
                this.CreateLicenseMasterEntry(customerId, customerName, mode);

                // create the respecitive cloud manager instance
                this.InitializeCloudHelper(customerId, mode);

                // register license trigger timer
                if (_updateLicenseTimer == null)
                {
                    // The first due time here is the full interval, so the first scheduled recount
                    // comes after six hours. Later Register calls start their own recounts sooner.
                    TimerCallback timerCallback = new TimerCallback(this.OnTimedEvent);
                    _updateLicenseTimer = new System.Threading.Timer(timerCallback, null, _timerInterval, _timerInterval);
                }
                PrilaRiaLogger.Instance.log.Information("[GaldaLor LMS Registration] LMS registration completed successfully.");
            }
            catch (StorageException ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor LMS Registration] Exception while connecting to the storage when retrieving LMS information. Error details:\n{0}", ex.Message);
                PrilaRiaLogger.Instance.log.Error(ex, "Storage Exception:");

                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                throw new ClientErrorCustomException("EXCEPTION_STORAGE_EXCEPTION");
            }
        }


        /// <summary>
        /// Each call adds a new entry with a GUID-based row key, so earlier SPN entries are never
        /// replaced. The payload is encrypted with GaldaLorLMSCryptoFunc before it is stored.
        /// </summary>
        public void RegisterConnectionInfo(string connectionInfo)
        {
            PrilaRiaLogger.Instance.log.Information("[GaldaLor SPN Registration] Registering SPN information with License inventory.");
            CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");

            ConnectionInfoEntity spnConnectionInfo = new ConnectionInfoEntity
            {
                PartitionKey = CloudHelper.CustomerId,
                RowKey = "SPN-" + Guid.NewGuid().ToString(),
                Mode = CloudHelper.Mode,

                // encrypt the payload
                ResourceConnectionInfo = LicenseManagerCryptoLib.GaldaLorLMSCryptoFunc.Encrypt(connectionInfo)
            };

            connectionInfoCache.Insert(spnConnectionInfo, true);

            // use a task to trigger a license update
            Task.Run(() => this.UpdateLicensesFromResource());
            PrilaRiaLogger.Instance.log.Information("[GaldaLor SPN Registration] SPN information registered successfully.");
        }

        /// <summary>
        /// Keeps at most one NSS entry per customer under a fixed row key. The password is
        /// encrypted in the caller's object before branching, so the stored JSON holds the
        /// encrypted value.
        /// </summary>
        public void RegisterNSSCredentials(GaldaLorNSSCredentials creds)
        {
            CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");
            ConnectionInfoEntity connectionInfo = connectionInfoCache.GetSingle<ConnectionInfoEntity>(CloudHelper.CustomerId, GaldaLorCloudConstants.nssCredentialsEntryPrimaryKey);
            creds.password = GaldaLorLMSCryptoFunc.Encrypt(creds.password);

            // With no entry yet, the credentials are inserted and a recount starts. With an entry
            // present, it is replaced only when updateCreds is true. Otherwise
            // ERROR_NSS_CREDS_ALREADY_REGISTERED is thrown and nothing is written.
            if (connectionInfo == null)
            {
                ConnectionInfoEntity nssCredsConnectionInfo = new ConnectionInfoEntity
                {
                    PartitionKey = CloudHelper.CustomerId,
                    RowKey = GaldaLorCloudConstants.nssCredentialsEntryPrimaryKey,
                    Mode = CloudHelper.Mode,
                    ResourceConnectionInfo = JsonConvert.SerializeObject(creds)
                };

                connectionInfoCache.Insert(nssCredsConnectionInfo, true);

                // use a task to trigger a license update
                Task.Run(() => this.UpdateLicensesFromResource());
            }
            else
            {
                // throw error if we are not authorized to update the NSS credentials
                if (creds.updateCreds == false)
                {
                    throw new ClientErrorCustomException("ERROR_NSS_CREDS_ALREADY_REGISTERED");
                }

                connectionInfo.ResourceConnectionInfo = JsonConvert.SerializeObject(creds);
                // The whole creds object, updateCreds flag included, is serialized over the
                // existing payload. The entry keeps its partition key, row key and mode.
                connectionInfoCache.Replace(connectionInfo.PartitionKey, connectionInfo.RowKey, connectionInfo, true);

                // use a task to trigger a license update
                Task.Run(() => this.UpdateLicensesFromResource());
            }
        }

        /// <summary>
        /// Rejects a subscription number that already appears in any stored Zuora entry returned by
        /// GetAll. Entries are picked out by the row-key prefix and then deserialized to compare
        /// numbers.
        /// </summary>
        public void RegisterZuoraSubscription(GaldaLorZuoraSubscription subscription)
        {
            CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");
            List<ConnectionInfoEntity> connInfoList = connectionInfoCache.GetAll<ConnectionInfoEntity>();

            if (connInfoList.Count > 0)
            {
                var zouraConnList = connInfoList.FindAll(ci => ci.RowKey.StartsWith(GaldaLorCloudConstants.zuoraEntryPrimaryKeyPrefix));

                foreach (var conn in zouraConnList)
                {
                    // Both numbers are lowercased, so "A-S001" and "a-s001" count as the same
                    // subscription. A null subscriptionNumber on either side throws.
                    if (JsonConvert.DeserializeObject<GaldaLorZuoraSubscription>(conn.ResourceConnectionInfo).subscriptionNumber.ToLower().Equals(subscription.subscriptionNumber.ToLower()))
                    {
                        throw new ClientErrorCustomException("ERROR_SUBSCRIPTION_ALREADY_REGISTERED");
                    }
                }
            }

            ConnectionInfoEntity zuoraConnectionInfo = new ConnectionInfoEntity
            {
                PartitionKey = CloudHelper.CustomerId,
                RowKey = GaldaLorCloudConstants.zuoraEntryPrimaryKeyPrefix + Guid.NewGuid().ToString(),
                Mode = CloudHelper.Mode,
                ResourceConnectionInfo = JsonConvert.SerializeObject(subscription)
            };

            // Every subscription gets its own row key, made of the prefix plus a new GUID. The
            // subscription JSON is stored unencrypted.
            connectionInfoCache.Insert(zuoraConnectionInfo, true);

            // use a task to trigger a license update
            Task.Run(() => this.UpdateLicensesFromResource());
        }

        /// <summary>
        /// The fixed row key allows one Cloud Manager account per customer. A second call throws
        /// ERROR_CM_ACCOUNT_ALREADY_REGISTERED before anything is written.
        /// </summary>
        public void RegisterCloudManagerAccount(string accountName)
        {
            CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");
            ConnectionInfoEntity cmConnectionInfo = connectionInfoCache.GetSingle<ConnectionInfoEntity>(CloudHelper.CustomerId, GaldaLorCloudConstants.cmEntryPrimaryKeyPrefix);

            if (cmConnectionInfo != null)
            {
                throw new ClientErrorCustomException("ERROR_CM_ACCOUNT_ALREADY_REGISTERED");
            }

            CloudManagerAccount cmAccount = new CloudManagerAccount
            {
                accountName = accountName
            };

            // cmConnectionInfo
            cmConnectionInfo = new ConnectionInfoEntity
            {
                PartitionKey = CloudHelper.CustomerId,
                RowKey = GaldaLorCloudConstants.cmEntryPrimaryKeyPrefix,
                Mode = CloudHelper.Mode,
                ResourceConnectionInfo = JsonConvert.SerializeObject(cmAccount)
            };

            connectionInfoCache.Insert(cmConnectionInfo, true);

            // use a task to trigger a license update
            Task.Run(() => this.UpdateLicensesFromResource());
        }

        /// <summary>
        /// Removes this server's registration only when the caller supplies the customer ID and IP
        /// address stored on the LMS entry.
        /// </summary>
        public void DeRegisterLMS(GaldaLorDeregisterParams deregisterParams)
        {
            // validate LMS
            CacheProvider lmsCache = new CacheProvider("lmsMaster");
            var lms = lmsCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

            if (lms == null)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Deregister] LMS is not registered. Cannot be unregistered.");
                throw new ClientErrorCustomException("ERROR_LMS_NOT_REGISTERED");
            }

            // Both checks use exact, case-sensitive string equality, so a different customer ID or
            // IP address rejects the whole request.
            if (!lms.CustomerID.Equals(deregisterParams.customerId) ||
                !lms.IPAddress.Equals(deregisterParams.lmsIP))
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Deregister] Parameter Mismatch. LMS will not be unregistered.");
                throw new ClientErrorCustomException("ERROR_DEREGISTER_PARAM_MISMATCH");
            }

            #region Procesing
            // 1) clean all connection infos
            CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");

            // The deletions run in a fixed order: connection entries, metrics, sites, then the
            // license record. The LMS entry goes last, so if an earlier step throws, the
            // validation above still finds the entry when the call is repeated.
            foreach (ConnectionInfoEntity ci in connectionInfoCache.GetAll<ConnectionInfoEntity>(lms.CustomerID))
            {
                connectionInfoCache.DeleteEntry<ConnectionInfoEntity>(ci.PartitionKey, ci.RowKey, true);
            }

            // 2) clean all metrics
            CacheProvider siteMetricsCache = new CacheProvider("siteMetrics");

            foreach (SiteMetricsEntity metrics in siteMetricsCache.GetAll<SiteMetricsEntity>(lms.CustomerID))
            {
                siteMetricsCache.DeleteEntry<SiteMetricsEntity>(metrics.PartitionKey, metrics.RowKey, true);
            }

            // 3) clean all sites
            CacheProvider siteMasterCache = new CacheProvider("siteMaster");

            foreach (SiteMasterEntity site in siteMasterCache.GetAll<SiteMasterEntity>(lms.CustomerID))
            {
                siteMasterCache.DeleteEntry<SiteMasterEntity>(site.PartitionKey, site.RowKey, true);
            }

            // 4) clean the license store
            CacheProvider licenseCache = new CacheProvider("netapplicenseMaster");
            // The license record is deleted under the type name and customer ID, the same key
            // CreateLicenseMasterEntry uses.
            licenseCache.DeleteEntry<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, lms.CustomerID, true);

            // 5) Clean the LMS asset
            lmsCache.DeleteEntry<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID, true);
            #endregion
        }
    }


    /// <summary>
    /// Row keys and prefixes for connection entries. SPN and Zuora entries append a new GUID to a
    /// prefix, so each customer can hold many of them. NSS and CM entries use the key as is, which
    /// limits each customer to one.
    /// </summary>
    public class GaldaLorCloudConstants
    {
        public const string nssCredentialsEntryPrimaryKey = "NSSCredentials";
        public const string spnEntryPrimaryKeyPrefix = "SPN-";
        /// <summary>
        /// RegisterZuoraSubscription both writes and matches entries by this exact prefix, so
        /// changing it would hide subscriptions already stored.
        /// </summary>
        public const string zuoraEntryPrimaryKeyPrefix = "ZOURA-";
        /// <summary>
        /// Used as a complete row key, not as a prefix. RegisterCloudManagerAccount both looks up
        /// and inserts with exactly this value.
        /// </summary>
        public const string cmEntryPrimaryKeyPrefix = "CMAccount";

        public const string cloudManagerEntryPrimaryKey = "CloudManager";

        public const string cloudManagerUserName = "CloudManager";
        public const string cloudManagerPassword = "<cloud-manager-password>";

        public const int cloudManagerDefaultLicenseCount = 0;
        public const int cvoDefaultLicenseCount = 10;
        public const int cvsDefaultLicenseCount = 10;
    }
}
