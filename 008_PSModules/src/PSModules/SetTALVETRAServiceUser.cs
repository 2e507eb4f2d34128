/*
 * Sets the service account through the User object's SetupServiceAccount. The domain, user name
 * and password are each trimmed before they are passed on.
 */
using PSModules;
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Set, "TALVETRAServiceUser")]
    public class SetTALVETRAServiceUser : PSCmdlet
    {
        /// <summary>
        /// Created in the constructor, so each cmdlet object has its own User instance.
        /// </summary>
        private IUser m_user;

        private string _domainName;
        private string _username;
        private string _password;

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Domain Name of the Service Account")]
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter UserName of the Service Account")]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter Password of the Service Account")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public SetTALVETRAServiceUser()
        {
            m_user = new User();
        }

        protected override void ProcessRecord()
        {
            try
            {
                WriteVerbose("Set Service Account is in progress...");
                // Trim also strips surrounding whitespace from the password, so a password that
                // really begins or ends with spaces is passed without them.
                m_user.SetupServiceAccount(_domainName.Trim(), _username.Trim(), _password.Trim());
                WriteObject("Service Account changed successfully.");
            }
            catch (Exception)
            {
                // The exception is discarded, so every failure shows the same warning and the
                // cmdlet does not end with an error record.
                WriteWarning("Service account configuration failed.");
            }
        }
    }
}
