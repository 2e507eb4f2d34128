/*
 * WCF service contract with eleven operations: get/set pairs for the enabled flag, the peer string
 * and the primary flag, plus startService, applyDR, deleteLeasesdb, setFailOver and isActive.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime
{
    [ServiceContract(Namespace = "http://filecache-vendor.example/prime")]
    public interface IDisasterRecovery
    {
        [OperationContract]
        void startService();

        [OperationContract]
        void applyDR();

        [OperationContract]
        void deleteLeasesdb(bool bVal);

        [OperationContract]
        bool getEnabled();

        [OperationContract]
        string getPeer();

        [OperationContract]
        bool getPrimary();

        [OperationContract]
        void setEnabled(bool bVal);

        [OperationContract]
        void setPeer(string sVal);

        [OperationContract]
        void setPrimary(bool bVal);

        [OperationContract]
        void setFailOver(bool bVal);

        [OperationContract]
        bool isActive();
    }
}
