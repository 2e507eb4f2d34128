/*
 * Configures the license server for a storage account. It first checks the enterprise name, then
 * asks the server whether a SKU is already configured for that account. If none is configured, it
 * runs a chain of calls: fetch the SKU, register the license server info, create Azure storage,
 * and add the storage account when the storage call reports a key. The outcome of this chain is
 * written as one result string. Every exception is turned into a warning, so the cmdlet never ends
 * with a terminating error. When a SKU is already configured, it writes nothing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Management.Automation;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet("Set", "TALVETRALicenseConfiguration")]
    public class TALVETRALicenseConfiguration: PSCmdlet
    {
        private ILicense m_license;

        public TALVETRALicenseConfiguration()
        {
            m_license = new License();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter License Server Public IP Address/DNS name.")]
        [Alias("IP Address", "DNS Name")]
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        private string _ipAddress;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter Azure Account Name.")]
        [Alias("Azure Account Name")]
        public string AzureAccountName
        {
            get { return _azureAcName; }
            set { _azureAcName = value; }
        }
        private string _azureAcName;

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter Azure Account Password.")]
        public string AzurePassword
        {
            get { return _azurePassword; }
            set { _azurePassword = value; }
        }
        private string _azurePassword;

        [Parameter(Mandatory = true, Position = 3, HelpMessage = "Enter Subscription ID.")]
        public string SubscriptionID
        {
            get { return _subscriptionID; }
            set { _subscriptionID = value; }
        }
        private string _subscriptionID;

        [Parameter(Mandatory = true, Position = 4, HelpMessage = "Enter Resourse Group Name.")]
        public string ResourseGroup
        {
            get { return _resourseGroup; }
            set { _resourseGroup = value; }
        }
        private string _resourseGroup;

        [Parameter(Mandatory = true, Position = 5, HelpMessage = "Enter Virtual Machine name.")]
        public string VMname
        {
            get { return _vmname; }
            set { _vmname = value; }
        }
        private string _vmname;

        [Parameter(Mandatory = false, Position = 6, HelpMessage = "Enter Enterprise Name.")]
        public string EnterpriseName
        {
            get { return _enterpriseName; }
            set { _enterpriseName = value; }
        }
        private string _enterpriseName;

        protected override void ProcessRecord()
        {
            // The pattern accepts 1 to 10 characters drawn only from a–z and 0–9. For example,
            // "acme01" passes, while "Acme" (uppercase) and "acme_corp" (underscore) fail. On
            // failure the cmdlet warns and returns before any server call.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[a-z0-9]{1,10}$");
            if(!regex.IsMatch(_enterpriseName))
            {
                WriteWarning("Enterprise Name can contain numbers, lower case letters and should be of max 10 characters only");
                return;
            }

            string SKU;
            bool isSKUConfigured = true;

            try
            {
                // The IP and account name are trimmed only for this check. The configuration calls
                // below use the untrimmed fields.
                isSKUConfigured = m_license.IsSkuConfiguredOnLms(_ipAddress.Trim(), _azureAcName.Trim(), out SKU);
            }
            catch (Exception ex)
            {
        
                // When an exception wraps another, the inner message usually names the real cause,
                // so it is preferred. In either case the cmdlet stops here without changing
                // anything.
                if(ex.InnerException != null) {
                    WriteWarning(ex.InnerException.Message.ToString());
                }
                else {
                    WriteWarning(ex.Message.ToString());
                }
                return;
    
             }
            
             try
             {
                 // If a SKU is already configured, the block is skipped and no output is written.
                 if (!isSKUConfigured)
                 {
                     // Collects the inputs and the outcome in one object. Note that CustomerId
                     // receives the enterprise name.
                     LicenseManagerParams lmParams = new LicenseManagerParams();

                     lmParams.Ipaddress = _ipAddress;
                     lmParams.StorageAccountName = _azureAcName;
                     lmParams.StorageAccountPassword = _azurePassword;
                     lmParams.SubscriptionId = this.SubscriptionID;
                     lmParams.ResourceGroup = this._resourseGroup;
                     lmParams.VmName = this._vmname;
                     lmParams.CustomerId = this._enterpriseName;

                     // A null or empty SKU skips every later step and produces the "Error getting
                     // SKU" result.
                     string sku = m_license.GetSkuFromPowerShell(lmParams.Ipaddress, lmParams.StorageAccountName, lmParams.StorageAccountPassword,
                                                   lmParams.SubscriptionId, lmParams.ResourceGroup, lmParams.VmName);

                     if (!string.IsNullOrEmpty(sku))
                     {
                         string msg;
                         // msg is the server text from this call. It is reused in both failure
                         // messages below.
                         bool flag = m_license.AddLicenseServerInfo(lmParams.Ipaddress, lmParams.StorageAccountName,
                                                          lmParams.StorageAccountPassword, lmParams.ResourceGroup,
                                                          lmParams.VmName, sku, out msg);
                         if (flag)
                         {
                             flag = true;
                             // The returned string is split on '|'. For example, "a|b|c" gives
                             // ss[0]="a", ss[1]="b", ss[2]="c". Fewer than three fields makes
                             // ss[2] throw, and the outer catch turns that into a warning.
                             string[] ss = m_license.CreateAzureStorage(lmParams.StorageAccountName, lmParams.StorageAccountPassword, lmParams.SubscriptionId,
                                                                                lmParams.ResourceGroup, lmParams.VmName, lmParams.CustomerId).Split('|');
                             // When the third field is empty, the storage account call is skipped
                             // and flag stays true, so success is reported.
                             if (!string.IsNullOrEmpty(ss[2]))
                             {
                                 // ss[0] is passed as both the second and the third argument,
                                 // followed by ss[1] and ss[2].
                                 flag = m_license.AddStorageAccountInfo(lmParams.Ipaddress, ss[0], ss[0], ss[1],
                                                                        ss[2]);
                             }
                             if (flag)
                             {
                                 lmParams.IsConfigurationSuccess = true;
                                 lmParams.ConfgurationResult = "License information set successfully.";
                             }
                             else
                             {
                                 lmParams.IsConfigurationSuccess = false;
                                 // msg still holds the text returned by AddLicenseServerInfo,
                                 // because the storage call does not set it.
                                 lmParams.ConfgurationResult = "Error setting storage account. Server Error:\n" + msg;
                             }
                         }
                         else
                         {
                             lmParams.IsConfigurationSuccess = false;
                             lmParams.ConfgurationResult = "Error setting license information. Server Error:\n" + msg;
                         }
                     }
                     else
                     {
                         lmParams.IsConfigurationSuccess = false;
                         lmParams.ConfgurationResult = "Error getting SKU from License Server.";
                     }
                     // Exactly one of the three result strings set above is written.
                     WriteObject(lmParams.ConfgurationResult);
                 }
             }
             catch (Exception ex)
             {
                 // Exceptions from any step, including the storage string split, become warnings.
                 // Any steps that already succeeded are not reversed.
                 if (ex.InnerException != null)
                 {
                     WriteWarning(ex.InnerException.Message.ToString());
                 }
                 else
                 {
                     WriteWarning(ex.Message.ToString());
                 }
             }
        }
    }
}
