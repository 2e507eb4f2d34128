/*
 * Sets how the edge connects to the core: either automatic configuration or a manual Cloud Fabric
 * ID, FQDN/IP address and optional SSL credentials. The auto-configuration checkbox handler turns
 * the manual fields on or off, sets ConfigurationManager.CoreAutoConfiguration and writes registry
 * entries through License as soon as it is toggled. PerformNext validates and stores the manual
 * values only when auto configuration is off. ConfigSummary later reads these values.
 */
namespace RFASTSetupWizard.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Briririo.Zalvimex.Prime;

    /// <summary>
    /// Interaction logic for edgeconfig.xaml
    /// </summary>
    public partial class EdgeConfig : UserControl, IPageUserControl
    {
        private ILicense m_license;

        public EdgeConfig()
        {
            InitializeComponent();
        }

        public bool PerformNext()
        {
            // With auto configuration on, nothing is validated or stored, so any Edg* values set
            // earlier stay unchanged.
            if (!this.CheckAutoConfig.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(this.txtFabricID.Text))
                {
                    this.lblMessage.Content = "Please enter value for Cloud Fabric ID.";
                    this.txtFabricID.Focus();
                    return false;
                }

                if (string.IsNullOrEmpty(this.txtIPAddress.Text))
                {
                    this.lblMessage.Content = "Please enter value for FQDN / IP Address.";
                    this.txtIPAddress.Focus();
                    return false;
                }

                // With SSL checked, the username and password are saved without any check and may
                // be empty; with SSL unchecked, both are cleared.
                if (this.CheckBoxSSL.IsChecked.Value)
                {
                    ConfigurationManager.EdgConfigUsername = this.txtSSLUsername.Text.Trim();
                    ConfigurationManager.EdgConfigPassword = this.txtSSLPassword.Password;
                }
                else
                {
                    ConfigurationManager.EdgConfigUsername = "";
                    ConfigurationManager.EdgConfigPassword = "";
                }

                ConfigurationManager.EdgConfigFabricID = this.txtFabricID.Text.Trim();
                ConfigurationManager.EdgConfigIPAddress = this.txtIPAddress.Text.Trim();
                ConfigurationManager.EdgConfigSSLFlag = this.CheckBoxSSL.IsChecked.Value;
            }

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
        
        #region Event Handlers
        private void CheckBoxSSL_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBoxSSL_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads IsChecked instead of assuming the box is checked, so the result is correct
        /// whichever checkbox event calls this handler.
        /// </summary>
        private void CheckAutoConfig_Checked(object sender, RoutedEventArgs e)
        {
            // If the registry write throws, the exception is caught and ignored, but the field
            // states and CoreAutoConfiguration set before it have already changed and the saved
            // message is not shown.
            try
            {
                int autoconfig = (this.CheckAutoConfig.IsChecked.Value) ? 1 : 0;
                bool enabled;
                if (autoconfig == 1)
                {
                    enabled = false;
                    ConfigurationManager.CoreAutoConfiguration = true;
                }
                else
                {
                    enabled = true;
                    ConfigurationManager.CoreAutoConfiguration = false;
                }

                this.txtFabricID.IsEnabled = enabled;
                this.txtIPAddress.IsEnabled = enabled;
                this.CheckBoxSSL.IsEnabled = enabled;
                this.txtSSLUsername.IsEnabled = enabled;
                this.txtSSLPassword.IsEnabled = enabled;

                // A new License is created on each toggle, and the 1 or 0 flag goes to the
                // registry right away rather than when the configuration is applied.
                this.m_license = new License();
                this.m_license.SetAutoConfigRegEntries(autoconfig);

                this.lblMessage.Content = "Auto Configuration Settings Saved.";             

            }

            catch(Exception)
            {

            }
        }
        #endregion
        
    }
}
