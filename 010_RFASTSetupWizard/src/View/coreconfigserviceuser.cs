namespace RFASTSetupWizard.View
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Briririo.Zalvimex.Prime;

    /// <summary>
    /// Interaction logic for coreconfigserviceuser.xaml
    /// </summary>
    public partial class CoreConfigServiceUser : UserControl, IPageUserControl
    {
        private IUser m_user;

        public CoreConfigServiceUser()
        {
            InitializeComponent();
            this.m_user = new User();
        }

        public bool PerformNext()
        {
            // When all three fields are empty, nothing is written, so any SU* values set earlier
            // stay unchanged.
            if (string.IsNullOrEmpty(this.txtDomainName.Text) && string.IsNullOrEmpty(this.txtSvcUserName.Text) && string.IsNullOrEmpty(this.txtSvcUserPassword.Password))
            { return true; }
            // The domain box is checked first, so it must be filled in even when the username
            // already contains a domain.
            if (string.IsNullOrEmpty(this.txtDomainName.Text))
            {
                this.lblMessage.Content = "Please enter Domain Name for Briririo Service User.";
                this.txtDomainName.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtSvcUserName.Text))
            {
                this.lblMessage.Content = "Please enter username for Briririo Service User.";
                this.txtSvcUserName.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtSvcUserPassword.Password))
            {
                this.lblMessage.Content = "Please enter password.";
                this.txtSvcUserPassword.Focus();
                return false;
            }

            // Choosing Cancel keeps the user on this page without saving anything.
            if (MessageBox.Show("Please make sure that the user account and password entered for service user are correct. Incorrect credentials will cause a configuration failure.", "Global File Cache - License Configuration", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            { return false; }


            // Splits on backslashes and keeps only the first two parts. For example, "CORP\svc"
            // gives domain CORP and user svc, and "A\B\C" gives A and B while C is dropped.
            string[] parts = this.txtSvcUserName.Text.Trim().Split(new char[] { '\\' });            
            if(parts.Length > 1)
            {
                this.txtDomainName.Text = parts[0];
                this.txtSvcUserName.Text = parts[1];
            }

            ConfigurationManager.SUDomainName = this.txtDomainName.Text.ToString();
            ConfigurationManager.SUUserName =  this.txtSvcUserName.Text.Trim();
            // The password is trimmed here, unlike the backend password on the storage page.
            ConfigurationManager.SUPassword = this.txtSvcUserPassword.Password.Trim();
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
    }
}
