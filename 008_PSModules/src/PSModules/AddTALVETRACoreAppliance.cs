/*
 * Registers a core appliance with the remote service as a PowerShell cmdlet. The bound parameters
 * are stored in private fields, and ProcessRecord trims them and passes them in one AddServerDR
 * call. Success writes a confirmation string to the pipeline. Every failure, including missing
 * values, ends as a warning rather than a terminating error.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using System.Security.Cryptography;


namespace PSModules
{
    [Cmdlet(VerbsCommon.Add, "TALVETRACoreAppliance")]
    public class AddTALVETRACoreAppliance : PSCmdlet
    {
        // Data member
        IRemote m_remote = null;

        private string _applianceID;
        private string _ipAddress;
        private bool _isSSL;
        private string _sslUsername;
        private string _sslPassword;

        public AddTALVETRACoreAppliance()
        {
            this.m_remote = new Remote();
        }

        [Parameter(Mandatory = true,
           Position = 0,
           HelpMessage = "Enter Appliance ID of core.")]
        [Alias("ServerName", "CoreSytemID")]
        public string ApplianceID
        {
            get { return this._applianceID; }
            set { this._applianceID = value; }
        }

        [Parameter(Mandatory = true,
           Position = 1,
           HelpMessage = "Enter FQDN/IP Address of Core.")]
        [Alias("SystemIP")]
        public string IPAddress
        {
            get { return this._ipAddress; }
            set { this._ipAddress = value; }
        }

        [Parameter(Mandatory = true,
           Position = 2,
           HelpMessage = "Do you want to activate SSL certificate.")]
        public bool IsSSL
        {
            get { return this._isSSL; }
            set { this._isSSL = value; }
        }


        /// <summary>
        /// Optional; when omitted it reaches AddServerDR as an empty string rather than null, and
        /// the same holds for SSLPassword.
        /// </summary>
        [Parameter(Mandatory = false,
           Position = 3,
           HelpMessage = "Enter UserName")]
        public string SSLUsername
        {
            get { return this._sslUsername; }
            set { this._sslUsername = value; }
        }


        [Parameter(Mandatory = false,
           Position = 4,
           HelpMessage = "Enter Password")]
        public string SSLPassword
        {
            get { return this._sslPassword; }
            set { this._sslPassword = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Only null or empty values are rejected here; a whitespace-only value such as "
                // " passes this check and is sent trimmed, as an empty string.
                if (!string.IsNullOrEmpty(this._applianceID) && !string.IsNullOrEmpty(this._ipAddress))
                {
                    m_remote.AddServerDR(this._applianceID.Trim(), this._ipAddress.Trim(), this._isSSL, (this._sslUsername ?? string.Empty).Trim(), (this._sslPassword ?? string.Empty).Trim());
                    WriteObject("Core appliance added successfully.");
                }
                else
                {
                    // Routes missing values into the catch below so they produce the same warning
                    // as a failed remote call.
                    throw new Exception();
                }

            }
            catch (Exception ex)
            {
                WriteWarning("Error occurred while adding core.");
            }
        }
    }
}
