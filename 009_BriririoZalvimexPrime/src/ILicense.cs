/*
 * WCF contract for license management and appliance setup. It covers adding, uploading and
 * deleting licenses, reading installed license details, Azure storage and VM settings, LMS
 * registration, the intended role and cloud account selection. Several calls report failure as a
 * bool or string result with detail in an out parameter such as errorString or status, rather than
 * through a fault. The V3 and V4 license reads return all their values through out parameters.
 */
using System;
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime
{
    using System.Management;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.Threading.Tasks;
    using Briririo.Zalvimex.Prime.Models;

    [ServiceContract(Namespace = "http://filecache-vendor.example/prime")]
    public interface ILicense
    {
        [OperationContract]
        void AddLicense(string sLicenseKey);

        [OperationContract]
        bool DeleteLicense();

        /// <summary>
        /// WCF sends each out parameter back in the reply, so this one call yields sRole, sCap, the
        /// expiry, the connection count, the key, sFolic and sFODrLic for the given iCount.
        /// </summary>
        [OperationContract]
        void GetCurrentInstalledLicenseV3(int iCount, out string sRole, out string sCap,
                                          out DateTime dtExpDate, out int iNumConn, out string sLicenseKey,
                                          out string sFolic, out string sFODrLic);

        /// <summary>
        /// Unlike V3, the last parameter is an input: oSessionKey is sent to the service, not
        /// returned.
        /// </summary>
        [OperationContract]
        void GetCurrentInstalledLicenseV4(int iCount, out string sFeature, out string sLicID,
                                          out DateTime dtExpDate, out string sLicenseKey, Guid oSessionKey); 

        [OperationContract]
        DateTime GetLicenseExpiry();

        [OperationContract]
        string GetLicenseVersion(int iIndex);

        [OperationContract]
        bool HasValidBLK(Guid oSessionKey);

        /// <summary>
        /// [OperationContract] sits on the get accessor, so only reading the count is exposed; the
        /// property has no setter.
        /// </summary>
        int LicenseCount { [OperationContract] get; }

        [OperationContract]
        long ReconfigureService(string sServiceName, ServicesHelper.ServiceStartType stStartType);

        [OperationContract]
        void UploadLicense(string sLicenseKey);

        [OperationContract]
        string GetLicenseServerIP();

        [OperationContract]
        string GetStorageAccountName();

        [OperationContract]
        string GetStorageAccountPassword();

        [OperationContract]
        string GetResourceGroup();

        [OperationContract]
        string GetVMName();

        [OperationContract]
        SERVERROLE GetServerrole();

        [OperationContract]
        int GetAutoConfig();

        /// <summary>
        /// Returns a bool and passes extra text back through status, the same bool-plus-out-text
        /// shape used by AddLicenseServerInfo and RegisterSiteWithLMS.
        /// </summary>
        [OperationContract]
        bool IsSkuConfiguredOnLms(string serverNameorIp, string storageAccountName, out string status);

        [OperationContract]
        string GetSkuFromPowerShell(string ipaddress, string storageAccountName, string storageAccountPassword, string subscriptionId, string resourceGroup, string vmName);

        [OperationContract]
        bool AddLicenseServerInfo(string ipaddress, string storageAccountName, string storageAccountPassword, string resourceGroup, string vmName, string vmSKU, out string errorString);

        [OperationContract]
        bool IsLMSLicenseModel();

        [OperationContract]
        string ExecutePowershellScript(string psScript);

        [OperationContract]
        string CreateAzureStorage(string storageAccountName, string storageAccountPassword, string subscriptionId, string resourceGroup, string vmName, string customerId);

        // Add Storage account information with Briririo Appliance
        [OperationContract]
        bool AddStorageAccountInfo(string ipaddress, string storageAccountUrl, string storageAccountUserName, string key, string shareName);

        // Register the site with LMS
        [OperationContract]
        bool RegisterSiteWithLMS(string lmsAddress, string customerID, string siteGUID, string role, out string errorString);

        #region 7.1A Apis

        [OperationContract]
        bool SetAutoConfigRegEntries(int autoConfig);

        [OperationContract]
        void SetIntendedRole(string role);

        [OperationContract]
        string[] GetIntendedRole();    

        [OperationContract]
        int GetClusterInfo();

        [OperationContract]
        bool RunSync();

        #region Account API's

        /// <summary>
        /// Both account calls return a value tuple whose second item is a string next to the main
        /// result, so callers unpack both items. accessToken is typed object, so WCF must be able
        /// to serialize whatever runtime type is passed.
        /// </summary>
        [OperationContract]
        Task<(string[], string)> GetCloudManagerAccounts(object accessToken);

        [OperationContract]
        Task<(bool, string)> SetAccountToLMS(string accountName);

        #endregion Account API's

        #endregion 7.1A Apis       
    }
}
