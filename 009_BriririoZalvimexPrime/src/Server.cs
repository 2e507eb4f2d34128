/*
 * Manages backend CIFS server settings kept in the registry under Briririo\Tum\Server, mostly
 * through RegistryBackend, plus a subscriber list read from a text file under the config
 * directory. Each public method forwards to a private one. Servers are subkeys of NasDB holding
 * LocalPath, credentials and ExclusionList, and remote inclusion lists sit under
 * <server>\sharecontrol\<remote>. Most changes end with ServiceControl.StopTumServer. Adding a
 * server also makes this host's name the customer and system id, restarts LMCService, sets
 * TService to start automatically and restarts it.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Class           Server
    /// 
    /// Description     Implements the IServer interface. All CIFS server 
    ///                     related services are available from this class
    /// </summary>
    public class Server : IServer
    {
        //Private to this implementation
        readonly long ERROR_INVALID_PARAMETER = 87;
        /// <summary>
        /// Each instance writes through its own handle on the "Zalvimex" event source in the
        /// "Briririo" log on the local machine.
        /// </summary>
        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");
        /// <summary>
        /// Starts with a backslash because it is appended straight to the config directory with no
        /// separator added.
        /// </summary>
        string SUBSCRIBERS_FILE = @"\SubscriberDB\subscribers.txt";

        ////////////////////////////////////////////////////////////////////////
        ///
        ///     Exposed Methods
        ///     
        ////////////////////////////////////////////////////////////////////////

        //AddBackendServer
        public void AddBackendServer(string sServer, string sLocalPath,
                                        string sUserName, string sPassword)
        {
            // The public methods here pass their arguments unchanged to the private counterparts
            // below, which hold the logic.
            _AddBackendServer(sServer, sLocalPath, sUserName, sPassword);
        }
        //Delete Backend Server
        public void DeleteBackendServer(string sServer)
        {
            _DeleteBackendServer(sServer);
        }
        //Set Server List Members
        public void SetServerExList(string sServer, string sShareName)
        {
            _SetServerExList(sServer, sShareName);
        }
        //Set Global Exclusion List
        public void SetGlobalExList(string sShareName)
        {
            _SetGlobalExList(sShareName);
        }
        //Set Remote Inclusion List
        public void SetRemoteIncList(string sServer, string sRemoteServer, string sShareName)
        {
            _SetRemoteIncList(sServer, sRemoteServer, sShareName);
        }
        //Set Auto DFS - on or off
        public void SetAutoDFS(Int64 lAutoDFS)
        {
            _SetAutoDFS(lAutoDFS);
        }
        //Get Auto DFS - on or off
        public Int64 GetAutoDFS()
        {
            return _GetAutoDFS();
        }
        public string GetRemoteIncList(string sServer, string sRemoteServer)
        {
            return _GetRemoteIncList(sServer, sRemoteServer);
        }
        public string[] GetSubscribers()
        {
            return _GetSubscribers();
        }

        public string[] GetBackendServerList()
        {
            return _GetBackendServerList();
        }

        public string GetGlobalExList()
        {
            return _GetGlobalExList();
        }

        public string GetServerExList(string sServer)
        {
            return _GetServerExList(sServer);
        }

        public void DeleteServerExList(string sServer)
        {
            _DeleteServerExList(sServer);
        }

        public void DeleteRemoteInclusionList(string sServer, string sRemoteServer)
        {
            _DeleteRemoteInclusionList(sServer, sRemoteServer);
        }

        ////////////////////////////////////////////////////////////////////////
        ///
        ///     Private Methods
        /// 
        ////////////////////////////////////////////////////////////////////////
        //
        private void _AddBackendServer(string sServer, string sLocalPath,
                                        string sUserName, string sPassword)
        {
            StringBuilder sBackendServerRootBuilder, sTempBuilder;
            // 1. Step - Write the Regsitry for IN PLACE FileSystem
            RegistryBackend.CreateKey("Briririo\\Tum\\Server\\Sysid");

            sBackendServerRootBuilder = new StringBuilder();
            // Each backend server is a subkey named after it under NasDB; the other per-server
            // methods rebuild this same path.
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            RegistryBackend.CreateKey(sBackendServerRootBuilder.ToString());
            m_log.WriteEntry(string.Format("New CIFS Server {0} is added.", sServer));

            // Credentials are stored only when neither string is empty. The password is encrypted
            // with DPAPI in LocalMachine scope over its UTF-16 bytes, so it can be unprotected
            // only on this machine.
            if (string.Empty != sUserName && string.Empty != sPassword)
            {
                RegistryBackend.SetValue(sBackendServerRootBuilder.ToString(), "UserName", sUserName);
                byte[] encryptedPassword = ProtectedData.Protect(UnicodeEncoding.Unicode.GetBytes(sPassword), null, DataProtectionScope.LocalMachine);
                RegistryBackend.SetValue(sBackendServerRootBuilder.ToString(), "Password", encryptedPassword);
            }

            string sClientId = string.Empty;
            //1a. Step - Set the CustomeId of the System
            sClientId = (string)RegistryBackend.GetValue("Briririo\\Tum\\Server\\Sysid", "Sysid");
            // SetCustomerID stores the host name as both the customer and the system id, marks the
            // machine as a server with fixed ports, and stops the Tum server.
            SetCustomerID(System.Net.Dns.GetHostName());

            //2. Step - Set the LocalPath value under Server name
            if (string.Empty != sLocalPath)
            {
                // LocalPath is written only for a non-empty path, so a server added without one
                // has no LocalPath value.
                RegistryBackend.SetValue(sBackendServerRootBuilder.ToString(), "LocalPath", sLocalPath);
            }
            //3. Step - Start the LMCService
            ServicesHelper.ServiceControl.SendServiceAction("LMCService", ServicesHelper.SERVICE_COMMANDS.RESTART);

            //4. Step - Modify the service Briririo User Module Service to AutoStart
            ServicesHelper.ServiceConfig.PrimeConfigureService("TService", null, null, null, null,
                                null, ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_AUTO_START,
                                null, null, false);

            //5. Step - Start the Briririo User Module Service
            if (!ServicesHelper.ServiceControl.SendServiceAction("TService", ServicesHelper.SERVICE_COMMANDS.RESTART))
            {
                // Everything written to the registry above stays in place when this throws.
                throw new Exception("Unable to Start Briririo User Module Service");
            }

        }
        //Delete Backend Server
        private void _DeleteBackendServer(string sServer)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            RegistryBackend.DeleteKey(sBackendServerRootBuilder.ToString());
            // Runs after the deletion, so it is true when exactly one server subkey remains; e.g.
            // deleting one of two servers clears Isclient and Isserver.
            if (CheckIfConfiguredForCore() == true)
            {
                RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Isclient", "");
                RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Isserver", "");
            }
            m_log.WriteEntry(string.Format("Deleted Server {0} successfully.", sServer));

            ServicesHelper.ServiceControl.StopTumServer();
        }

        public bool CheckIfConfiguredForCore()
        {
            bool ret = false;
            try
            {
                // Reads the NasDB key directly under LocalMachine, not through RegistryBackend; a
                // missing key makes OpenSubKey return null, and the resulting exception is caught,
                // giving false.
                if (int.Parse(Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Briririo\\Tum\\Server\\NasDB").SubKeyCount.ToString()) == 1)
                {
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
        //Set Server List Members
        private void _SetServerExList(string sServer, string sShareName)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            // The ExclusionList value is replaced as a whole by sShareName, not appended to.
            RegistryBackend.SetValue(sBackendServerRootBuilder.ToString(), "ExclusionList", sShareName);
            m_log.WriteEntry(string.Format("Add share:{0} to Server Exclusion List for server:{1} successfully.", sShareName, sServer));

            ServicesHelper.ServiceControl.StopTumServer();
        }
        //Set Global Exclusion List
        private void _SetGlobalExList(string sShareName)
        {
            // The global list is a value on the NasDB key itself, beside the server subkeys.
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\NasDB", "GlobalExclusionList", sShareName);
            ServicesHelper.ServiceControl.StopTumServer();
        }
        private string[] _GetBackendServerList()
        {
            try
            {
                // Subkey names are the configured server names; any exception yields null instead
                // of an empty array.
                return RegistryBackend.GetKeys("Briririo\\Tum\\Server\\NasDB");
            }
            catch
            {
                return null;
            }
        }
        private string _GetGlobalExList()
        {
            return (string)RegistryBackend.GetValue("Briririo\\Tum\\Server\\NasDB", "GlobalExclusionList");
        }
        private void _DeleteServerExList(string sServer)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            RegistryBackend.DeleteValue(sBackendServerRootBuilder.ToString(), "ExclusionList");
            m_log.WriteEntry(string.Format("Deleted Server Exclusion List successfully for {0}.", sServer));

            ServicesHelper.ServiceControl.StopTumServer();
        }
        private void _DeleteRemoteInclusionList(string sServer, string sRemoteServer)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append("sharecontrol");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sRemoteServer);

            RegistryBackend.DeleteValue(sBackendServerRootBuilder.ToString(), "InclusionList");
            m_log.WriteEntry(string.Format("Deleted Remote Inclusion List successfully for {0}.", sServer));

            ServicesHelper.ServiceControl.StopTumServer();
        }
        private string _GetServerExList(string sServer)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            // The value is read before the server name is checked, and an empty or null name
            // returns null whatever was read.
            string s = (string)RegistryBackend.GetValue(sBackendServerRootBuilder.ToString(), "ExclusionList");
            if (sServer == null || sServer == string.Empty)
                return null;

            return s;
        }
        private void _SetRemoteIncList(string sServer, string sRemoteServer, string sShareName)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append("sharecontrol");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sRemoteServer);

            RegistryBackend.SetValue(sBackendServerRootBuilder.ToString(), "InclusionList", sShareName);
            m_log.WriteEntry(string.Format("Add share:{0} to Remote Inclusion List successfully for {1}.", sShareName, sServer));

            ServicesHelper.ServiceControl.StopTumServer();
        }
        private string _GetRemoteIncList(string sServer, string sRemoteServer)
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append("sharecontrol");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sRemoteServer);

            try
            {
                return (string)RegistryBackend.GetValue(sBackendServerRootBuilder.ToString(), "InclusionList");
            }
            catch
            {
                return null;
            }
        }
        private string[] _GetSubscribers()
        {
            StringBuilder sBackendServerRootBuilder;

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append(DirectoryHelper.getConfigDir());
            sBackendServerRootBuilder.Append(SUBSCRIBERS_FILE);
            string sSubsList = null;
            try
            {
                // Any failure to open or read the file is swallowed, and the method then returns
                // null.
                System.IO.StreamReader reader = new System.IO.StreamReader(sBackendServerRootBuilder.ToString());
                sSubsList = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
            }
            catch
            {

            }
            if (null == sSubsList)
            {
                return null;
            }
            // Empty entries are kept, e.g. "a\r\nb" splits into "a", "" and "b", and a trailing
            // newline adds a final empty entry.
            return sSubsList.Split('\r', '\n', '\0');
        }
        //Set Auto DFS - on or off
        private void _SetAutoDFS(Int64 lAutoDFS)
        {
            Int64 lValue = 0;

            // Any non-zero input is stored as 1, e.g. -5 becomes 1, and the value is written as a
            // 32-bit int.
            if (lAutoDFS != 0)
            {
                lValue = 1;
            }
            RegistryBackend.SetValue("Briririo", "AutoDFS", (int)lValue);
        }
        //Get Auto DFS - on or off
        private Int64 _GetAutoDFS()
        {
            Int64 lValue;
            int iLval = 0;

            // The conversion accepts a 32-bit or 64-bit value; a non-numeric AutoDFS value throws
            // here.
            iLval = Convert.ToInt32(RegistryBackend.GetValue("Briririo", "AutoDFS"));

            // Only exactly 1 reads as on; any other stored number, such as 2, reads as off.
            if (1 == iLval)
            {
                lValue = 1;
            }
            else
            {
                lValue = 0;
            }
            return lValue;
        }
        private void SetCustomerID(string sCustID)
        {
            int iPort = 6621;
            int iSSLPort = 6622;

            // The same string becomes both Customerid and Sysid.
            RegistryBackend.SetValue("Briririo\\Tum\\Server", "Customerid", sCustID);
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Sysid", sCustID);
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Isclient", "No");
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Isserver", "Yes");

            // The ports are fixed numbers written as ints, whatever was stored before.
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "Port", iPort);
            RegistryBackend.SetValue("Briririo\\Tum\\Server\\Sysid", "SSLPort", iSSLPort);
            ServicesHelper.ServiceControl.StopTumServer();
        }
        public string GetCustomerID()
        {
            return (string)RegistryBackend.GetValue("Briririo\\Tum\\Server", "Customerid");
        }
        public string GetSysId()
        {
            return (string)RegistryBackend.GetValue("Briririo\\Tum\\Server\\Sysid", "Sysid");
        }
        public void GetLocalPath(string sServer, out string sLocalPath)
        {
            //Init the return value
            sLocalPath = string.Empty;

            StringBuilder sBackendServerRootBuilder;

            // The guard runs before the path is built, so an empty server name throws instead of
            // reading the NasDB key itself.
            if (sServer == null || sServer == string.Empty)
            {
                throw (new Exception("Null arguments passed in"));
            }

            sBackendServerRootBuilder = new StringBuilder();
            sBackendServerRootBuilder.Append("Briririo\\Tum\\Server\\NasDB");
            sBackendServerRootBuilder.Append("\\");
            sBackendServerRootBuilder.Append(sServer);

            sLocalPath = (string)RegistryBackend.GetValue(sBackendServerRootBuilder.ToString(), "LocalPath");
        }

        public int GetDataCenterModeInfo()
        {
            int iMode = 0;
            try
            {
                // If the value can't be unboxed as an int, the exception is swallowed and 0 is
                // returned.
                iMode = (int)RegistryBackend.GetValue("Briririo\\Tum\\Server", "DataCenterMode");
            }
            catch
            {
            }
            return iMode;
        }

        public void SetDataCenterModeInfo(int DCMode)
        {
            RegistryBackend.SetValue("Briririo\\Tum\\Server", "DataCenterMode", DCMode);
            // The log entry does not record which mode was set.
            m_log.WriteEntry(string.Format("Set Data Center Mode successfully."));
        }
    }
}
