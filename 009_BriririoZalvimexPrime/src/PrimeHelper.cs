/*
 * Carries out machine administration for the product through the local account database (WinNT
 * provider), WMI, the netsh-free "net share" command and the advapi32 token API. Most members wrap
 * their work in Run, so any exception becomes a long HRESULT and success becomes 0; WMI methods go
 * through InvokeWmi, which turns a nonzero WMI return code into a Win32Exception that Run then
 * converts. CreateShareFullAccess throws instead, and the query members swallow errors and fall
 * back to empty or false results.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Machine-level helpers: local users and groups, domain membership, network adapters,
    /// shares, shutdown and the backup/restore privileges. iAddRemove is ADD (1) to add and
    /// anything else to remove. Failures come back as the HRESULT of the error, success as 0.
    /// </summary>
    public class PrimeHelper : IPrimeHelper
    {
        /// <summary>
        /// Only exactly 1 means add; 0, 2 or any other value removes.
        /// </summary>
        public const int ADD = 1;

        #region advapi32 token privileges

        /// <summary>
        /// Sequential layout mirrors the native LUID_AND_ATTRIBUTES, with the 64-bit LUID held in
        /// one long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LUID_AND_ATTRIBUTES
        {
            public long Luid;
            public int Attributes;
        }

        /// <summary>
        /// Holds a single privilege inline, so PrivilegeCount must stay 1 to match what the
        /// marshalled struct contains.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privilege;
        }

        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;
        private const int SE_PRIVILEGE_ENABLED = 0x0002;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion

        public static string GetCacheMountPoint()
        {
            return DirectoryHelper.getCacheMountpoint();
        }

        /// <summary>
        /// The first IPv4 address of this host, or an empty string when it has none.
        /// </summary>
        public static string GetIPAddress()
        {
            // Takes the first IPv4 entry in DNS resolution order; IPv6 addresses are skipped.
            IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? string.Empty : address.ToString();
        }

        /// <summary>
        /// Widening the int HRESULT to long keeps its sign, so every failure comes back negative
        /// and success is exactly 0.
        /// </summary>
        private static long Run(Action action)
        {
            try
            {
                action();
                return 0;
            }
            catch (Exception e)
            {
                return Marshal.GetHRForException(e);
            }
        }

        private static void InvokeWmi(ManagementObject target, string method, params object[] args)
        {
            // InvokeMethod returns the method's ReturnValue; 0 is success and anything else is the
            // WMI error code, which is kept as NativeErrorCode and in the message.
            uint result = Convert.ToUInt32(target.InvokeMethod(method, args));
            if (result != 0)
            {
                throw new Win32Exception((int)result, string.Format("{0} failed with {1}.", method, result));
            }
        }

        private static DirectoryEntry LocalMachine()
        {
            // Binds to this machine's local account database through the WinNT provider.
            return new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
        }

        public Int64 AddRemoveLocalGroup(string sGroup, int iAddRemove)
        {
            return Run(() =>
            {
                using (DirectoryEntry machine = LocalMachine())
                {
                    // Find throws when the group does not exist, so a remove of a missing group
                    // returns an HRESULT rather than 0.
                    if (iAddRemove == ADD)
                        machine.Children.Add(sGroup, "group").CommitChanges();
                    else
                        machine.Children.Remove(machine.Children.Find(sGroup, "group"));
                }
            });
        }

        public Int64 AddRemoveUserToGroup(string sUser, string sGroup, int iAddRemove)
        {
            return Run(() =>
            {
                using (DirectoryEntry machine = LocalMachine())
                using (DirectoryEntry group = machine.Children.Find(sGroup, "group"))
                {
                    // The member path is always built on this machine's name, so only local users
                    // can be added or removed this way.
                    group.Invoke(iAddRemove == ADD ? "Add" : "Remove", "WinNT://" + Environment.MachineName + "/" + sUser);
                }
            });
        }

        public Int64 CreateDeleteLocalUser(string sUser, string sPassword, int iAddRemove)
        {
            return Run(() =>
            {
                using (DirectoryEntry machine = LocalMachine())
                {
                    if (iAddRemove == ADD)
                    {
                        DirectoryEntry user = machine.Children.Add(sUser, "user");
                        // The password is set before the commit so the account is created with it.
                        user.Invoke("SetPassword", sPassword);
                        user.CommitChanges();
                    }
                    else
                    {
                        machine.Children.Remove(machine.Children.Find(sUser, "user"));
                    }
                }
            });
        }

        public Int64 AddRemoveServerToDomain(string sDomainName, string sAdminName, string sPassword, string sOU, int iAddRemove)
        {
            return Run(() =>
            {
                using (ManagementObject computer = new ManagementObject(string.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName)))
                {
                    // Join options 3 = join the domain and create the computer account.
                    if (iAddRemove == ADD)
                        InvokeWmi(computer, "JoinDomainOrWorkgroup", sDomainName, sPassword, sAdminName, string.IsNullOrEmpty(sOU) ? null : sOU, 3);
                    else
                        InvokeWmi(computer, "UnjoinDomainOrWorkgroup", sPassword, sAdminName, 0);
                }
            });
        }

        public Int64 ConfigureNetworkInterface(String sIPAddress, String sSubnetMask, String[] sGateways, int[] iGatewayMetrics, String[] sDNSServers, uint iNetworkInterfaceIndex)
        {
            return Run(() =>
            {
                using (ManagementObject adapter = new ManagementObject(string.Format("Win32_NetworkAdapterConfiguration.Index={0}", iNetworkInterfaceIndex)))
                {
                    // EnableStatic takes parallel arrays, so the single address and mask are each
                    // wrapped in a one-element array.
                    InvokeWmi(adapter, "EnableStatic", new[] { sIPAddress }, new[] { sSubnetMask });
                    if (sGateways != null)
                        InvokeWmi(adapter, "SetGateways", sGateways, iGatewayMetrics == null ? null : iGatewayMetrics.Select(m => (ushort)m).ToArray());
                    if (sDNSServers != null)
                        InvokeWmi(adapter, "SetDNSServerSearchOrder", new object[] { sDNSServers });
                }
            });
        }

        /// <summary>
        /// Shares the folder with full access for Everyone; iMaxUses of 0 or less means no limit.
        /// </summary>
        public void CreateShareFullAccess(string sShareName, string sSharePath, int iMaxUses)
        {
            // For example, 5 gives "/USERS:5", while 0 or -1 gives "/UNLIMITED".
            string users = iMaxUses > 0 ? "/USERS:" + iMaxUses : "/UNLIMITED";
            // UseShellExecute must be false for CreateNoWindow to take effect and for ExitCode to
            // be readable.
            using (Process p = Process.Start(new ProcessStartInfo("net", string.Format("share \"{0}\"=\"{1}\" /GRANT:Everyone,FULL {2}", sShareName, sSharePath, users))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    // Unlike the Run-based members, this one reports failure by throwing, with the
                    // net exit code in the message.
                    throw new Exception(string.Format("Unable to create share {0}. Error is {1}.", sShareName, p.ExitCode));
                }
            }
        }

        /// <summary>
        /// Enables the backup and restore privileges that saving and loading registry hives need.
        /// </summary>
        public bool EnablePrivs()
        {
            IntPtr hToken = IntPtr.Zero;
            try
            {
                if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out hToken))
                    return false;
                foreach (string privilege in new[] { "SeBackupPrivilege", "SeRestorePrivilege" })
                {
                    TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
                    tp.PrivilegeCount = 1;
                    tp.Privilege.Attributes = SE_PRIVILEGE_ENABLED;
                    // AdjustTokenPrivileges reports success even when the token does not hold the
                    // privilege, so the last error is checked as well; a failure on the restore
                    // privilege returns false after the backup privilege was already enabled.
                    if (!LookupPrivilegeValue(null, privilege, out tp.Privilege.Luid) ||
                        !AdjustTokenPrivileges(hToken, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero) ||
                        Marshal.GetLastWin32Error() != 0)
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block closes the token on every path, including the early returns.
                if (hToken != IntPtr.Zero)
                    CloseHandle(hToken);
            }
        }

        /// <summary>
        /// The domain this machine belongs to, or its workgroup; both stay empty/false when unreadable.
        /// </summary>
        public void getDomainName(out String domainName, out Boolean isWorkgroup)
        {
            // The out values are set before the try so they hold empty/false if the WMI read
            // throws.
            domainName = string.Empty;
            isWorkgroup = false;
            try
            {
                using (ManagementObject computer = new ManagementObject(string.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName)))
                {
                    // When the machine is not joined, Domain holds the workgroup name instead.
                    domainName = Convert.ToString(computer["Domain"]);
                    isWorkgroup = !Convert.ToBoolean(computer["PartOfDomain"]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills oSettings with every adapter of this machine that is up.
        /// </summary>
        public Int64 GetEnabledNetworkInterfaceInformation(ref Network_Adapter_Settings[] oSettings)
        {
            // The caller's array is replaced outright; with no adapter up it becomes an empty
            // array. Example: address bytes 00 1A 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E", and an
            // adapter with no physical address gives an empty string.
            oSettings = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up)
                .Select(adapter => new Network_Adapter_Settings
                {
                    IPAddress = adapter.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => a.Address.ToString()).ToArray(),
                    MACAddress = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                    Name = adapter.Name,
                    Description = adapter.Description,
                    Status = adapter.OperationalStatus.ToString()
                }).ToArray();
            // Always reports success; enumeration errors propagate as exceptions instead of an
            // HRESULT.
            return 0;
        }

        /// <summary>
        /// A software-only install has a nonzero SwOnly value under software\Briririo.
        /// </summary>
        public bool IsSoftwareOnly()
        {
            try
            {
                // A missing value converts to 0 and gives false; a value that is not numeric
                // throws and also gives false.
                return Convert.ToInt32(RegistryBackend.GetValue(Defs.WEBCONF_REGPATH_Briririo, Defs.REGPATH_SWONLY)) != 0;
            }
            catch
            {
                return false;
            }
        }

        public Int64 IsValidIPAddress(String sIPAddress)
        {
            IPAddress address;
            // TryParse accepts IPv6 and short forms too, so "10" passes as 0.0.0.10.
            return IPAddress.TryParse(sIPAddress, out address) ? 0 : Defs.E_FAIL;
        }

        /// <summary>
        /// iType holds the Win32Shutdown flags: 0 log off, 1 shut down, 2 reboot, 8 power off, plus 4 to force.
        /// </summary>
        public Int64 SendMachineAction(Int32 iType)
        {
            return Run(() =>
            {
                // EnablePrivileges lets the WMI connection use the shutdown privilege that
                // Win32Shutdown needs.
                ManagementScope scope = new ManagementScope(@"\\.\root\cimv2", new ConnectionOptions { EnablePrivileges = true });
                using (ManagementClass os = new ManagementClass(scope, new ManagementPath("Win32_OperatingSystem"), null))
                {
                    foreach (ManagementObject instance in os.GetInstances())
                    {
                        // Example: iType 6 is a forced reboot (2 + 4); the second argument is a
                        // reserved value and stays 0.
                        InvokeWmi(instance, "Win32Shutdown", iType, 0);
                    }
                }
            });
        }
    }
}
