/*
 * Shows a read-only summary of the settings the earlier wizard pages stored in
 * ConfigurationManager, and runs the apply step when MainWindow raises ApplyConfig.
 * ApplyConfiguration locks the wizard buttons, shows the progress bar and starts a
 * BackgroundWorker. The worker calls ConfigurationManager.ApplyConfiguration and passes itself in,
 * so progress reports come back through bw_ProgressChanged on the UI thread. When the work ends,
 * bw_RunWorkerCompleted either shows the error in red or offers Finish. On a machine whose
 * registry marks it as a client, it also sets IxdaDorService to start automatically and starts it.
 */
namespace RFASTSetupWizard.View
{
    using System.ComponentModel;
    using System.ServiceProcess;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Win32;
    using RFASTSetupWizard.Helper;
    using Briririo.Zalvimex.Prime;

    /// <summary>
    /// Interaction logic for ConfigSummary.xaml
    /// </summary>
    public partial class ConfigSummary : UserControl, IPageUserControl
    {
        // This machine's role as Tum\Client\Sysid Isclient gives it, not a licensed role.
        private enum SERVERROLE { VCLIENT, VSERVER }

        private ILicense m_license;

        public ConfigSummary()
        {
            InitializeComponent();
            // The progress bar stays hidden until ApplyConfiguration starts the background work.
            PBStatus.Visibility = Visibility.Hidden;

            // ApplyConfig is a static event on MainWindow, so applying starts when MainWindow
            // raises it rather than from a control on this page; each new instance adds another
            // handler.
            MainWindow.ApplyConfig += ApplyConfiguration;
        }

        public bool PerformNext()
        {
            return true;
        }

        public bool PerformPrevious()
        {
            return true;
        }

        public void OnActivatePage()
        {
            lblLicSerIPAddress.Content = ConfigurationManager.LicSerIPAddress;
            lblCustomerID.Content = ConfigurationManager.LicSerCustormerID;

            // Shows the auto-configuration flag that the EdgeConfig checkbox handler stores as
            // readable text.
            lblCoreAutoConfig.Content = (ConfigurationManager.CoreAutoConfiguration) ? "Configured" : "Not Configured";

            // Labels guarded by IsNullOrEmpty keep their XAML default or earlier text when the
            // setting is blank; lblFirstFieldValue below is always overwritten, even with an empty
            // value.
            if (!string.IsNullOrEmpty(ConfigurationManager.SUUserName))
            {
                lblServiceUser.Text = ConfigurationManager.SUDomainName + @"\" + ConfigurationManager.SUUserName;
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.BSBackendType))
            {
                lblBackendType.Text = ConfigurationManager.BSBackendType;
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.BSFirstField))
            {
                lblFirstField.Content = "   - " + ConfigurationManager.BSFirstField;
            }

            lblFirstFieldValue.Text = ConfigurationManager.BSFirstFieldValue;

            // This literal must match the backend type string that CoreConfigBackendServer stores;
            // only that type has a local path to show.
            if (ConfigurationManager.BSBackendType == "DAS / iSCSI Mount")
            {
                lblLocalPathField.Content = "   - Localpath";
                lblBSLocalPath.Text = ConfigurationManager.BSLocalPath;
            }

            // The SSL answer is shown only when an address was entered; with auto configuration
            // EdgeConfig does not store these values, so both labels keep their defaults.
            if (!string.IsNullOrEmpty(ConfigurationManager.EdgConfigIPAddress))
            {
                lblEdgConfigIPAddress.Content = ConfigurationManager.EdgConfigIPAddress;

                if (ConfigurationManager.EdgConfigSSLFlag)
                {
                    lblEdgSSLEnabled.Content = "Yes";
                }
                else
                {
                    lblEdgSSLEnabled.Content = "No";
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.EdgConfigFabricID))
            {
                lblFabricID.Text = ConfigurationManager.EdgConfigFabricID;
            }
        }

        public void ApplyConfiguration()
        {
            // The wizard buttons belong to the parent window and are found by XAML name; if a name
            // is missing, FindName returns null and the property access throws.
            Window parentWindow = Window.GetWindow(this);
            ((Button)parentWindow.FindName("btnApply")).IsHitTestVisible = false;
            ((Button)parentWindow.FindName("btnNext")).Visibility = Visibility.Hidden;
            ((Button)parentWindow.FindName("btnBack")).Visibility = Visibility.Hidden;

            PBStatus.Visibility = Visibility.Visible;
            // WorkerReportsProgress must be true, or the ReportProgress calls in the work would
            // throw InvalidOperationException.
            var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // All three handlers are attached before RunWorkerAsync, so no progress or completion
            // event can be missed.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread once the worker finishes, whether or not the work threw. If the
        /// work succeeded, it turns the Exit button into Finish and, on client machines, sets the
        /// sync service to automatic and starts it.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            var btnExit = (Button)parentWindow.FindName("btnExit");
            if (e.Error != null)
            {
                this.tblockStatus.Text = e.Error.Message;
                this.tblockStatus.Foreground = new SolidColorBrush(Colors.Red);
                btnExit.Visibility = Visibility.Visible;
                return;
            }

            btnExit.Content = "Finish";
            btnExit.Visibility = Visibility.Visible;

            ((Button)parentWindow.FindName("btnApply")).Visibility = Visibility.Visible;

            // Check whether this is client server role and start 
            // IxdaDorService if not running.
            using (var hklm = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The 64-bit registry view is used, so a 32-bit process still reads the native
                // key. A server role leaves the service untouched.
                if (GetServerrole(hklm) == SERVERROLE.VCLIENT)
                {
                    // The start mode is changed through ServiceHelper. Start is called only when
                    // the service is not running, because starting a running service throws.
                    ServiceController sc = new ServiceController("IxdaDorService");
                    ServiceHelper.ChangeStartMode(sc, ServiceStartMode.Automatic);
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Isclient value under Briririo\Tum\Client\Sysid, and only a case-insensitive
        /// "yes" means client. For example, "YES" lowers to "yes" and gives VCLIENT, while a
        /// missing key, a missing value or "no" all give VSERVER.
        /// </summary>
        private SERVERROLE GetServerrole(RegistryKey hklm)
        {
            string serverrole = string.Empty;
            string keytemplate = "Briririo\\Tum\\{0}\\Sysid";

            // Check client role
            var hkTum = hklm.OpenSubKey(string.Format(keytemplate, "Client"));
            if (hkTum != null)
            {
                serverrole = (string)hkTum.GetValue("Isclient");
            }

            if (!string.IsNullOrEmpty(serverrole) && serverrole.ToLower() == "yes")
            {
                return SERVERROLE.VCLIENT;
            }
            else
            {
                return SERVERROLE.VSERVER;
            }
        }

        // Back ground worker calls
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is turned into text without a null check, so every ReportProgress call
            // must pass a state object. The "SUCCESS" marker is then replaced with a friendly
            // green message.
            this.PBStatus.Value = e.ProgressPercentage;
            this.tblockStatus.Text = e.UserState.ToString();

            if (e.UserState.ToString() == "SUCCESS")
            {
                this.tblockStatus.Text = "Configuration completed successfully.";
                this.tblockStatus.Foreground = new SolidColorBrush(Colors.Green);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and must not touch controls. Progress goes through
        /// ReportProgress, and any exception thrown here arrives as e.Error in
        /// bw_RunWorkerCompleted.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            (sender as BackgroundWorker).ReportProgress(20, "Applying configuration.");
            ConfigurationManager.ApplyConfiguration(sender as BackgroundWorker);
        }
    }
}
