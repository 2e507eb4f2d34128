/*
 * Drives the license page of the setup wizard, where the user picks License Manager or legacy
 * licensing and, for License Manager, enters a server address, a customer ID and core or edge
 * roles. A register click validates the input, reads a site GUID from the registry and hands
 * everything to a BackgroundWorker. DoWork registers each role that is not yet registered through
 * the ILicense object, updates the role checkboxes on the UI thread and records each outcome in
 * _roleErrorMap. DoWork then reports SUCCESS or FAILURE, and the progress handler writes the
 * address, customer ID and roles into ConfigurationManager and enables the main window's Next
 * button. The completed handler re-enables the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;
using Briririo.Zalvimex.Prime;
using System.Text;

namespace RFASTSetupWizard.View
{
    /// <summary>
    /// Interaction logic for LicenseConfig.xaml
    /// </summary>
    /// 
    public partial class LicenseConfig : UserControl, IPageUserControl
    {
        /// <summary>
        /// License backend created in the constructor. bw_DoWork uses it on the worker thread to
        /// read and record intended roles and to perform each LMS registration.
        /// </summary>
        ILicense m_license;

        //This dictionary keeps a tab on the roles registered along with the return values of the registration API
        private Dictionary<string, string> _roleErrorMap = new Dictionary<string, string>();

        public LicenseConfig()
        {
            InitializeComponent();
            m_license = new Briririo.Zalvimex.Prime.License();
            txtMessage.Text = "";
            PanelLegacyLicensing.Visibility = Visibility.Collapsed;
            PanelLicenseManager.Visibility = Visibility.Visible;
            RBtnLicenseManager.IsChecked = true;
            // Starts in License Manager mode so that ConfigurationManager matches the radio button
            // checked just above. The two radio click handlers change the mode later.
            ConfigurationManager.LicenseConfigType = LicenseConfigType.LMS;
        }

        public bool PerformNext()
        {
            // Runs the main window's menu-refresh delegate before moving on. This method always
            // returns true, and so does PerformPrevious, so navigation is never blocked from this
            // page.
            Delegate_SetMenus setMenus = MainWindow.setMenues;
            setMenus();
            return true;
        }

        public bool PerformPrevious()
        {
            return true;
        }

        public void OnActivatePage()
        {
        }

        /// <summary>
        /// Function to update the UI
        /// </summary>
        /// <param name="role"></param>
        /// <param name="isRegistered"></param>
        private void ToggleRoleControls(string role, bool isRegistered)
        {
            // Role names are matched after lower-casing, against the two names built from
            // SERVERROLE. A registered role is shown checked and locked, and a failed role is
            // unchecked and editable again. Any other name is ignored.
            switch (role.ToLower())
            {
                case "core":
                    CheckBoxCore.IsChecked = isRegistered;
                    CheckBoxCore.IsEnabled = !isRegistered;
                    break;
                case "edge":
                    CheckBoxEdge.IsChecked = isRegistered;
                    CheckBoxEdge.IsEnabled = !isRegistered;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Once the register button is clicked, if the btn is enabled, the intended role is registered
        /// This operation cannot be cancelled at any point of time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order: address, customer ID, role choice, then site GUID. The
                // first one that fails shows its message, focuses its field where there is one,
                // and no worker is started.
                if (string.IsNullOrEmpty(txtIPAddress.Text))
                {
                    txtMessage.Text = "Please enter a valid License Server address.";
                    txtIPAddress.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(txtCustomerID.Text))
                {
                    txtMessage.Text = "Please enter a valid Customer ID. Please contact Briririo Support to obtain Customer ID.";
                    txtCustomerID.Focus();
                    return;
                }

                if (CheckBoxCore.IsChecked == false &&
                CheckBoxEdge.IsChecked == false)
                {
                    txtMessage.Text = "Please select an intended role for the server. The server can be configured as an Edge/Core or both.";
                    CheckBoxCore.Focus();
                    return;
                }

                string siteGUID = string.Empty;

                try
                {
                    // A missing value or any registry error ends in the catch below. That catch
                    // reports the missing site GUID and returns before any worker starts.
                    siteGUID = RegistryBackend.GetValue("Software\\Briririo\\LicenseKey", "siteGUID") as string;
                    if(null == siteGUID)
                    {
                        //Control will go to catch block
                        throw new Exception();
                    }
                }
                catch
                {
                    txtMessage.Text = "Unable to retrieve the siteGUID. Please configure the siteGUID and try again.";
                    return;
                }

                // Roles are lower-cased SERVERROLE names, so both boxes checked gives ["core",
                // "edge"]. bw_DoWork compares this list with the roles already registered.
                List<string> tempRole = new List<string>();

                if (CheckBoxCore.IsChecked == true)
                {
                    tempRole.Add(SERVERROLE.CORE.ToString().ToLower());
                }
                if (CheckBoxEdge.IsChecked == true)
                {
                    tempRole.Add(SERVERROLE.EDGE.ToString().ToLower());
                }

                // Registration runs on a BackgroundWorker thread instead of the UI thread. The
                // argument array passed below is read by index in bw_DoWork: 0 is the address, 1
                // the customer ID, 2 the site GUID and 3 the role list.
                BackgroundWorker worker = new BackgroundWorker()
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                worker.DoWork += new DoWorkEventHandler(bw_DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                //Pass the ip address and customer id as the parameters
                worker.RunWorkerAsync(new object[] { txtIPAddress.Text.Trim(), txtCustomerID.Text.Trim(), siteGUID, tempRole });

                // The register button and input fields stay disabled while the worker runs, so no
                // second request can be started. bw_RunWorkerCompleted turns them back on.
                txtMessage.Text = "Executing the license registration request...";
                txtMessage.Foreground = new SolidColorBrush(Colors.Black);
                btnRegister.IsEnabled = false;
                txtIPAddress.IsEnabled = false;
                txtCustomerID.IsEnabled = false;
            }
            catch
            {
                // Any unexpected exception during the validation or start-up above lands here. The
                // message turns red and no registration is started.
                txtMessage.Text = "Exception occurred when validating the license. Please try again.";
                txtMessage.Foreground = new SolidColorBrush(Colors.Red);
                txtIPAddress.Focus();
            }
        }

        /// <summary>
        /// Called once the BGW completes its async operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This handler runs after DoWork finishes in every case, whether registration
            // succeeded, failed or was skipped as already done, so the button and fields are
            // re-enabled each time.
            this.Dispatcher.Invoke((Action)(() =>
            {
                btnRegister.IsEnabled = true;
                txtIPAddress.IsEnabled = true;
                txtCustomerID.IsEnabled = true;
                txtIPAddress.Focus();
            }));
        }

        /// <summary>
        /// Called when BGW progress is notified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The state string comes from ReportProgress in bw_DoWork. It is SUCCESS only when
            // every needed role registered, and FAILURE otherwise.
            if(((string)e.UserState) == "SUCCESS")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    txtMessage.Text = "Site registered successfully.";
                    txtMessage.Foreground = new SolidColorBrush(Colors.Green); ;
                    txtMessage.ToolTip = "Site registered successfully.";

                    // Builds a pipe-joined role list from the checkboxes. Both boxes checked gives
                    // "core|edge", and only Edge checked gives "edge".
                    string tempRole = string.Empty;
                    if (CheckBoxCore.IsChecked == true)
                    {
                        tempRole = SERVERROLE.CORE.ToString().ToLower();
                    }
                    if (CheckBoxEdge.IsChecked == true)
                    {
                        if (tempRole.Length == 0)
                        {
                            tempRole = SERVERROLE.EDGE.ToString().ToLower();
                        }
                        else
                        {
                            tempRole = tempRole + "|" + SERVERROLE.EDGE.ToString().ToLower();
                        }

                    }
                    // Stores the trimmed inputs and the roles in ConfigurationManager, then
                    // unlocks Next. The lookup assumes the host window has a Button named btnNext.
                    ConfigurationManager.LicSerIPAddress = txtIPAddress.Text.Trim();
                    ConfigurationManager.LicSerCustormerID = txtCustomerID.Text.Trim();
                    ConfigurationManager.LicSerServerRole = tempRole;
                    ConfigurationManager.IsLicSerRegisterred = true;

                    Window MWindow = Window.GetWindow(this);


                    Button buttonNext = (Button)MWindow.FindName("btnNext");
                    buttonNext.IsEnabled = true;

                }));
            }
            else
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // The checkboxes already reflect the worker's results, because its
                    // Dispatcher.Invoke calls finish before ReportProgress is called. A failed
                    // role was unchecked, so it drops out of this list. For example, Core
                    // registered and Edge failed gives "core".
                    string tempRole = string.Empty;
                    if (CheckBoxCore.IsChecked == true)
                    {
                        tempRole = SERVERROLE.CORE.ToString().ToLower();
                    }
                    if (CheckBoxEdge.IsChecked == true)
                    {
                        if (tempRole.Length == 0)
                        {
                            tempRole = SERVERROLE.EDGE.ToString().ToLower();
                        }
                        else
                        {
                            tempRole = tempRole + "|" + SERVERROLE.EDGE.ToString().ToLower();
                        }

                    }
                    ConfigurationManager.LicSerIPAddress = txtIPAddress.Text.Trim();
                    ConfigurationManager.LicSerCustormerID = txtCustomerID.Text.Trim();
                    ConfigurationManager.LicSerServerRole = tempRole;
                    ConfigurationManager.IsLicSerRegisterred = true;

                    Window MWindow = Window.GetWindow(this);
                    Button buttonNext = (Button)MWindow.FindName("btnNext");
                    buttonNext.IsEnabled = true;
                }));

                // Adds one line per role attempted in this run, including successes, which are
                // recorded as ERROR_SUCCESS. Each code is turned into text through
                // Defs.ErrorBucket, giving lines such as "edge - " followed by that text.
                StringBuilder errorMsg = new StringBuilder("Error encountered while registering for one or more roles. Details as below\n\n");
                foreach (string role in _roleErrorMap.Keys)
                {
                    errorMsg.AppendFormat("{0} - {1}\n", role, Defs.ErrorBucket[_roleErrorMap[role]]);
                }

                //Display the msg in UI
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // The full per-role detail is shown only as the tooltip of the red status
                    // text.
                    txtMessage.Text = "Registration failed(Hover Here)";
                    txtMessage.ToolTip = errorMsg.ToString();
                    txtMessage.Foreground = new SolidColorBrush(Colors.Red);
                }));
            }
        }

        /// <summary>
        /// Executes the actual site registration request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is the argument array built in btnRegister_Click, with index 3 holding the
            // lower-cased role list.
            dynamic[] arguments = (dynamic[])e.Argument;
            BackgroundWorker senderAsBGW = sender as BackgroundWorker;

            // The map is cleared on each run so the failure tooltip lists only this run's roles.
            // Without the clear, Add would throw on a role left over from an earlier run.
            _roleErrorMap.Clear();
            bool bFailed = false;

            string[] intendedRoles = (arguments[3] as List<string>).ToArray();

            //Check if the site is registerd for this intended role - compare the current role to the intended role(s);
            string[] alreadyRegisteredRoles = m_license.GetIntendedRole();

            // Only roles that are not yet registered are attempted, compared without regard to
            // case. Intended [core, edge] with [CORE] already registered leaves just edge. Except
            // also drops duplicate names.
            var registerNeeded = intendedRoles.Except(alreadyRegisteredRoles, StringComparer.OrdinalIgnoreCase);
            if (registerNeeded.Count() == 0)
            {
                // Nothing needs registering, so the message is set here and no progress is
                // reported. Neither branch of bw_ProgressChanged runs, and ConfigurationManager is
                // left unchanged.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    txtMessage.Text = "The selected role(s) has already been registered. The registration request will be ignored.";
                    txtMessage.Foreground = new SolidColorBrush(Colors.Red);
                    txtMessage.ToolTip = "The selected role(s) has already been registered. The registration request will be ignored.";
                }));
                return;
            }

            string errMsg;
            foreach (string role in registerNeeded)
            {
                // On failure, errMsg holds the error code that the failure tooltip later looks up
                // in Defs.ErrorBucket.
                if (m_license.RegisterSiteWithLMS(arguments[0], arguments[1], arguments[2], role, out errMsg))
                {
                    m_license.SetIntendedRole(role);
                    // Control updates go through the Dispatcher because this method runs on the
                    // worker thread and WPF controls belong to the UI thread. Invoke waits until
                    // each update is done.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        ToggleRoleControls(role, true);
                    }));
                    _roleErrorMap.Add(role, "ERROR_SUCCESS");
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        ToggleRoleControls(role, false);
                    }));
                    _roleErrorMap.Add(role, errMsg);
                    // A single failure is enough to report FAILURE, but the loop still tries the
                    // remaining roles.
                    bFailed = true;
                }
            }

            if (bFailed)
            {
                senderAsBGW.ReportProgress(25, "FAILURE");
                return;
            }

            senderAsBGW.ReportProgress(25, "SUCCESS");
            
        }

        /// <summary>
        /// Restores Next, Back and Exit for the License Manager path. btnApply is not touched, so
        /// if the legacy handler collapsed it, it stays collapsed.
        /// </summary>
        private void RBtnLicenseManager_Click(object sender, RoutedEventArgs e)
        {
            PanelLicenseManager.Visibility = Visibility.Visible;
            PanelLegacyLicensing.Visibility = Visibility.Collapsed;

            Window MWindow = Window.GetWindow(this);
            Button buttonNext = (Button)MWindow.FindName("btnNext");
            Button buttonBack = (Button)MWindow.FindName("btnBack");
            Button buttonExit = (Button)MWindow.FindName("btnExit");

            buttonNext.Visibility = Visibility.Visible;
            buttonBack.Visibility = Visibility.Visible;
            buttonExit.Content = "Exit";
            buttonExit.Visibility = Visibility.Visible;
            ConfigurationManager.LicenseConfigType = LicenseConfigType.LMS;


        }

        /// <summary>
        /// Legacy licensing hides Apply, Next and Back and relabels Exit as Finish, which leaves it
        /// the only one of these four buttons shown. The chosen mode is stored in
        /// ConfigurationManager.
        /// </summary>
        private void RBtnLegacyLicensing_Click(object sender, RoutedEventArgs e)
        {
            PanelLicenseManager.Visibility = Visibility.Collapsed;
            PanelLegacyLicensing.Visibility = Visibility.Visible;

            Window MWindow = Window.GetWindow(this);
            Button buttonApply = (Button)MWindow.FindName("btnApply");
            Button buttonNext = (Button)MWindow.FindName("btnNext");
            Button buttonBack = (Button)MWindow.FindName("btnBack");
            Button buttonExit = (Button)MWindow.FindName("btnExit");
            buttonApply.Visibility = Visibility.Collapsed;
            buttonNext.Visibility = Visibility.Collapsed;
            buttonBack.Visibility = Visibility.Collapsed;
            buttonExit.Content = "Finish";
            buttonExit.Visibility = Visibility.Visible;
            ConfigurationManager.LicenseConfigType = LicenseConfigType.LEGACY;           
        }

    }
}
