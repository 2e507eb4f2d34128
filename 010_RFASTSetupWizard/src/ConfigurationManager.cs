/*
 * Holds the answers gathered by the setup wizard in static properties, and in ApplyConfiguration
 * sends them to the user, server and remote-control APIs. Wizard pages fill the properties first.
 * ApplyConfiguration then reports progress through the BackgroundWorker it is given and sets the
 * icon of the matching page in MainWindow.menus. The core section runs when the server role
 * contains the lowercase CORE name, and the edge section when it contains the lowercase EDGE name,
 * so one role string can trigger both. The first failing step reports at 100 percent and returns,
 * and every later step is skipped.
 */
using Briririo.Zalvimex.Prime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Management;
using System.Windows.Forms;
using System.ComponentModel;
using Briririo.Zalvimex.Prime.ServicesHelper;

namespace RFASTSetupWizard
{
    public static class ConfigurationManager
    {
        //Configure the configuration details here for later use in apply.
        static LicenseConfigType _LicenseConfigType;
        /// <summary>
        /// Registration answers. LicSerServerRole must be non-null before ApplyConfiguration runs,
        /// and it is matched by substring against lowercase role names.
        /// </summary>
        static string _LicSerIPAddress;
        static string _LicSerCustormerID;
        static string _LicSerServerRole;
        static bool _IsLicSerRegisterred;

        static bool _CoreAutoConfig;

        /// <summary>
        /// Service account credentials. The account step runs only when all three are non-empty.
        /// </summary>
        static string _SUDomainName;
        static string _SUUserName;
        static string _SUPassword;

        /// <summary>
        /// BSFirstFieldValue, BSLocalPath and the Azure pair are the values passed to
        /// AddBackendServer.
        /// </summary>
        static string _BSBackendType;
        static string _BSFirstField;
        static string _BSFirstFieldValue;
        static string _BSLocalPath;
        static string _BSAzureUsername;
        static string _BSAzurePassword;

        /// <summary>
        /// Edge answers passed unchanged to AddServerDR. The SSL flag and the credentials also
        /// choose which port the reachability probe uses.
        /// </summary>
        static string _EdgConfigFabricID;
        static string _EdgConfigIPAddress;
        static bool _EdgConfigSSLFlag;
        static string _EdgConfigUsername;
        static string _EdgConfigPassword;

        public static LicenseConfigType LicenseConfigType { get => _LicenseConfigType; set => _LicenseConfigType = value; }
        public static string LicSerIPAddress { get => _LicSerIPAddress; set => _LicSerIPAddress = value; }
        public static string LicSerCustormerID { get => _LicSerCustormerID; set => _LicSerCustormerID = value; }
        public static string LicSerServerRole { get => _LicSerServerRole; set => _LicSerServerRole = value; }
        public static bool IsLicSerRegisterred { get => _IsLicSerRegisterred; set => _IsLicSerRegisterred = value; }

        public static bool CoreAutoConfiguration { get => _CoreAutoConfig; set => _CoreAutoConfig = value; }

        public static string SUDomainName { get => _SUDomainName; set => _SUDomainName = value; }
        public static string SUUserName { get => _SUUserName; set => _SUUserName = value; }
        public static string SUPassword { get => _SUPassword; set => _SUPassword = value; }

        public static string BSBackendType { get => _BSBackendType; set => _BSBackendType = value; }
        public static string BSFirstField { get => _BSFirstField; set => _BSFirstField = value; }
        public static string BSFirstFieldValue { get => _BSFirstFieldValue; set => _BSFirstFieldValue = value; }
        public static string BSLocalPath { get => _BSLocalPath; set => _BSLocalPath = value; }
        public static string BSAzureUsername { get => _BSAzureUsername; set => _BSAzureUsername = value; }
        public static string BSAzurePassword { get => _BSAzurePassword; set => _BSAzurePassword = value; }

        public static string EdgConfigFabricID { get => _EdgConfigFabricID; set => _EdgConfigFabricID = value; }
        public static string EdgConfigIPAddress { get => _EdgConfigIPAddress; set => _EdgConfigIPAddress = value; }
        public static bool EdgConfigSSLFlag { get => _EdgConfigSSLFlag; set => _EdgConfigSSLFlag = value; }
        public static string EdgConfigUsername { get => _EdgConfigUsername; set => _EdgConfigUsername = value; }
        public static string EdgConfigPassword { get => _EdgConfigPassword; set => _EdgConfigPassword = value; }

        /// <summary>
        /// Writes ConfigStatus = 1 under Software\Briririo\SetupWizard, which records wizard
        /// completion. The Exit button also calls this.
        /// </summary>
        public static void CreateRegistryEntry()
        {
            {
                RegistryBackend.CreateKey(@"Software\Briririo\SetupWizard");
                RegistryBackend.SetIntValue(@"Software\Briririo\SetupWizard", "ConfigStatus", 1);
            }
        }

        /// <summary>
        /// Writes the completion flag before anything else, so it is recorded even when a later
        /// step fails. Every failure path reports at 100 and returns early, and only a run that
        /// reaches the end reports the text SUCCESS.
        /// </summary>
        public static void ApplyConfiguration                                                                                                                                               (BackgroundWorker worker)
        {
            CreateRegistryEntry();

            //Core Configurations
            if (LicSerServerRole.Contains(SERVERROLE.CORE.ToString().ToLower()))
            {
                // If any of the three fields is null or empty, the service account step is skipped
                // without an error, and the backend step below still runs.
                if (!String.IsNullOrEmpty(SUDomainName) && !String.IsNullOrEmpty(SUUserName) && !String.IsNullOrEmpty(SUPassword))
                {
                    //Service User Configuration
                    IUser _ctrlSUser = new User();
                    // Index 1 is the service account page in the order built by
                    // MainWindow.CreateMenuList, so menus must already exist.
                    WizardPage _suCfg = MainWindow.menus.Skip(1).First();

                    try
                    {
                        _ctrlSUser.SetupServiceAccount(SUDomainName, SUUserName, SUPassword);
                        worker.ReportProgress(20, "Core Configuration - Service Account added successfully.");
                        _suCfg.MenuImage = @"/Images/configured.png";
                    }
                    catch
                    {
                        worker.ReportProgress(100, "Error occurred while adding Service Account.");
                        _suCfg.MenuImage = @"/Images/warning.png";
                        return;
                    }
                }

                //Backend Server Configuration
                IServer _ctrlServer = new Server();
                // Drops the first two characters of a path that starts with a backslash, e.g.
                // \\host\share becomes host\share. BSLocalPath itself is overwritten, so the
                // stored answer changes too.
                if (BSLocalPath.StartsWith(@"\"))
                {
                    BSLocalPath = BSLocalPath.Remove(0, 2);
                }

                // Index 2 is the backend file server page.
                WizardPage _bsCfg = MainWindow.menus.Skip(2).First();

                try
                {
                    _ctrlServer.AddBackendServer(BSFirstFieldValue, BSLocalPath, BSAzureUsername, BSAzurePassword);
                    worker.ReportProgress(20, "Core Configuration - Backend File Server added successfully.");
                    _bsCfg.MenuImage = @"/Images/configured.png";
                }
                catch
                {
                    worker.ReportProgress(100, "Error occurred while applying Backend File Server.");
                    _bsCfg.MenuImage = @"/Images/warning.png";
                    return;
                }
            }

            //Edge configurations
            if (LicSerServerRole.Contains(SERVERROLE.EDGE.ToString().ToLower()))
            {
                //edge configuration
                WizardPage _edgCfg = MainWindow.menus.Skip(3).First();

                //do not configure core if checkbox is checked
                if (!CoreAutoConfiguration)
                {
                    // Any exception here, including one from the probe or from configureCore, is
                    // reported as an edge failure. Example: with SSL off, username "admin" and an
                    // empty password, the left side is false, so port 6621 is probed.
                    try
                    {
                        // && binds tighter than ||. Port 6622 is probed only when SSL is set or
                        // both credentials are non-empty. Port 6621 is probed whenever that first
                        // part is false.
                        bool _proceed = true;

                        //if core is not reachable 
                        if ((EdgConfigSSLFlag || (EdgConfigUsername != String.Empty) && (EdgConfigPassword != String.Empty)) ? !isCoreReachable(EdgConfigIPAddress, "6622") : !isCoreReachable(EdgConfigIPAddress, "6621"))
                        {
                            //ask user whether configure core anyway
                            _proceed = MessageBox.Show("Core is not reachable.Do you still want to configure core?", "Global File Cache - Core Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes ? true : false;
                        }

                        // An unreachable core only triggers a question: Yes configures it anyway,
                        // and No reports and stops before the service restart.
                        if (_proceed)
                        {
                            //apply edge core config
                            configureCore();
                        }
                        else
                        {
                            worker.ReportProgress(100, "Core Changes Not Applied.");
                            _edgCfg.MenuImage = @"/Images/warning.png";
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        worker.ReportProgress(100, "Error occurred while Edge Configuration.");
                        _edgCfg.MenuImage = @"/Images/warning.png";
                        return;
                    }
                }

                //Restart the service if successful
                ServiceControl.SendServiceAction("LMCService", SERVICE_COMMANDS.SERVICE_RESTART);

                //Core Instance configuration
                worker.ReportProgress(20, "Edge Configuration - Core Instance added successfully.");
                // The page is marked configured whether or not configureCore ran. With
                // CoreAutoConfiguration set, the edge step only restarts the service and reports.
                _edgCfg.MenuImage = @"/Images/configured.png";
            }

            // Reached only if no step returned early. A role that matches neither name skips both
            // sections and still reports SUCCESS.
            worker.ReportProgress(100, "SUCCESS");
        }

        /// <summary>
        /// Opens a synchronous TCP connection and disposes it at once. Only SocketException maps to
        /// false, so a non-numeric port (FormatException) or a null ip propagates to the caller's
        /// catch.
        /// </summary>
        static bool isCoreReachable(string ip, string port)
        {
            try
            {

                using (new TcpClient(ip, Convert.ToInt32(port))) { return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Registers the core on the edge with the stored edge answers. Exceptions propagate to the
        /// catch in ApplyConfiguration.
        /// </summary>
        static void configureCore()
        {
            IRemote _rControl = new Remote();
            _rControl.AddServerDR(EdgConfigFabricID, EdgConfigIPAddress, EdgConfigSSLFlag, EdgConfigUsername, EdgConfigPassword);
        }
    }
}
