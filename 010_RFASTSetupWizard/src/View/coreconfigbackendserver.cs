/*
 * Lets the user choose a backend storage type and fills in the matching fields, then validates
 * them and stores them in ConfigurationManager's BS* settings when the user clicks Next. "Generic
 * SMB" asks for a computer name plus optional credentials, and "DAS / iSCSI Mount" asks for a
 * storage name and a local path. resetForm sets the SMB layout, and the selection handler adjusts
 * it from there. The label text is saved as BSFirstField, so ConfigSummary shows the same caption
 * the user saw.
 */
namespace RFASTSetupWizard.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for coreconfigbackendserver.xaml
    /// </summary>
    public partial class CoreConfigBackendServer : UserControl, IPageUserControl
    {
        public CoreConfigBackendServer()
        {
            InitializeComponent();
            // The default is set before the SelectionChanged handler is attached, so the handler
            // does not run here and resetForm is called directly to set the SMB layout.
            this.ComboBoxBackendType.SelectedValue = "Generic SMB";

            resetForm();

            this.ComboBoxBackendType.SelectionChanged += new SelectionChangedEventHandler(ComboBoxBackendType_SelectionChanged);
        }

        public bool PerformNext()
        {
            // SelectedValue must be non-null, and its text is compared with the exact type
            // literals below.
            string backendType = this.ComboBoxBackendType.SelectedValue.ToString();

            // This check applies to every backend type before the type-specific checks; for
            // example, "fileserver\" is rejected, while "fileserver" passes.
            if (this.txtFirstFeild.Text.EndsWith(@"\"))
            {
                this.lblMessage.Content = "Do not provide share name, provide computer name.";
                return false;
            }

            if (backendType == "Generic SMB")
            {
                if (string.IsNullOrEmpty(this.txtFirstFeild.Text))
                {
                    this.lblMessage.Content = "Please enter value for NetBIOS/FQDN.";
                    this.txtFirstFeild.Focus();
                    return false;
                }

                // Credentials are optional but must be given together: a username without a
                // password, or a password without a username, stops on the missing one.
                if (!string.IsNullOrEmpty(this.txtUsername.Text) || !string.IsNullOrEmpty(this.txtPassword.Password))
                {
                    if (string.IsNullOrEmpty(this.txtUsername.Text))
                    {
                        this.lblMessage.Content = "Please enter local username of the Backend.";
                        this.txtUsername.Focus();
                        return false;
                    }

                    if (string.IsNullOrEmpty(this.txtPassword.Password))
                    {
                        this.lblMessage.Content = "Please enter local password of the Backend.";
                        this.txtPassword.Focus();
                        return false;
                    }
                }

                // The label is set back to the SMB caption because its content is saved as
                // BSFirstField below.
                lblFirstField.Content = "NetBIOS/FQDN";
            }
            else if (backendType == "DAS / iSCSI Mount")
            {
                if (string.IsNullOrEmpty(this.txtFirstFeild.Text))
                {
                    this.lblMessage.Content = "Please enter value for Storage Name.";
                    this.txtFirstFeild.Focus();
                    return false;
                }

                if (string.IsNullOrEmpty(this.txtLocalPath.Text))
                {
                    this.lblMessage.Content = "Please enter Local path.";
                    this.txtLocalPath.Focus();
                    return false;
                }
            }

            // Every text value is trimmed except the password. Hidden fields are saved too, so a
            // DAS choice still stores any credentials typed earlier under SMB.
            ConfigurationManager.BSBackendType = backendType;
            ConfigurationManager.BSFirstField = lblFirstField.Content.ToString();
            ConfigurationManager.BSFirstFieldValue = this.txtFirstFeild.Text.Trim();
            ConfigurationManager.BSAzureUsername = this.txtUsername.Text.Trim();
            ConfigurationManager.BSAzurePassword = this.txtPassword.Password;
            ConfigurationManager.BSLocalPath = this.txtLocalPath.Text.Trim();

            return true;
        }

        public bool PerformPrevious()
        {
            return true;
        }

        public void OnActivatePage()
        {
            lblMessage.Content = "";
        }

        private void ComboBoxBackendType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string backendType = this.ComboBoxBackendType.SelectedValue.ToString();
            // The layout is reset to the SMB defaults first; a type matching neither branch keeps
            // that layout and the previous first-field caption.
            resetForm();            
            if (backendType == "Generic SMB")
            {
                lblFirstField.Content = "NetBIOS/FQDN";
                lblUsername.Visibility = Visibility.Visible;
                txtUsername.Visibility = Visibility.Visible;
                lblPassword.Visibility = Visibility.Visible;
                txtPassword.Visibility = Visibility.Visible;
            }
            else if(backendType == "DAS / iSCSI Mount")
            {
                lblFirstField.Content = "Storage Name";
                lblLocalPath.Visibility = Visibility.Visible;
                txtLocalPath.Visibility = Visibility.Visible;
                lblUsername.Visibility = Visibility.Hidden;
                txtUsername.Visibility = Visibility.Hidden;
                lblPassword.Visibility = Visibility.Hidden;
                txtPassword.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only visibility changes; the text boxes keep their contents when the type changes.
        /// </summary>
        private void resetForm()
        {
            lblLocalPath.Visibility = Visibility.Hidden;
            txtLocalPath.Visibility = Visibility.Hidden;
            lblUsername.Visibility = Visibility.Visible;
            txtUsername.Visibility = Visibility.Visible;
            lblPassword.Visibility = Visibility.Visible;
            txtPassword.Visibility = Visibility.Visible;
        }
    }
}
