/*
 * Declares WCF service contracts grouped by area: scheduler node entries per cache, backend
 * servers with their inclusion and exclusion lists, service control, portals and roots, system and
 * network setup, local users, and file block rules. Every interface uses the same contract
 * namespace, and every member is an OperationContract without IsOneWay. Each call is therefore
 * request-reply even when it returns void, and the caller waits for the reply or a fault.
 * Parameters marked out travel back in the reply, while ref parameters are sent in the request and
 * replaced from the reply. Only signatures appear here; state and call order belong to the
 * implementing service.
 */
using System;
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Every operation is keyed by a cache name string; entries are added as Scheduler.node values
    /// and deleted by an Int32 id.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IScheduler
    {
        [OperationContract]
        UInt64 add_node_entry(string sCacheName, Scheduler.node nd);

        [OperationContract]
        UInt64 delete_node_entry(string sCacheName, Int32 id);

        /// <summary>
        /// Both arguments are ref, so the caller sends its current array and count and receives
        /// whatever the service writes back, separately from the UInt64 return value.
        /// </summary>
        [OperationContract]
        UInt64 get_node_entries(string sCacheName, ref Scheduler.node[] nodes, ref Int64 lCount);
    }

    /// <summary>
    /// Backend server registration, auto DFS and data center mode settings, and global, per-server
    /// and remote inclusion or exclusion lists.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IServer
    {
        /// <summary>
        /// A server is registered with a local path and account, and later calls such as
        /// DeleteBackendServer and GetServerExList identify it by the same sServer string.
        /// </summary>
        [OperationContract]
        void AddBackendServer(string sServer, string sLocalPath, string sUserName, string sPassword);

        [OperationContract]
        void DeleteBackendServer(string sServer);

        [OperationContract]
        Int64 GetAutoDFS();

        [OperationContract]
        string[] GetBackendServerList();

        [OperationContract]
        string GetGlobalExList();

        /// <summary>
        /// Remote inclusion lists are keyed by the pair sServer and sRemoteServer, and
        /// SetRemoteIncList and DeleteRemoteInclusionList take the same pair.
        /// </summary>
        [OperationContract]
        string GetRemoteIncList(string sServer,string sRemoteServer);

        [OperationContract]
        string GetServerExList(string sServer);

        [OperationContract]
        string[] GetSubscribers();

        [OperationContract]
        void SetAutoDFS(Int64 lAutoDFS);

        /// <summary>
        /// The setters take one string named sShareName and the getters return one string, so each
        /// list crosses the wire as a single string value rather than an array.
        /// </summary>
        [OperationContract]
        void SetGlobalExList(string sShareName);

        [OperationContract]
        void SetRemoteIncList(string sServer,string sRemoteServer,string sShareName);

        [OperationContract]
        void SetServerExList(string sServer, string sShareName);

        [OperationContract]
        string GetCustomerID();

        [OperationContract]
        string GetSysId();

        [OperationContract]
        void DeleteServerExList(string sServer);

        [OperationContract]
        void DeleteRemoteInclusionList(string sServer,string sRemoteServer);

        /// <summary>
        /// The path comes back through an out parameter instead of a return value, carried in the
        /// reply message.
        /// </summary>
        [OperationContract]
        void GetLocalPath( string server, out string sLocalPath);

        /// <summary>
        /// Getter and setter exchange the mode as a plain Int32, with no enum to constrain its
        /// range.
        /// </summary>
        [OperationContract]
        Int32 GetDataCenterModeInfo();

        [OperationContract]
        void SetDataCenterModeInfo(int DCMode);
    }

    /// <summary>
    /// Service control operations, each addressed by sServiceName.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IServices
    {
        /// <summary>
        /// stType and sstStartType are ServicesHelper enums and must be serializable by WCF;
        /// sDependencies is one string rather than an array.
        /// </summary>
        [OperationContract]
        void ConfigureService(String sServiceName, String sUserName, String sUserPassword, String sUserDomain, String sPath, String sDisplayName, ServicesHelper.ServiceType stType, ServicesHelper.ServiceStartType sstStartType, String sDependencies, String sDescription, bool bChangeFailureActions);

        [OperationContract]
        void DeleteService(String sServiceName);

        [OperationContract]
        void DisableService(String sServiceName);

        [OperationContract]
        void RestartService(String sServiceName);

        [OperationContract]
        void StartService(String sServiceName);

        [OperationContract]
        void StopService(String sServiceName);
    }

    /// <summary>
    /// Portals can be read in two ways: by position through GetPortalCount and GetPortalbyIndex, or
    /// by id through GetPortalIds and GetPortalInfoByUniqueId.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface ISyncServer
    {
        [OperationContract]
        void Addportal(string sServerName, string sServerIP, string sAdminUser, string sPassword);

        [OperationContract]
        void Deleteportal(string sServerName);

        [OperationContract]
        Int32 GetPortalCount();

        /// <summary>
        /// Name and IP come back only through out parameters; the method itself returns nothing.
        /// </summary>
        [OperationContract]
        void GetPortalbyIndex(Int32 index, out String sServerName, out String sServerIP);

        [OperationContract]
        string[] GetPortalIds();

        [OperationContract]
        void GetPortalInfoByUniqueId(string pUniqueID, out string sServerName, out string sServerIP);

        /// <summary>
        /// A root is added with an id, a path and a bool flag, but GetRootInfoByRootId returns that
        /// flag as the string sCanTraverseRoot.
        /// </summary>
        [OperationContract]
        void AddRoot(string sRootID,string sRootPath, bool TraveserRoot);

        [OperationContract]
        void DeleteRoot(string sRootID);

        [OperationContract]
        string[] GetRootIds();

        [OperationContract]
        void GetRootInfoByRootId(string pRootID, out string sCanTraverseRoot, out string sPath);
    }

    /// <summary>
    /// Machine-level operations: local groups, domain membership, config backup and restore, disk
    /// clearing, network adapter setup, install version and feature health.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface ISystem
    {
        [OperationContract]
        void AddRemoveLocalGroup(String sGroup, Int32 iAddRemove);

        /// <summary>
        /// A single iAddRemove int selects the direction, the same way AddRemoveLocalGroup and the
        /// IUser methods do.
        /// </summary>
        [OperationContract]
        void AddRemoveServerFromDomain(string sDomainName, string sDomainAdminName, string sDomainAdminPword, string sOU, int iAddRemove);


        [OperationContract]
        void BackupConfig(string sBackupCabFileName);

        [OperationContract]
        void ClearDisk();

        [OperationContract]
        void ClearDiskForEncryption();

        /// <summary>
        /// Gateways and their metrics are passed as separate arrays, and the adapter is chosen by
        /// iNetworkInterfaceIndex.
        /// </summary>
        [OperationContract]
        void ConfigureNetworkAdapter(String sIPAddress, String sSubnetMask, String[] sGateways, int[] iGatewayMetrics, String[] sDNSServers, uint iNetworkInterfaceIndex);

        /// <summary>
        /// Unlike IPrimeHelper.getDomainName, this version also takes a Guid session key and
        /// returns an Int64 alongside the two out values.
        /// </summary>
        [OperationContract]
        Int64 getDomainName(out String domainName, out Boolean isWorkgroup, Guid oSessionKey);

        [OperationContract]
        String GetInstallVersion();

        /// <summary>
        /// Network_Adapter_Settings and FeatureHealth are returned as values, so WCF must be able
        /// to serialize both types.
        /// </summary>
        [OperationContract]
        Network_Adapter_Settings[] GetNetworkInterfaceInfo();

        [OperationContract]
        FeatureHealth GetRunningFeaturesAndHealth();

        [OperationContract]
        bool isSoftwareOnly();

        [OperationContract]
        bool isValidService(string sServiceName);

        [OperationContract]
        void RestoreConfig(string sFileName);

        [OperationContract]
        void ScrubDisk();

        [OperationContract]
        void SendMachineAction(int iAction);
    }

    /// <summary>
    /// Local user creation and deletion, group membership, and the account a service runs under.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IUser
    {
        [OperationContract]
        void AddRemoveUserToGroup(String sUser, String sGroup, int iAddRemove);

        [OperationContract]
        void CreateDeleteLocalUser(string sUser, string sPassword, int iAddRemove);

        [OperationContract]
        string GetServiceUser();

        [OperationContract]
        bool IsExistingUser(string sDomain, string sUser);

        [OperationContract]
        void SetupServiceAccount(string sUserDomain, string sUser, string sUserPassword);
    }

    /// <summary>
    /// Each file block rule is addressed by an sSubkey string, which GetFileBlockRule,
    /// SetFileBlockRule and DeleteFileBlockRule all take.
    /// </summary>
    [ServiceContract(Namespace = "http://talonstorage.com/prime")]
    public interface IWAFSPolicy
    {
        [OperationContract]
        string GetNextRuleName();
        [OperationContract]
        string[] GetFileBlockRuleNames();
        /// <summary>
        /// The five rule fields come back through out parameters in the order SetFileBlockRule
        /// takes them; policy type and recursion are Int32 values, not enums or bools.
        /// </summary>
        [OperationContract]
        void GetFileBlockRule(string sSubkey, out string sCacheName, out string sPath, out Int32 iPolicyType, out Int32 iRecursive, out string[] sPattern);
        [OperationContract]
        string GetFileExtensions();
        [OperationContract]
        void SetFileBlockRule(string sSubkey, string sCacheName, string sPath, Int32 iPolicyType, Int32 iRecursive, string[] sPattern);
        [OperationContract]
        void SetFileExtensions(string sNewValue);
        [OperationContract]
        void DeleteFileBlockRule(string sSubkey);
    }
}
