/*
 * Implements the PowerShell cmdlet Set-GFCLicenseInformation, which sends a license subscription
 * number to an LMS at a given IP address. The constructor creates the LMS client, and PowerShell
 * binds the two parameters into private fields before ProcessRecord runs. ProcessRecord wraps the
 * number in a subscription model and passes it with the address to the client. A true result
 * writes a confirmation string to the pipeline, and a false result throws.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Net.Http;
using System.Security;
using Briririo.Zalvimex.Prime.Models;
using System.Net;
using Briririo.Zalvimex.Prime;


namespace JalveTo.LMSConfig
{
    [Cmdlet(VerbsCommon.Set, "GFCLicenseInformation")]
    public class SetGFCLicenseInformation : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;
        /// <summary>
        /// The loopback default means that leaving IPAddress out targets an LMS on the local
        /// machine.
        /// </summary>
        private string ipAddress = "127.0.0.1";
        private string gfcSubscriptionNumber = "";

        public SetGFCLicenseInformation()
        {
            galdaLorLMSPSClient = new GaldaLorLMSPSClient();
        }
        [Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter IP Address of LMS")]
        [Alias(new string[] { "LMS IPAddress" })]
        public string IPAddress
        {
            get { return this.ipAddress; }
            set { this.ipAddress = value; }
        }
        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter GFC License Subscription")]
        [Alias(new string[] { "Subscription Number" })]
        public string GfcLicense
        {
            get { return this.gfcSubscriptionNumber; }
            set { this.gfcSubscriptionNumber = value; }
        }
        protected override void ProcessRecord()
        {            
            try
            {                
                // Only subscriptionNumber is filled in, so every other member of the model keeps
                // its default value.
                GaldaLorZuoraSubscription gfcSubscription = new GaldaLorZuoraSubscription { subscriptionNumber = gfcSubscriptionNumber };
                // The client reports success as a bool, and only true counts as success.
                if (galdaLorLMSPSClient.SetGFCLicenseInformation(ipAddress, gfcSubscription))
                {
                    WriteObject("GFC License subscription set successfully.");
                }
                else
                {
                    // Turning a false result into an exception makes a rejected update end up in
                    // the same catch as a failed call.
                    throw new LMSCustomException("Failed to set GFC License subscription.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
