/*
 * Administrative settings for a file-system cache client and its core servers are read and written
 * in the registry through RegistryBackend, and the affected services are then restarted or
 * stopped. Settings that the cache driver holds live are sent to it as DeviceIoControl requests.
 * Each request copies a small struct that starts with a caller signature into unmanaged memory,
 * sends it on a handle from CreateFile, then frees the memory and closes the handle. Debug levels
 * go through WMI classes in a namespace chosen by server role. Disconnected mode and quota reloads
 * run an external tafsutils.exe. Where a setting feeds a service or the driver, the registry value
 * is written first and the notification comes after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Each public method is a self-contained request. The only per-instance state is the event log
    /// writer, so calls depend on each other only through the registry values they share.
    /// </summary>
    public class Remote : IRemote
    {
        #region Private Data Members

        /// <summary>
        /// Upper limit on export share name length, checked by SetExportShare: a name of exactly 80
        /// characters passes and 81 is rejected.
        /// </summary>
        private const long TN_MAX_SHARE_NAME = 80;

        /// <summary>
        /// Writes to the "Briririo" log on the local machine (".") under the source "Zalvimex".
        /// DeleteServer, EnableSSL, AddEdgeSyncSetting, AddServerDR and SetCachePurgePercentFree
        /// all share this writer.
        /// </summary>
        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");

        /// <summary>
        /// Device path opened by FlushData, MarkCacheRW and MakeRefreshLazyWriteIOCTL.
        /// GetCacheState opens the mount point from PrimeHelper instead.
        /// </summary>
        private const string TAFS_FILE_SYSTEM_CACHE_DEVICE_NAME = @"\\.\T:";
        /// <summary>
        /// Every request struct built here gets this value in its CallerSignature field before it
        /// is sent, so changing it changes every driver request.
        /// </summary>
        private const UInt64 TAFS_FSD_SERVICE_CALLER_SIGNATURE = 0x83A2F4CC;
        /// <summary>
        /// Device type that CTL_CODE shifts into the top 16 bits of every control code used here.
        /// </summary>
        private const UInt32 TAFS_FSD_SERVICE_DEVICE = 44288;
        /// <summary>
        /// METHOD_BUFFERED and FILE_ANY_ACCESS are both zero, so the method bits (0-1) and access
        /// bits (14-15) of each control code stay clear.
        /// </summary>
        private const UInt32 METHOD_BUFFERED = 0;
        private const UInt32 FILE_ANY_ACCESS = 0;
        #endregion

        #region SMB options
        /// <summary>
        /// SetLastError is true so that, after a false return, callers can read the cause with
        /// Marshal.GetLastWin32Error, as the driver request methods do in their exception text.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        
        static extern bool DeviceIoControl(
             IntPtr hDevice,
             UInt32 dwIoControlCode,
             IntPtr lpInBuffer,
             UInt32 nInBufferSize,
             IntPtr lpOutBuffer,
             UInt32 nOutBufferSize,
             out UInt32 lpBytesReturned,
             IntPtr lpOverlapped);


        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE, which callers detect by casting the handle
        /// to int and comparing it with -1.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern static IntPtr CreateFile(string fileName, UInt32 fileAccess, UInt32 fileShare, IntPtr securityAttributes, UInt32 creationDisposition, UInt32 flags, IntPtr template);

        /// <summary>
        /// Releases a handle from CreateFile. Each driver request method calls it last, after
        /// freeing its unmanaged buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CloseHandle(IntPtr hObject);


        /// <summary>
        /// GenericRead here equals the 0x80000000 access literal that GetCacheState and MarkCacheRW
        /// pass to CreateFile.
        /// </summary>
        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        /// <summary>
        /// OpenExisting (3) matches the literal 0x3 disposition in every CreateFile call here, so
        /// the device must already exist for a call to succeed.
        /// </summary>
        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        /// <summary>
        /// Read | Write equals the literal 0x3 share mode passed in every CreateFile call here.
        /// </summary>
        [Flags]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// BackupSemantics equals the 0x02000000 flag literal passed in every CreateFile call here.
        /// </summary>
        [Flags]
        public enum EFileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        [Flags]
        public enum CLEARDISKOPERATION
        {
            opScrubDisk = 0,
            opClearDisk = 1,
            opClearDiskForEncryption = 2
        }
        #endregion

        #region TAFS option
        /// <summary>
        /// Identify the caller by a unique quad word number
        /// </summary>
        private struct FASTFsdServiceIdentifyCaller
        {
            /// <summary>
            /// First field of every request struct, so the driver finds the signature at offset 0
            /// of each buffer.
            /// </summary>
            public UInt64 CallerSignature;
        }

        /// <summary>
        /// Flush the whole data structure. 
        /// </summary>
        private struct TAFSFlushAllData
        {
            /// <summary>
            /// The 8-byte signature is followed by a 4-byte flag, so with default alignment
            /// Marshal.SizeOf reports 16 bytes for this struct.
            /// </summary>
            public FASTFsdServiceIdentifyCaller CallerSignature;
            /// <summary>
            /// FlushData always sends 0 here.
            /// </summary>
            public UInt32 KeepFSReadOnly;
        }

        /// <summary>
        ///  Changes the setting for Cache disk to r/w
        /// </summary>
        private struct TAFSMarkCacheRW
        {
            public FASTFsdServiceIdentifyCaller CallerSignature;
        }

        /// <summary>
        ///  Refreshes the Flushonclose setting for Cache disk
        /// </summary>
        private struct TAFSRefreshFlushOnCloseState
        {
            public FASTFsdServiceIdentifyCaller CallerSignature;
        }

        /// <summary>
        ///  queries the cache state
        /// </summary>
        private struct TAFSGetCacheState
        {
            public FASTFsdServiceIdentifyCaller CallerSignature;
            /// <summary>
            /// Sent as 0. GetCacheState passes the same buffer as output and maps a nonzero result
            /// to CACHE_STATE_RW and zero to CACHE_STATE_RO.
            /// </summary>
            public UInt32 TAFSCacheState;
        }

        /// <summary>
        /// CreateFile calls in this class pass IntPtr.Zero for security attributes rather than an
        /// instance of this struct.
        /// </summary>
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        #endregion

        public Remote()
        {
            // Makes sure the server database key exists so the later subkey enumeration has a
            // parent. Any failure is swallowed, so the constructor never throws from here.
            try
            {
                RegistryBackend.CreateKey(TUMConstants.TUM_SERVER_DB_KEY);
            }
            catch
            {
            }
        }

        #region Service Manager SDK options

        /// <summary>
        /// Returns the subkey names under the server database key, one per server added by
        /// AddServerDR. Returns null rather than throwing on any failure.
        /// </summary>
        private string[] _GetCoreApplianceIDList()
        {
            try
            {
                return RegistryBackend.GetKeys(TUMConstants.TUM_SERVER_DB_KEY);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same result as GetServerList, which reads the same key in the same way.
        /// </summary>
        public string[] GetCoreApplianceIDList()
        {
            return _GetCoreApplianceIDList();
        }
        /// <summary>
        /// Delegates to getSysID, which may create the system ID value as a side effect.
        /// </summary>
        public string GetSysID()
        {
                return getSysID();
        }

        /// <summary>
        /// Packs the parts into one control code: device type in bits 16-31, access in 14-15,
        /// function in 2-13, method in 0-1. For example, 44288 &lt;&lt; 16 gives 0xAD000000 and
        /// 3081 &lt;&lt; 2 gives 0x3024, so FlushData's code is 0xAD003024.
        /// </summary>
        private uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | (Method));
        }

        public void DeleteServer(string sServerName)
        {
            // Builds TUM_SERVER_DB_KEY\name, the same path layout that AddServerDR creates and the
            // getters read.
            StringBuilder serverdbstring = new StringBuilder();
            serverdbstring.Append(TUMConstants.TUM_SERVER_DB_KEY);
            serverdbstring.Append(@"\");
            serverdbstring.Append(sServerName);
            RegistryBackend.DeleteKey(serverdbstring.ToString());
            // If no server subkeys remain after the delete, the Isclient and Isserver flags that
            // ConfigureSiteKey set to Yes and No are blanked.
            if (CheckIfConfiguredForEdge() == true)
            {
                RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, "Isclient", "");
                RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, "Isserver", "");
            }

            m_log.WriteEntry(String.Format("Core Server {0} is removed successfully.", sServerName));

            ServicesHelper.ServiceControl.StopTumClient();
        }

        public bool CheckIfConfiguredForEdge()
        {
            // True only when the server key opens and has zero subkeys. If the key is missing,
            // OpenSubKey returns null, the SubKeyCount access throws, and the catch leaves the
            // result false.
            bool result = false;

            try
            {
                RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(TUMConstants.TUM_SERVER_DB_KEY);

                if (int.Parse(rk.SubKeyCount.ToString()) == 0)
                {
                    result = true;
                }
            }
            catch (Exception ee)
            {
            }
            return result;
        }

        public void EnableSSL(Boolean bStatus)
        {
            // Stored as 1 for true and 0 for false; GetSSLStatus treats any nonzero value as
            // enabled.
            int val = 0;
            if (bStatus) val = 1;

            RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.SERVER_SSL_FLAG, val);
            m_log.WriteEntry(String.Format("SSL is enabled."));
            ServicesHelper.ServiceControl.StopTumClient();
        }

        #region Backwards compatible without new

        public void FlushData()
        {
            // Sends the flush request to the driver. It throws if the device cannot be opened or
            // the request fails; otherwise the buffer and handle are released before returning.
            IntPtr hTafsDevice = IntPtr.Zero;
            IntPtr pTafsFlushAllInfo = IntPtr.Zero;
            TAFSFlushAllData TafsFlushAllInfo;
            TafsFlushAllInfo = new TAFSFlushAllData();
            var CTL_CODE_FOLDCACHE = CTL_CODE(TAFS_FSD_SERVICE_DEVICE, 3081, METHOD_BUFFERED, FILE_ANY_ACCESS);

            // Opens the device with access 0x1, share mode read|write, the open-existing
            // disposition and backup semantics.
            hTafsDevice = CreateFile(TAFS_FILE_SYSTEM_CACHE_DEVICE_NAME, 0x1, 0x3, IntPtr.Zero, 0x3, 0x02000000, IntPtr.Zero);

            if ((int)hTafsDevice == -1)
            {
                // Thrown before any unmanaged memory is allocated, so nothing is left to free at
                // this point.
                throw new Exception(String.Format("{0}. Remote.FlushData.CreateFile  Error is Invalid file handle.", DateTime.Now));
            }

            TafsFlushAllInfo.KeepFSReadOnly = 0;
            TafsFlushAllInfo.CallerSignature.CallerSignature = TAFS_FSD_SERVICE_CALLER_SIGNATURE;
            // DeviceIoControl takes a raw pointer, so the managed struct is copied into a global
            // allocation of the marshalled size.
            pTafsFlushAllInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAFSFlushAllData)));
            Marshal.StructureToPtr(TafsFlushAllInfo, pTafsFlushAllInfo, true);
            UInt32 nbytes = 0;

            // Input-only request: no output buffer is given, so nbytes is not examined afterwards.
            if (!DeviceIoControl(hTafsDevice, CTL_CODE_FOLDCACHE, pTafsFlushAllInfo, Convert.ToUInt32(Marshal.SizeOf(TafsFlushAllInfo)), IntPtr.Zero, 0, out nbytes, IntPtr.Zero))
            {
                throw new Exception(String.Format("{0}. Remote.FlushDataTask.  Error is {1}", DateTime.Now, Marshal.GetLastWin32Error()));
            }

            // Cleanup order is buffer first, then handle. It runs only on the path where both the
            // open and the request succeeded.
            if (pTafsFlushAllInfo != IntPtr.Zero) { Marshal.FreeHGlobal(pTafsFlushAllInfo); }
            if (hTafsDevice != IntPtr.Zero) { CloseHandle(hTafsDevice); }
        }

        public string[] GetServerList()
        {
            try
            {
                // Subkey names are the server names used as keys by DeleteServer,
                // GetServerIPAddress and GetServerIPDRAddress. Returns null on failure.
                return RegistryBackend.GetKeys(TUMConstants.TUM_SERVER_DB_KEY);
            }
            catch
            {
                return null;
            }
        }

        public Boolean GetSSLStatus()
        {
            // Any nonzero stored value counts as enabled, and a missing or unreadable value counts
            // as disabled. For example, after EnableSSL(true) stores 1, this returns true.
            int val = 0;

            try
            {
                val = (int)RegistryBackend.GetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.SERVER_SSL_FLAG);
            }
            catch
            {
                val = 0;
            }

            if (val != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string GetServerIPAddress(string sServer)
        {
            // A null or empty server name returns an empty string without touching the registry.
            // Otherwise the IPAddr value under the server's subkey is returned, which may be null
            // if it is absent.
            string ipaddr = string.Empty;
            StringBuilder serverdbstring = new StringBuilder();

            if ((sServer == null) || (string.Empty == sServer))
            {
                return ipaddr;
            }

            serverdbstring.Append(TUMConstants.TUM_SERVER_DB_KEY);
            serverdbstring.Append(@"\");
            serverdbstring.Append(sServer);
            ipaddr = (string)RegistryBackend.GetValue(serverdbstring.ToString(), "IPAddr");
            return ipaddr;
        }

        public void SetExportShare(string sShareName)
        {
            // Validation runs in order: empty, then length, then characters. The first failing
            // check decides the exception text.
            if (sShareName == null || string.Empty == sShareName)
            {
                throw new Exception("null share name??");
            }

            if (sShareName.Length > TN_MAX_SHARE_NAME)
            {
                throw new Exception(String.Format("{0}. AsgaardRemote.SetExportShare.  {1} length is greater than {2} characters.", DateTime.Now, sShareName, TN_MAX_SHARE_NAME));
            }

            // Rejects path, wildcard and quote characters, including the typographic left quote
            // and the dot. For example, "Data.Share" is rejected and "DataShare" is accepted.
            if ((sShareName.Contains(@"\")) ||
                (sShareName.Contains(@"/")) ||
                (sShareName.Contains("*")) ||
                (sShareName.Contains(":")) ||
                (sShareName.Contains("?")) ||
                (sShareName.Contains("“")) ||
                (sShareName.Contains(">")) ||
                (sShareName.Contains("<")) ||
                (sShareName.Contains("|")) ||
                (sShareName.Contains(".")) ||
                (sShareName.Contains("\"")))

            {
                throw new Exception(String.Format("{0}. AsgaardRemote.SetExportShare.  {1} contains invalid characters.  Invalid characters are \\ / * : ? “ < > | . \"", DateTime.Now, sShareName));
            }
            // Stored under the client key, where GetExportShare reads it back.
            RegistryBackend.SetValue(TUMConstants.TUM_CLIENT_REG_KEY, "ExportShare", sShareName);
        }

        public string GetExportShare()
        {
            // There is no catch here, so a registry read failure reaches the caller. A missing
            // value comes back as null.
            string sshare = string.Empty;
            sshare = (string)RegistryBackend.GetValue(TUMConstants.TUM_CLIENT_REG_KEY, "ExportShare");
            return sshare;
        }

        #endregion
        #endregion

        #region Edge Sync options
        public bool AddEdgeSyncSetting(bool isMaster, string masterIP, bool metaDataOnly)
        {
            // Writes three values, then restarts the service. On any exception it logs and returns
            // false, and the values already written before the failure stay in place.
            try
            {
                if (isMaster)
                {
                    RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER, "Yes");
                }
                else
                {
                    RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER, "No");
                }

                // The master IP is trimmed before it is stored. A null masterIP throws here and is
                // caught, so the call returns false with IsMaster already written.
                RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_MASTERIP, masterIP.Trim());

                if (metaDataOnly)
                {
                    RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_METADATAONLY, "Yes");
                }
                else
                {
                    RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_METADATAONLY, "No");
                }

                // The restart comes after all three values are written, so the service starts with
                // the complete set.
                ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.IXDADOR_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART);

                return true;
            }
            catch (Exception e)
            {
                m_log.WriteEntry("Error in edge sync configuration." + e?.ToString(), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when the subkey is missing or the value is null, empty or
        /// whitespace. A non-string value makes the string cast throw.
        /// </summary>
        private string GetRegistryValue(RegistryKey hklm, string subKey, string value)
        {
            RegistryKey key = hklm.OpenSubKey(subKey);

            if (key == null)
            {
                return string.Empty;
            }

            string regValue = (string)key.GetValue(value);

            if (String.IsNullOrWhiteSpace(regValue))
            {
                return string.Empty;
            }
            else
            {
                return regValue;
            }
        }
        public string GetEdgeSyncState()
        {
            // Uses the 64-bit registry view. It returns "Yes" or "No" only when the value equals
            // that exact text; any other text, including "yes", falls through to an empty string.
            using (RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            { 
               if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == "Yes")
               {
                   return "Yes";
               }
               else if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == "No")
               {
                   return "No";
               }
               else if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == string.Empty)
               {
                   return string.Empty;
               }
            }
            return string.Empty;
        }

        public bool SetEagerMatchExpression(string value)
        {
            // Returns true unless the write throws, and any exception is turned into false.
            try
            {
                using (RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                { 
                    RegistryBackend.SetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_REG_KEY_EagerMatchExpression, value);
                }
                return true;
            }
            catch (Exception ee)
            {
                return false;
            }                 
        }

        public string GetEagerMatchExpression()
        {
            // Returns the stored value, or an empty string if the read throws. A missing value may
            // come back as null.
            string eagermatchexpression = string.Empty;

            try
            {
                eagermatchexpression = (string)RegistryBackend.GetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_REG_KEY_EagerMatchExpression);
                return eagermatchexpression;
            }
            catch (Exception ee)
            {
                return eagermatchexpression;
            }            
        }

        public string GetMasterIPAddress()
        {
            // Returns the master IP that AddEdgeSyncSetting stored trimmed, or an empty string if
            // the read throws.
            string masterip = string.Empty;

            try
            {
                masterip = (string)RegistryBackend.GetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_MASTERIP);
                return masterip;
            }
            catch (Exception ee)
            {
                return masterip;
            }                               
        }

        public string GetMetaDataOnly()
        {
            // Returns "Yes" or "No" as written by AddEdgeSyncSetting, or an empty string if the
            // read throws.
            string metadataonly = string.Empty;

            try
            {
                metadataonly = (string)RegistryBackend.GetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_METADATAONLY);
                return metadataonly;
            }
            catch (Exception ee)
            {
                return metadataonly;
            }
        }
        public string GetIsMasterFlag()
        {
            // Gives the same result as GetEdgeSyncState with the checks in another order: "Yes",
            // "No" or an empty string for anything else.
            using (RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == string.Empty)
                {
                    return string.Empty;
                }
                else if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == "Yes")
                {
                    return "Yes";
                }
                else if (GetRegistryValue(hklm, TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER) == "No")
                {
                    return "No";
                }
            }
            return string.Empty;
        }

        public bool RemoveSyncSettings()
        {
            // Deletes the three values AddEdgeSyncSetting writes plus the clients-connected value,
            // then restarts the service. If any delete throws, the later deletes and the restart
            // are skipped and the call returns false.
            try
            {
                RegistryBackend.DeleteValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_ISMASTER);
                RegistryBackend.DeleteValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_MASTERIP);
                RegistryBackend.DeleteValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_METADATAONLY);
                RegistryBackend.DeleteValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.EDGESYNC_CLIENTSCONNECTED);

                ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.IXDADOR_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART);

                return true;
            }
            catch
            {
                return false;
            }                
        }
        #endregion

        #region SMB options

        public void AddServerDR(string sServerName, string sServerIP, bool bUseSSL, string sSSLusername, string sSSLpassword)
        {
            // Fixed ports stored for every server: 6621 plain and 6622 SSL, whatever the SSL
            // choice.
            int sServerPort = 6621;
            int sSSLServerPort = 6622;

            StringBuilder serverdbstring = new StringBuilder();
            string sSysID = string.Empty;

            if (sServerName == null || sServerName == string.Empty)
            {
                throw new Exception("Server name is empty.");
            }

            serverdbstring.Append(TUMConstants.TUM_SERVER_DB_KEY);
            serverdbstring.Append(@"\");
            serverdbstring.Append(sServerName);
            // getSysID creates the system ID value if reading it throws. Its result is then
            // replaced by the direct read below.
            sSysID = getSysID();

            RegistryBackend.CreateKey(serverdbstring.ToString().Trim());
            RegistryBackend.SetValue(serverdbstring.ToString(), "IPAddr", sServerIP.Trim());
            RegistryBackend.SetValue(serverdbstring.ToString(), "Port", sServerPort);
            RegistryBackend.SetValue(serverdbstring.ToString(), "SSLPort", sSSLServerPort);

            sSysID = (string)RegistryBackend.GetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.TUM_SYSID);
            // A null read (the value is absent without an exception) falls back to the machine
            // name before the ID is passed on.
            if (sSysID == null)
            {
                sSysID = System.Environment.MachineName;
            }

            // Writes an empty site key and customer ID, marks this machine as client, and stops
            // the client service.
            ConfigureSiteKey(string.Empty, string.Empty, sSysID);

            if (bUseSSL)
            {
                // The SSL flag is only written when it is true, so a false request writes nothing
                // to this value.
                RegistryBackend.SetIntValue(serverdbstring.ToString(), TUMConstants.USESSL, bUseSSL);
            }

            // Store the username and password
            if ((sSSLusername != string.Empty) && (sSSLpassword != string.Empty))
            {
                // Only written when both strings are non-empty. The password's UTF-16 bytes are
                // encrypted with DPAPI at machine scope, which ties the stored blob to this
                // machine, and are stored as binary.
                RegistryBackend.SetValue(serverdbstring.ToString(), "username", sSSLusername);
                byte[] hashword = ProtectedData.Protect(System.Text.Encoding.Unicode.GetBytes(sSSLpassword), null, DataProtectionScope.LocalMachine);
                RegistryBackend.SetBinary(serverdbstring.ToString(), "password", hashword);
            }

            // The result of this restart is not checked; only the prime service restart below
            // decides whether the call throws.
            ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.LMC_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART);

            m_log.WriteEntry(String.Format("New Core Server {0} is added successfully.", sServerName));

            // Sets the prime service to start automatically. The nulls and SERVICETYPE_NO_CHANGE
            // leave its other settings as they are.
            ServicesHelper.ServiceConfig.PrimeConfigureService(TUMConstants.PRIME_SERVICE_NAME, null, null, null, null, null, ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE, ServicesHelper.ServiceStartType.SERVICE_AUTO_START, null, null, false);

            if (!ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.PRIME_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART))
            {
                throw new Exception("Unable to Start Briririo User Module Service");
            }
        }

        public void AddStorageQOSDetails(Int32 writeBytRate, Int32 writeBytMax, Int32 fetchByteMax, Int32 fetchByteRate, Int32 flushByteMax, Int32 flushByteRate)
        {
            // CreateSubKey opens the key for writing, or creates it if it is absent. All six
            // limits are stored as DWORDs.
            RegistryKey hkhm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(TUMConstants.TAFS_REG_KEY);

            hkhm.SetValue(TUMConstants.QOS_WRITE_BYTE_RATE_KEY, writeBytRate, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.QOS_WRITE_BYTE_MAX_KEY, writeBytMax, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.QOS_FETCH_BYTE_MAX_KEY, fetchByteMax, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.QOS_FETCH_BYTE_RATE_KEY, fetchByteRate, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.QOS_FLUSH_BYTE_MAX_KEY, flushByteMax, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.QOS_FLUSH_BYTE_RATE_KEY, flushByteRate, RegistryValueKind.DWord);

            hkhm.Close();

            // Throws if the restart fails, after the registry already holds the new limits.
            if (!ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.PRIME_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART))
            {
                throw new Exception("Unable to restart Briririo User Module Service");
            }
        }

        public Dictionary<string, Int32> FetchStorageQOSDetails()
        {
            // Reads the six limits in a fixed order into a dictionary keyed by value name. Any
            // unreadable value is reported as 0.
            List<string> KeyNames = new List<string>();
            KeyNames.Add(TUMConstants.QOS_WRITE_BYTE_MAX_KEY);
            KeyNames.Add(TUMConstants.QOS_WRITE_BYTE_RATE_KEY);
            KeyNames.Add(TUMConstants.QOS_FETCH_BYTE_MAX_KEY);
            KeyNames.Add(TUMConstants.QOS_FETCH_BYTE_RATE_KEY);
            KeyNames.Add(TUMConstants.QOS_FLUSH_BYTE_MAX_KEY);
            KeyNames.Add(TUMConstants.QOS_FLUSH_BYTE_RATE_KEY);

            Dictionary<string, int> dictKeyValues = new Dictionary<string, int>();

            foreach (string val in KeyNames)
            {
                int retVal = ReadRegForStorageQOS(val);
                dictKeyValues.Add(val, retVal);
            }

            return dictKeyValues;
        }

        public Int32 ReadRegForStorageQOS(string KeyName)
        {
            try
            {
                // Convert.ToInt32 turns a null (missing) value into 0. A non-numeric value throws
                // and is also reported as 0.
                return Convert.ToInt32(RegistryBackend.GetValue(TUMConstants.TAFS_REG_KEY, KeyName));
            }
            catch
            {
                return 0;
            }
        }

        public Dictionary<string, string> FetchCacheCleanerDetails()
        {
            // Reads the four cache cleaner settings written by AddCacheCleanerDetails into a
            // dictionary keyed by value name.
            List<string> KeyNames = new List<string>();
            KeyNames.Add(TUMConstants.CACHE_CLEANER_START_HOUR_KEY);
            KeyNames.Add(TUMConstants.CACHE_CLEANER_STOP_HOUR_KEY);
            KeyNames.Add(TUMConstants.CACHE_MAX_PERCENTAGE_KEY);
            KeyNames.Add(TUMConstants.CACHE_HIGHWATER_PERCENTAGE_KEY);

            Dictionary<string, string> dictKeyValues = new Dictionary<string, string>();

            foreach (string val in KeyNames)
            {
                string retVal = ReadRegForCacheCleaner(val);
                dictKeyValues.Add(val, retVal);
            }

            return dictKeyValues;
        }

        public string ReadRegForCacheCleaner(string KeyName)
        {
            try
            {
                // Convert.ToString turns a missing (null) value into an empty string, while a
                // thrown read error gives null, so callers can tell the two cases apart.
                return Convert.ToString(RegistryBackend.GetValue(TUMConstants.TUM_CLIENT_REG_KEY, KeyName));
            }
            catch
            {
                return null;
            }
        }

        public void AddCacheCleanerDetails(Int32 startHour, Int32 stopHour, Int32 dskMaxPercentage, Int32 dskHardMaxPercentage)
        {
            // Writes four DWORDs under the client key, then stops the client service. No range
            // check is made on hours or percentages.
            RegistryKey hkhm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(TUMConstants.TUM_CLIENT_REG_KEY);

            hkhm.SetValue(TUMConstants.CACHE_CLEANER_START_HOUR_KEY, startHour, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.CACHE_CLEANER_STOP_HOUR_KEY, stopHour, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.CACHE_MAX_PERCENTAGE_KEY, dskMaxPercentage, RegistryValueKind.DWord);
            hkhm.SetValue(TUMConstants.CACHE_HIGHWATER_PERCENTAGE_KEY, dskHardMaxPercentage, RegistryValueKind.DWord);
            hkhm.Close();
            ServicesHelper.ServiceControl.StopTumClient();
        }

        public void GetServerIPDRAddress(string sServerName, out string sServerIP, out string sDRAddress, ref int ssl)
        {
            // The out strings start empty but take whatever the registry returns, which may be
            // null. A null or empty server name throws before any lookup.
            sServerIP = string.Empty;
            sDRAddress = string.Empty;

            StringBuilder serverdbstring = new StringBuilder();

            if (sServerName == null || sServerName == string.Empty)
            {
                throw new Exception("Null arguments passed in");
            }

            serverdbstring.Clear();
            serverdbstring.Append(TUMConstants.TUM_SERVER_DB_KEY);
            serverdbstring.Append(@"\");
            serverdbstring.Append(sServerName);

            sServerIP = (string)RegistryBackend.GetValue(serverdbstring.ToString(), "IPAddr");

            // The DR interface is only looked up when an IP address was found for the server.
            if (sServerIP != null)
            {
                sDRAddress = (string)RegistryBackend.GetValue(serverdbstring.ToString(), TUMConstants.NETOPT_DR_INTERFACE);
            }

            try
            {
                // The SSL flag is read separately; a failed read (for example, when AddServerDR
                // never wrote it) sets ssl to 0.
                ssl = RegistryBackend.GetIntegerValue(serverdbstring.ToString(), TUMConstants.USESSL);
            }
            catch
            {
                ssl = 0;
            }
        }

        public int GetCachePurgePercentFree()
        {
            // There is no fallback here: a missing or non-integer value makes the unboxing cast
            // throw to the caller.
            return (int)(RegistryBackend.GetValue(TUMConstants.TUM_CLIENT_REG_KEY, TUMConstants.CACHE_PURGE_PERCENT_KEY));
        }

        public void SetCachePurgePercentFree(int lValue)
        {
            // Any int is stored without a range check, and the change is logged.
            RegistryBackend.SetValue(TUMConstants.TUM_CLIENT_REG_KEY, TUMConstants.CACHE_PURGE_PERCENT_KEY, lValue);
            m_log.WriteEntry(String.Format("Cache purge free % changed to {0}.", lValue));
        }

        public void SetFlushOnCloseEnabled(bool bVal)
        {
            // The setting is stored as a lazy write period: 0 when flush-on-close is enabled and 5
            // when it is disabled. GetFlushOnCloseEnabled reports true only for 0.
            Int32 lValue = 0;

            if (bVal == false)
            {
                lValue = 5;
            }

            RegistryBackend.SetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.LAZY_WRITE_PERIOD_KEY, lValue);
            // The driver is told to reread the setting after the registry write. If the device
            // cannot be opened this throws, with the new value already stored.
            MakeRefreshLazyWriteIOCTL();
        }

        public Boolean GetFlushOnCloseEnabled()
        {
            bool bFlushToSMB = false;
            Int32 iLazyWriteVal = 0;

            try
            {
                // For example, a stored 5 gives false and a stored 0 gives true. A missing or
                // non-integer value gives false.
                iLazyWriteVal = (Int32)RegistryBackend.GetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.LAZY_WRITE_PERIOD_KEY);

                if (iLazyWriteVal == 0)
                {
                    bFlushToSMB = true;
                }
            }
            catch
            {
                bFlushToSMB = false;
            }

            return bFlushToSMB;
        }

        public Boolean GetDisconnectedSupport()
        {
            int disconnectedsupport = 0;

            try
            {
                // Any nonzero value means enabled. A missing or unreadable value means disabled.
                disconnectedsupport = (int)RegistryBackend.GetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_DISCONNECTEDMODE);
                if (disconnectedsupport == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public void SetDisconnectedMode(bool enable)
        {
            // Runs tafsutils with -edrw (enable) or -ddrw (disable) on the cache mount point and
            // inspects the tool's output.
            string cachedrw = DirectoryHelper.getCacheMountpoint();
            string installpath = DirectoryHelper.getInstallDir();
            string cmdArgs;

            if (enable == true)
            {
                cmdArgs = "-edrw " + cachedrw;
            }
            else
            {
                cmdArgs = "-ddrw " + cachedrw;
            }

            Process p = Process.Start(new ProcessStartInfo(installpath + @"\bin\tafsutils.exe")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = cmdArgs,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Sends one newline to the tool's standard input.
            p.StandardInput.WriteLine();

            // ReadToEnd blocks until the tool closes its output, so this call waits for the tool
            // to finish writing.
            string result = p.StandardOutput.ReadToEnd();

            // The text "31" anywhere in the output is treated as a WAN disconnection and raises an
            // exception.
            if (result.IndexOf("31") != -1)
            {
                throw new Exception("WAN Disconnection occurred, disconnection support cannot be changed now. Please try again later.");
            }

            p.Close();
        }

        public Boolean GetQuotaSupport()
        {
            int quotasupport = 0;

            try
            {
                // Any nonzero value means enabled. A missing or unreadable value means disabled.
                quotasupport = (int)RegistryBackend.GetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_ENABLEQUOTASUPPORT);
                if (quotasupport  == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }            
        }

        public Boolean GetABESupport()
        {
            try
            {
                StringBuilder abevaluename = new StringBuilder();
                abevaluename.Append(TUMConstants.TUM_CLIENT_REG_KEY);
                // True only for a positive masked-on value; zero, negative or unreadable values
                // give false.
                if ( RegistryBackend.GetIntegerValue(abevaluename.ToString(), TUMConstants.TUM_MASKEDON_KEY) > 0)
                { return true; }
                else
                { return false; }
            }
            catch
            {
                return false;
            }
        }

        public void SetABESupport(bool enable)
        {
            StringBuilder abevaluename = new StringBuilder();
            abevaluename.Append(TUMConstants.TUM_CLIENT_REG_KEY);
            // The masked-on and masked-off values are always set as a pair, one holding ABE_FLAG
            // and the other 0, before the service restart.
            if (enable == true)
            {
                RegistryBackend.SetIntValue(abevaluename.ToString(), TUMConstants.TUM_MASKEDON_KEY, TUMConstants.ABE_FLAG);
                RegistryBackend.SetIntValue(abevaluename.ToString(), TUMConstants.TUM_MASKEDOFF_KEY, 0);
            }
            else
            {
                RegistryBackend.SetIntValue(abevaluename.ToString(), TUMConstants.TUM_MASKEDON_KEY, 0);
                RegistryBackend.SetIntValue(abevaluename.ToString(), TUMConstants.TUM_MASKEDOFF_KEY, TUMConstants.ABE_FLAG);
            }
            ServicesHelper.ServiceControl.SendServiceAction(TUMConstants.PRIME_SERVICE_NAME, ServicesHelper.SERVICE_COMMANDS.RESTART);
        }

        public void SetQuotaSupport(bool enable)
        {
            string cachedrw = DirectoryHelper.getCacheMountpoint();
            string installpath = DirectoryHelper.getInstallDir(); 
            // The registry flag is written first, then tafsutils -reload is run on the mount
            // point. The tool's output is not read and its result is not checked.
            string cmdArgs = "-reload " + cachedrw;
            
            if (enable == true)
            {
               RegistryBackend.SetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_ENABLEQUOTASUPPORT, 1);
            }
            else
            {
               RegistryBackend.SetValue(TUMConstants.TAFS_REG_KEY, TUMConstants.TAFS_ENABLEQUOTASUPPORT, 0);
            }

            Process p = Process.Start(new ProcessStartInfo(installpath + @"\bin\TAFSUTILS.EXE")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = cmdArgs,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            p.StandardInput.WriteLine();

            p.Close();
        }

        public Int32 GetCacheState()
        {
            // Starts as read-write, and any exception leaves it that way, so failures report
            // CACHE_STATE_RW.
            Int32 retval = TUMConstants.CACHE_STATE_RW;
            IntPtr hTafsDevice = IntPtr.Zero;
            IntPtr pTafsCacheState = IntPtr.Zero;

            try
            {
                PrimeHelper helper = new PrimeHelper();
                string strCacheMountPoint = PrimeHelper.GetCacheMountPoint();
                // Function code 3098, giving 0xAD003068 under the same packing as CTL_CODE.
                var CTL_CODE_CACHESTATE = CTL_CODE(TAFS_FSD_SERVICE_DEVICE, 3098, METHOD_BUFFERED, FILE_ANY_ACCESS);

                // Opens the cache mount point, not the fixed device name, with generic read
                // access.
                hTafsDevice = CreateFile(strCacheMountPoint, 0x80000000, 0x3, IntPtr.Zero, 0x3, 0x02000000, IntPtr.Zero);

                if ((int)hTafsDevice == -1)
                {
                    String errMessage = Process.GetCurrentProcess().ProcessName;
                    int errcode = Marshal.GetLastWin32Error();
                    throw new Exception("Unable to open TAFS Device File, Process is " + errMessage + " and error is " + errcode.ToString());
                }

                TAFSGetCacheState TafsCacheState;
                TafsCacheState = new TAFSGetCacheState();
                TafsCacheState.CallerSignature.CallerSignature = TAFS_FSD_SERVICE_CALLER_SIGNATURE;
                TafsCacheState.TAFSCacheState = 0;

                pTafsCacheState = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAFSGetCacheState)));
                Marshal.StructureToPtr(TafsCacheState, pTafsCacheState, true);
                UInt32 nbytes = 0;

                // The same buffer is passed as input and output, so the driver's answer overwrites
                // the request in place.
                if (!DeviceIoControl(hTafsDevice, CTL_CODE_CACHESTATE, pTafsCacheState, Convert.ToUInt32(Marshal.SizeOf(TafsCacheState)), pTafsCacheState, Convert.ToUInt32(Marshal.SizeOf(typeof(TAFSGetCacheState))), out nbytes, IntPtr.Zero))
                {
                    throw new Exception("DeviceIOControl failed with error " + Marshal.GetLastWin32Error().ToString());
                }

                // Copies the driver's reply back into the managed struct to read TAFSCacheState.
                TafsCacheState = (TAFSGetCacheState)Marshal.PtrToStructure(pTafsCacheState, typeof(TAFSGetCacheState));

                if (TafsCacheState.TAFSCacheState != 0)
                    retval = TUMConstants.CACHE_STATE_RW;
                else
                    retval = TUMConstants.CACHE_STATE_RO;

            }
            catch (Exception ee)
            {
               
            }

            // Runs after both success and a swallowed failure; each pointer is released only if it
            // was set.
            if (pTafsCacheState != IntPtr.Zero) { Marshal.FreeHGlobal(pTafsCacheState); };
            if (hTafsDevice != IntPtr.Zero) { CloseHandle(hTafsDevice); };

            return retval;
        }

        public void MarkCacheRW()
        {
            IntPtr hTafsDevice = IntPtr.Zero;
            IntPtr pTafsCacheData = IntPtr.Zero;
            // Function code 3097 (0xAD003064). It opens the fixed device with generic read access,
            // sends a signature-only request with no output, and throws on any failure.
            var CTL_CODE_CACHERW = CTL_CODE(TAFS_FSD_SERVICE_DEVICE, 3097, METHOD_BUFFERED, FILE_ANY_ACCESS);
            TAFSMarkCacheRW TafsCacheRW;
            TafsCacheRW = new TAFSMarkCacheRW();

            hTafsDevice = CreateFile(TAFS_FILE_SYSTEM_CACHE_DEVICE_NAME, 0x80000000, 0x3, IntPtr.Zero, 0x3, 0x02000000, IntPtr.Zero);

            if ((int)hTafsDevice == -1)
            { throw new Exception("Unable to open TAFS Device File."); }

            TafsCacheRW.CallerSignature.CallerSignature = TAFS_FSD_SERVICE_CALLER_SIGNATURE;
            pTafsCacheData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAFSMarkCacheRW)));
            Marshal.StructureToPtr(TafsCacheRW, pTafsCacheData, true);
            UInt32 nbytes = 0;
            if (!DeviceIoControl(hTafsDevice, CTL_CODE_CACHERW, pTafsCacheData, Convert.ToUInt32(Marshal.SizeOf(TafsCacheRW)), IntPtr.Zero, 0, out nbytes, IntPtr.Zero))
            { throw new Exception("DeviceIOControl failed with error " + Marshal.GetLastWin32Error().ToString()); }

            if (pTafsCacheData != IntPtr.Zero) { Marshal.FreeHGlobal(pTafsCacheData); };
            if (hTafsDevice != IntPtr.Zero) { CloseHandle(hTafsDevice); };
        }

        public void MakeRefreshLazyWriteIOCTL()
        {
            IntPtr hTafsDevice = IntPtr.Zero;
            IntPtr pTafsData = IntPtr.Zero;
            // Function code 3095 (0xAD00305C). This is the call SetFlushOnCloseEnabled makes after
            // storing the lazy write period.
            var CTL_CODE_REFRESHLAZYWRITE = CTL_CODE(TAFS_FSD_SERVICE_DEVICE, 3095, METHOD_BUFFERED, FILE_ANY_ACCESS);
            TAFSRefreshFlushOnCloseState TafsRefreshState;
            TafsRefreshState = new TAFSRefreshFlushOnCloseState();

            hTafsDevice = CreateFile(TAFS_FILE_SYSTEM_CACHE_DEVICE_NAME, 0x1, 0x3, IntPtr.Zero, 0x3, 0x02000000, IntPtr.Zero);

            if ((int)hTafsDevice == -1)
            { throw new Exception("Unable to open TAFS Device File."); }

            TafsRefreshState.CallerSignature.CallerSignature = TAFS_FSD_SERVICE_CALLER_SIGNATURE;
            pTafsData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAFSRefreshFlushOnCloseState)));
            Marshal.StructureToPtr(TafsRefreshState, pTafsData, true);
            UInt32 nbytes = 0;

            if (!DeviceIoControl(hTafsDevice, CTL_CODE_REFRESHLAZYWRITE, pTafsData, Convert.ToUInt32(Marshal.SizeOf(TafsRefreshState)), IntPtr.Zero, 0, out nbytes, IntPtr.Zero))
            { throw new Exception("DeviceIOControl failed with error " + Marshal.GetLastWin32Error().ToString()); }

            if (pTafsData != IntPtr.Zero) { Marshal.FreeHGlobal(pTafsData); };
            if (hTafsDevice != IntPtr.Zero) { CloseHandle(hTafsDevice); };
        }

        private string getSysID()
        {
            string sSysID = string.Empty;

            // If reading the value throws, the machine name is used and written back, creating the
            // key first. A read that returns null without throwing is returned as null.
            try
            {
                sSysID = (string)RegistryBackend.GetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.TUM_SYSID);
            }
            catch
            {
                sSysID = System.Environment.MachineName;

                RegistryBackend.CreateKey(TUMConstants.TUM_SYSID_KEY);
                RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.TUM_SYSID, sSysID);
            }
            return sSysID;
        }

        private void ConfigureSiteKey(string sSiteKey, string sCustID, string sSysID)
        {
            // Creates the three keys before setting values in them. It marks this machine as
            // client ("Yes") and not server ("No"), then stops the client service.
            RegistryBackend.CreateKey(TUMConstants.TUM_SITEKEY_KEY);
            RegistryBackend.CreateKey(TUMConstants.TUM_SYSID_KEY);
            RegistryBackend.CreateKey(TUMConstants.TAFS_CACHE_SETTINGS_KEY);
            RegistryBackend.SetValue(TUMConstants.TUM_SITEKEY_KEY, "SiteKey", sSiteKey);
            RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, TUMConstants.TUM_SYSID, sSysID);
            RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, "Isclient", "Yes");
            RegistryBackend.SetValue(TUMConstants.TUM_SYSID_KEY, "Isserver", "No");
            RegistryBackend.SetValue(TUMConstants.TAFS_CACHE_SETTINGS_KEY, "Customerid", sCustID);

            ServicesHelper.ServiceControl.StopTumClient();
        }
        #endregion

        private string getMIProviderNamespace(SERVERROLE role)
        {
            // EDGE and CORE map to their own WMI namespaces; any other role gives an empty string.
            String strPathName = "";
            if (role == SERVERROLE.EDGE)
            {
                strPathName = TUMConstants.EDGE_MI_PROVIDER_NAMESPACE;
            }
            else if (role == SERVERROLE.CORE)
            {
                strPathName = TUMConstants.CORE_MI_PROVIDER_NAMESPACE;
            }
            else
            {
                strPathName = "";
            }

            return strPathName;
        }

        public int GetDebugLevel(SERVERROLE role)
        {
            Int32 debuglevel = 0;
            try
            {
              
                ManagementScope objnamespace = new ManagementScope(getMIProviderNamespace(role));
                ManagementPath objpath = new ManagementPath(TUMConstants.EDGE_MI_PROVIDER_CLASS);
                ManagementClass objectobject = new ManagementClass(objnamespace, objpath, null);
                ManagementBaseObject inparam = objectobject.Methods["SetDebugLevel"].InParameters;

                // When there are several instances, the last one's DebugLevel wins. With no
                // instances, or on any error, 0 is returned.
                foreach (ManagementObject genericobject in objectobject.GetInstances())
                {
                    debuglevel = Convert.ToInt32(genericobject.Properties["DebugLevel"].Value.ToString());
                }
            }
            catch (ManagementException err)
            {
            }
            catch (Exception err)
            {
            }
            return debuglevel;
        }

        public void SetDebugLevel(string sDebugLevel, SERVERROLE role)
        {
            string strRegKey = "";
            // Roles other than CORE and EDGE skip the registry write but still go on to the WMI
            // call.
            if (role == SERVERROLE.CORE)
            {
                strRegKey = TUMConstants.TUM_CORE_LOG_LEVEL_REGKEY;
            }
            else if (role == SERVERROLE.EDGE)
            {
                strRegKey = TUMConstants.TUM_EDGE_LOG_LEVEL_REGKEY;
            }

            if (!string.IsNullOrEmpty(strRegKey))
            {
                using ( RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // Opened writable under the 64-bit view. If the key is missing, the registry
                    // write is skipped without error.
                    RegistryKey localmachinekey = hklm.OpenSubKey(strRegKey, true);

                    if (localmachinekey != null)
                    {
                        localmachinekey.SetValue(TUMConstants.PRIME_MI_PROVIDER_PROPERTY_DEBUGLEVEL, sDebugLevel, RegistryValueKind.DWord);
                    }
                }
            }

            try
            {
                ServiceController service = new ServiceController(TUMConstants.PRIME_SERVICE_NAME);
                // The service must be running for the WMI call; otherwise this throws after the
                // registry value has already been written.
                if (service.Status != ServiceControllerStatus.Running)
                {
                    throw new Exception(TUMConstants.PRIME_SERVICE_NAME + " is not running. Can't change Debug level.");
                }

                ManagementScope objnamespace = new ManagementScope(getMIProviderNamespace(role));
                ManagementPath objpath = new ManagementPath(TUMConstants.EDGE_MI_PROVIDER_CLASS);
                ManagementClass objectobject = new ManagementClass(objnamespace, objpath, null);
                ManagementBaseObject inparam = objectobject.Methods["SetDebugLevel"].InParameters;

                foreach (ManagementObject genericobject in objectobject.GetInstances())
                {
                    // The trimmed level is set on the shared input parameters and invoked on every
                    // instance.
                    inparam["DebugLevel"] = sDebugLevel.Trim();
                    genericobject.InvokeMethod("SetDebugLevel", inparam, null);
                }
            }
            catch (ManagementException err)
            {
                // WMI failures are wrapped with a fixed message; other exceptions are rethrown.
                throw new Exception("Failed to set debug level for logs.", err);
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Method to Upload Debug logs to FTP
        /// </summary>
        /// <param name="folderName"></param>
        public void UploadDebugLogtoFTP(string folderName)
        {
            ILicense license = new License();
            try
            {
                // Finds the script by swapping "\Bin" for "\Tools\Scripts" in the assembly folder.
                // For example, C:\App\Bin\UploadServiceLogs.ps1 becomes
                // C:\App\Tools\Scripts\UploadServiceLogs.ps1; the replace is case-sensitive.
                string script = System.IO.File.ReadAllText((AssemblyDirectory + @"\UploadServiceLogs.ps1").Replace(@"\Bin", @"\Tools\Scripts"), System.Text.Encoding.Default);
                string customerFolder = folderName.Trim();
                // Folder names containing quotes (straight, back or typographic), $, ;, &, |,
                // brackets or line breaks are refused before they are substituted into the script
                // text.
                if (customerFolder.IndexOfAny(new char[] { '\'', '"', '`', '$', ';', '&', '|', '(', ')', '{', '}', '\r', '\n', '\u2018', '\u2019', '\u201C', '\u201D' }) != -1)
                {
                    throw new Exception("Invalid folder name.");
                }
                // Every "<customerFolder>" placeholder in the script is replaced before the script
                // runs.
                script = script.Replace("<customerFolder>", customerFolder);
                license.ExecutePowershellScript(script);
            }
            catch (Exception exp)
            {
                // Every failure, including a rejected folder name, surfaces with this one message
                // and no inner exception.
                throw new Exception("Failed in executing powershell script.");
            }
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is unescaped (%20 becomes a space) before
                // the directory part is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Retrieves the full path to the cache's root drive
        /// </summary>
        /// <returns></returns>
        private string LocalFSRootPath()
        {
            try
            {
                // An empty result is treated by ValidateLocalFS as "path not found".
                return RegistryBackend.GetStringValue(TUMConstants.TAFS_REG_KEY_FOLDER, TUMConstants.LOCAL_FOLDER);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieves the configured size of the cache from the registry
        /// </summary>
        /// <returns></returns>
        private Int64 GetDriveSize()
        {
            try
            {
                // A failed read gives 0, which ValidateLocalFS replaces with CACHE_SIZE_DEFAULT.
                return RegistryBackend.GetIntegerValue(TUMConstants.TAFS_REG_KEY_FOLDER, TUMConstants.CACHE_SIZE);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Validates the cache disk space using following conditions:
        /// 1] Disk should be formatted with NTFS
        /// 2] Device type is Fixed
        /// 3] Polled disk's free space is more than configured disk size for cache
        /// </summary>
        /// <returns>true - If disk is validated
        /// false - If validation fails</returns>


        public bool ValidateLocalFS()
        {
            long totalAvailableSize, driveSize;
            // Succeeds only if some drive whose name matches the cache path has the expected type
            // and format and enough free space.
            string localfs = LocalFSRootPath();

            if (localfs.Length == 0)
            {
                // path not found
                return false;
            }
            // Takes three characters starting at index 4 to form a drive name. For example,
            // "\\?\D:\cache" gives "D:\", which matches DriveInfo.Name.
            string ll_drvrletters = localfs.Substring(4, 3);
            driveSize = GetDriveSize();
            
            if (driveSize > 0)
            {
                // The configured size is scaled by 1024 * 1024 to compare with free bytes. For
                // example, 2048 becomes 2,147,483,648.
                totalAvailableSize = driveSize * 1024 * 1024;
            }
            else
            {
                totalAvailableSize = TUMConstants.CACHE_SIZE_DEFAULT;
            }

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name.Equals(ll_drvrletters))
                {
                    // Drive type and format are compared as strings with the constants, and free
                    // space must be at least the required size.
                    if (drive.DriveType.ToString() == TUMConstants.LOCAL_STORAGE_DRIVE_TYPE
                        && drive.DriveFormat == TUMConstants.LOCAL_STORAGE_DRIVE_SYSTEM_TYPE
                        && drive.AvailableFreeSpace >= totalAvailableSize)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public Object[] GetValueNames(string path, string valueName)
        {
            // Passes the arguments straight to RegistryBackend and returns its result unchanged.
            return RegistryBackend.GetValueNames(path, valueName);
        }
    }
}
