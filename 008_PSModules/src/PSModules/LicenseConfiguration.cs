/*
 * Wraps the license service. The constructor creates an ILicense implementation, and the
 * properties hold address and Azure details for callers. validateAcc asks the service through
 * IsSkuConfiguredOnLms about an account.
 */
using System;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    // License configuration class
    public class LicenseConfiguration
    {
        #region Private Data members

        ILicense m_license = null;

        private string _ipAddress;
        private string _azureAcName;
        private string _azurePassword;
        private string _resourseGroup;
        private string _vmname;
        private string _enterpriseName;

        #endregion

        public LicenseConfiguration()
        {
            m_license = new License();
        }

        #region Public Properties

        public string IPAddress
        {
            get { return this._ipAddress; }
            set { this._ipAddress = value; }
        }

        public string AzureAcName
        {
            get { return this._azureAcName; }
            set { this._azureAcName = value; }
        }

        public string AzurePassword
        {
            get { return this._azurePassword; }
            set { this._azurePassword = value; }
        }

        public string ResourseGroup
        {
            get { return this._resourseGroup; }
            set { this._resourseGroup = value; }
        }

        public string VMname
        {
            get { return this._vmname; }
            set { this._vmname = value; }
        }

        public string EnterpriseName
        {
            get { return this._enterpriseName; }
            set { this._enterpriseName = value; }
        }


        #endregion

        public string validateAcc(string ipaddress, string accName)
        {
            // validateAcc uses only its two arguments, not the IPAddress or AzureAcName
            // properties; both are trimmed first, so a null argument throws NullReferenceException
            // before the license service is called.
            string returnStr;
            m_license.IsSkuConfiguredOnLms(ipaddress.Trim(), accName.Trim(), out returnStr);
            // The service's answer comes back only through the out parameter, which is returned as
            // is.
            return returnStr;
        }

    }
}
