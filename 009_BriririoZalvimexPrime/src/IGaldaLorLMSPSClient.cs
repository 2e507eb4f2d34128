/*
 * WCF contract for reading and writing LMS settings on the machine named by the address that every
 * method takes first. Writers return a bool synchronously, while readers return a Task of the
 * matching model, so registration, connection, NSS credential, proxy and license data move through
 * the Models classes. SetGFCLicenseInformation has no [OperationContract], so WCF does not expose
 * it as a service operation.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime
{
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Briririo.Zalvimex.Prime.Models;

    [ServiceContract(Namespace = "http://filecache-vendor.example/prime")]
    public interface IGaldaLorLMSPSClient
    {
        #region LMS Registration
        [OperationContract]
        bool AddLMSConfigInfo(string IPAddress, GaldaLorLMSRegInfoParams regParams);

        [OperationContract]
        Task<GaldaLorLMSRegInfoParams> GetLMSConfigInfo(string IPAddress);
        #endregion

        #region LMS Connection settings

        [OperationContract]
        bool AddLMSConnectionInfo(string IPAddress, GaldaLorConnectionInfoParams regParams);

        [OperationContract]
        Task<GaldaLorConnectionInfoParams> GetLMSConnectionInfo(string IPAddress);

        #endregion

        #region LMS NSS credentials settings
        [OperationContract]
        bool SetLMSNSSCredentials(string IPAddress, GaldaLorNSSCredentials regParams);

        [OperationContract]
        Task<GaldaLorNSSCredentials> GetLMSNSSCredentials(string IPAddress);
        #endregion

        [OperationContract]
        Task<LicenseInfoSummary> GetLMSLicenseInfo(string IPAddress);

        [OperationContract]
        bool EnableAndUpdatetProxyIP(string IPAddress, AdvancedSettingsParams settingsParams);

        // GFC
        bool SetGFCLicenseInformation(string ipAddress, GaldaLorZuoraSubscription gFCLicenseParams);
    }
}
