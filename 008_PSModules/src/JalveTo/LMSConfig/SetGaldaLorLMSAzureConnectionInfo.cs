/*
 * Checks three required strings and emits them as a single GaldaLorAzureConnectionInfo object,
 * without contacting any server. Downstream, Add-GaldaLorConnectionInfoToLMS reads the object's
 * properties by name, so the output property names form the contract between the two cmdlets.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace JalveTo.LMSConfig
{
    /// <summary>
    /// Cmdlet that builds a connection-info object from the three values and writes it to the
    /// pipeline. It sends nothing to the server; the object is meant to be piped to
    /// Add-GaldaLorConnectionInfoToLMS.
    /// </summary>
    [Cmdlet("Set", "GaldaLorLMSAzureConnectionInfo")]
    public class SetGaldaLorLMSAzureConnectionInfo : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public SetGaldaLorLMSAzureConnectionInfo()
        {
            galdaLorLMSPSClient = new GaldaLorLMSPSClient();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Azure ClientId")]
        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }
        private string _clientId;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter ClientSecret value")]
        public string ClientSecret
        {
            get { return _clientSecret; }
            set { _clientSecret = value; }
        }
        private string _clientSecret;

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter value for TenantId")]
        public string TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }
        private string _tenantId;

        protected override void ProcessRecord()
        {
            try
            {
                // Mandatory binding already rejects null and empty strings. This check also
                // rejects whitespace-only values such as "   ". The exception carries no parameter
                // name, so the message does not say which of the three values failed.
                if (string.IsNullOrWhiteSpace(this.ClientId) || string.IsNullOrWhiteSpace(this.ClientSecret) || string.IsNullOrWhiteSpace(this.TenantId))
                {
                    throw new ArgumentNullException();
                }

                // The property names ClientId, ClientSecret and TenantId are the names the Add
                // cmdlet's JSON deserialization matches on, so renaming them would leave that
                // cmdlet's fields empty.
                GaldaLorAzureConnectionInfo retVal = new GaldaLorAzureConnectionInfo()
                {
                    ClientId = _clientId,
                    ClientSecret = _clientSecret,
                    TenantId = _tenantId,  
                };

                WriteObject(retVal);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
