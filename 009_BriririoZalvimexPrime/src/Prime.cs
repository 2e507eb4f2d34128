/*
 * Declares more WCF contracts, plus shared enums and event delegates. The policy and
 * pre-population interfaces return Task results, so WCF treats each member as a task-based
 * asynchronous operation and callers await the reply. These interfaces list, read, create, update,
 * reorder and delete policies, rules and jobs, using model types such as Policy, Rule and
 * PrePopulationJob. IPrimeHelper covers host setup: local users, groups, domain membership, shares
 * and network interfaces. IRemote covers cache, server list, SSL, debug level, storage quality of
 * service and edge sync settings. The three delegates follow the sender-plus-arguments event
 * pattern for cabinet, notification and progress events.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime.Models;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Policies are keyed by name, and rules inside a policy are addressed by an int ruleId, except
    /// GetRuleDetails, which takes a uint.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IPolicyClientInterface
    {
        [OperationContract]
        Task<List<Policy>> GetPolicies();

        [OperationContract]
        Task<Policy> GetPolicyDetails(String policyName);

        [OperationContract]
        Task<DataMovementParams[]> GetDataMovementParams(String policyName);

        [OperationContract]
        Task<List<Rule>> GetRules(String policyName);

        /// <summary>
        /// The update calls report a bool, while the delete and reorder calls return a
        /// System.Net.HttpStatusCode, so callers handle two result styles.
        /// </summary>
        [OperationContract]
        Task<bool> UpdatePolicy(String policyName, Policy policyParam);

        [OperationContract]
        Task<bool> UpdateDataMovementParams(String policyName, DataMovementParams[] dmParams);

        [OperationContract]
        Task<bool> UpdateRule(String policyName, int ruleId, Rule ruleParam);

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeletePolicy(String policyName);

        /// <summary>
        /// CreateNewRule returns an int, while the other create and update calls here return a
        /// bool.
        /// </summary>
        [OperationContract]
        Task<int> CreateNewRule(String policyName, Rule ruleParams);

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeleteRule(String policyName, int ruleId);

        /// <summary>
        /// newPosition is a plain int, and the contract places no bounds on it.
        /// </summary>
        [OperationContract]
        Task<System.Net.HttpStatusCode> ReorderPolicy(String policyName, int newPosition);

        /// <summary>
        /// Takes the last updated time as a string and returns a pair of strings.
        /// </summary>
        [OperationContract]
        Task<Tuple<String, String>> IsPolicyModified(string lastUpdatedTime);

        [OperationContract]
        Task<string> GetPolicyPreview();

        [OperationContract]
        Task<Rule> GetRuleDetails(String policyName, uint ruleId);
    }

    /// <summary>
    /// Jobs are keyed by an Int32 jobID; DeletePrePopJobs takes no argument, unlike
    /// DeletePrePopJob, which takes one id.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IPrePopClientInterface
    {
        [OperationContract]
        Task<List<PrePopulationJob>> GetPrePopulationJobs();

        [OperationContract]
        Task<PrePopulationJob> GetJobDetails(int jobID);

        [OperationContract]
        Task<bool> CreatePrePopulationJob(PrePopulationJob jobParams);

        [OperationContract]
        Task<bool> UpdatePrePopJobs(Int32 jobID, PrePopulationJob JobParam);

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeletePrePopJobs();

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeletePrePopJob(Int32 jobID);

        [OperationContract]
        Task<string> GetPrePopJobPreview();
    }

    /// <summary>
    /// Mirrors IPrePopClientInterface with PrePopulationLMSJob models and string job ids, renames
    /// the bulk delete to DeleteAllPrePopJobs, and adds edge list and status queries.
    /// </summary>
    public interface IPrePopClientLMSInterface
    {
        [OperationContract]
        Task<List<PrePopulationLMSJob>> GetPrePopulationJobs();

        [OperationContract]
        Task<PrePopulationLMSJob> GetJobDetails(string jobID);

        [OperationContract]
        Task<bool> CreatePrePopulationJob(PrePopulationLMSJob jobParams);

        [OperationContract]
        Task<bool> UpdatePrePopJobs(string jobID, PrePopulationLMSJob JobParam);

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeleteAllPrePopJobs();

        [OperationContract]
        Task<System.Net.HttpStatusCode> DeletePrePopJob(string jobID);

        [OperationContract]
        Task<string> GetPrePopJobPreview();

        [OperationContract]
        Task<LicenseInfoSummary> GetEdgeList();

        [OperationContract]
        Task<string> GetLmsStatus();
    }

    #region Public Enumerations

    /// <summary>
    /// Implicit values are CORE 0, EDGE 1, SYMMETRIC 2 and NOROLE 3; GetDebugLevel and
    /// SetDebugLevel use it to pick a role.
    /// </summary>
    public enum SERVERROLE
    {
        CORE,
        EDGE,
        SYMMETRIC,
        NOROLE
    }



    #endregion Public Enumerations

    #region Declared Delegates

    /// <summary>
    /// The NextCabinetEventHandle  delegate definition.
    /// </summary>
    public delegate void NextCabinetEventHandler(Object sender, NextCabinetEventArgs e);

    /// <summary>
    /// The Notify delegate definition.
    /// </summary>
    public delegate void NotifyEventHandler(Object sender, NotifyEventArgs e);

    /// <summary>
    /// The Progress delegate definition.
    /// </summary>
    public delegate void ProgressEventHandler(Object sender, ProgressEventArgs e);

    #endregion Declared Delegates

    /// <summary>
    /// Most members return an Int64, where the matching ISystem and IUser operations return void.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IPrimeHelper
    {
        [OperationContract]
        Int64 AddRemoveLocalGroup(string sGroup, int iAddRemove);

        [OperationContract]
        Int64 AddRemoveServerToDomain(string sDomainName, string sAdminName, string sPassword, string sOU, int iAddRemove);

        [OperationContract]
        Int64 AddRemoveUserToGroup(string sUser, string sGroup, int iAddRemove);

        [OperationContract]
        Int64 ConfigureNetworkInterface(String sIPAddress, String sSubnetMask, String[] sGateways, int[] iGatewayMetrics, String[] sDNSServers, uint iNetworkInterfaceIndex);

        [OperationContract]
        Int64 CreateDeleteLocalUser(string sUser, string sPassword, int iAddRemove);

        [OperationContract]
        void CreateShareFullAccess(string sShareName, string sSharePath, int iMaxUses);

        [OperationContract]
        bool EnablePrivs();

        [OperationContract]
        void getDomainName(out String domainName, out Boolean isWorkgroup);

        /// <summary>
        /// The settings array is ref, so the caller's array goes out in the request and the array
        /// written by the service comes back in the reply along with the Int64 result.
        /// </summary>
        [OperationContract]
        Int64 GetEnabledNetworkInterfaceInformation(ref Network_Adapter_Settings[] oSettings);

        [OperationContract]
        bool IsSoftwareOnly();

        [OperationContract]
        Int64 IsValidIPAddress(String sIPAddress);

        [OperationContract]
        Int64 SendMachineAction(Int32 iType);

    }

    /// <summary>
    /// Settings for the cache, registered servers, SSL, debug logging, storage quality of service,
    /// cache cleaning and edge sync, mostly as paired Get and Set operations.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IRemote
    {
        [OperationContract]
        void AddServerDR(string sServerName, string sServerIP, bool bUseSSL, string sSSLusername, string sSSLpassword);

        [OperationContract]
        void DeleteServer(string sServerName);

        [OperationContract]
        void EnableSSL(bool bStatus);

        [OperationContract]
        void FlushData();

        [OperationContract]
        Int32 GetCachePurgePercentFree();

        [OperationContract]
        Int32 GetCacheState();

        [OperationContract]
        bool GetDisconnectedSupport();

        [OperationContract]
        string GetExportShare();

        [OperationContract]
        bool GetFlushOnCloseEnabled();

        [OperationContract]
        bool GetQuotaSupport();

        [OperationContract]
        string GetServerIPAddress(string sServer);

        /// <summary>
        /// sServerIP and sDRAddress are out, but ssl is ref, so the caller's ssl value is also sent
        /// in the request.
        /// </summary>
        [OperationContract]
        void GetServerIPDRAddress(string sServerName, out string sServerIP, out string sDRAddress, ref int ssl);

        [OperationContract]
        String[] GetServerList();

        [OperationContract]
        Boolean GetSSLStatus();

        [OperationContract]
        void MakeRefreshLazyWriteIOCTL();

        [OperationContract]
        void MarkCacheRW();

        [OperationContract]
        void SetCachePurgePercentFree(Int32 lValue);

        [OperationContract]
        void SetDisconnectedMode(bool enable);

        [OperationContract]
        void SetExportShare(string sShareName);

        [OperationContract]
        void SetFlushOnCloseEnabled(bool bVal);

        [OperationContract]
        void SetQuotaSupport(bool enable);

        [OperationContract]
        String[] GetCoreApplianceIDList();

        [OperationContract]
        String GetSysID();

        /// <summary>
        /// The role argument picks which level is read or written; the setter takes the level as a
        /// string, while the getter returns an Int32.
        /// </summary>
        [OperationContract]
        Int32 GetDebugLevel(SERVERROLE role);

        [OperationContract]
        void SetDebugLevel(String sDebugLevel, SERVERROLE role);

        [OperationContract]
        void UploadDebugLogtoFTP(string folderName);

        [OperationContract]
        bool ValidateLocalFS();

        [OperationContract]
        void SetABESupport(bool enable);

        [OperationContract]
        bool GetABESupport();

        /// <summary>
        /// Takes six int limits for write, fetch and flush traffic; write gives rate then max,
        /// while fetch and flush give max then rate.
        /// </summary>
        [OperationContract]
        void AddStorageQOSDetails(int writeBytRate, int writeBytMax, int fetchByteMax, int fetchByteRate, int flushByteMax, int flushByteRate);

        [OperationContract]
        void AddCacheCleanerDetails(int strtHr, int stpHr, int dskMaxPer, int dskHrdMaxPer);

        /// <summary>
        /// The QoS settings come back as a name-to-int dictionary and the cache cleaner settings as
        /// name-to-string, and the contract does not fix the keys.
        /// </summary>
        [OperationContract]
        Dictionary<string, int> FetchStorageQOSDetails();

        [OperationContract]
        Dictionary<string, string> FetchCacheCleanerDetails();

        /// <summary>
        /// The three arguments are read back separately through GetIsMasterFlag, GetMasterIPAddress
        /// and GetMetaDataOnly, each as a string.
        /// </summary>
        [OperationContract]
        Boolean AddEdgeSyncSetting(bool isMaster, string masterIP, bool metaDataOnly);

        [OperationContract]
        string GetEdgeSyncState();

        [OperationContract]
        string GetMasterIPAddress();

        [OperationContract]
        string GetMetaDataOnly();

        [OperationContract]
        string GetIsMasterFlag();

        [OperationContract]
        Boolean RemoveSyncSettings();

        [OperationContract]
        bool SetEagerMatchExpression(string value);

        [OperationContract]
        string GetEagerMatchExpression();

        /// <summary>
        /// Returns System.Object[], so WCF must know the runtime type of every element in order to
        /// serialize it.
        /// </summary>
        [OperationContract]
        System.Object[] GetValueNames(string path, string valueName);
    }
}
