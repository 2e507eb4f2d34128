/*
 * Sends NSS credentials to the license server at IPAddress. It takes a PSCredential, turns its
 * secure password into a plain string, and sends it with the user name and the Update flag. Unlike
 * most of the other LMS cmdlets, a false result from the client is raised as an LMSCustomException
 * instead of being silently ignored.
 */
using System;
using Briririo.Zalvimex.Prime;
using System.Management.Automation;
using System.Net;
using Briririo.Zalvimex.Prime.Models;

namespace JalveTo.LMSConfig
{
    [Cmdlet("Set", "GaldaLorNSSCredentialsToLMS")]
    public class SetGaldaLorNSSCredentialsToLMS : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public SetGaldaLorNSSCredentialsToLMS()
        {
            galdaLorLMSPSClient = new GaldaLorLMSPSClient();
        }

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter IP Address of LMS")]
        [Alias("LMS IPAddress")]
        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }
        string _IPAddress = "127.0.0.1";

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter NSS credentials")]
        public PSCredential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }
        private PSCredential _credentials;

        [Parameter(Mandatory = false, Position = 2, HelpMessage = "Set to create new credentials or update NSS credentials.")]
        public SwitchParameter Update
        {
            get { return _update; }
            set { _update = value; }
        }
        /// <summary>
        /// The SwitchParameter setter converts to bool implicitly. The getter wraps the bool back
        /// into a SwitchParameter, so omitting -Update leaves it false.
        /// </summary>
        private bool _update;

        protected override void ProcessRecord()
        {
            try
            {
                // Creating a NetworkCredential from the SecureString and reading its Password
                // property yields the plain-text password. The user name argument is empty because
                // only the password is needed from this object.
                string decrpytedPassword = new NetworkCredential(string.Empty, _credentials.Password).Password;
                // The password leaves this method in clear text inside the request object.
                GaldaLorNSSCredentials _myObj = new GaldaLorNSSCredentials()
                {
                    username = _credentials.UserName,
                    password = decrpytedPassword,
                    updateCreds = this.Update,
                };

                if (galdaLorLMSPSClient.SetLMSNSSCredentials(this.IPAddress, _myObj))
                {
                    WriteObject("NSS credentials configured successfully.");
                }
                else
                {
                    // A false return becomes a terminating error here. Both this exception and any
                    // client exception are rethrown by the catch below.
                    throw new LMSCustomException("Failed to set NSS credentials.");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
