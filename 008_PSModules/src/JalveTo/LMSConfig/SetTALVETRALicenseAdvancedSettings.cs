/*
 * Sends a proxy IP address to the license server at IPAddress through EnableAndUpdatetProxyIP. It
 * writes a confirmation only when the client returns true.
 */
using System;
using Briririo.Zalvimex.Prime;
using System.Management.Automation;
using Briririo.Zalvimex.Prime.Models;

namespace JalveTo.LMSConfig
{
    [Cmdlet("Set", "TALVETRALicenseAdvancedSettings")]
    public class SetTALVETRALicenseAdvancedSettings : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public SetTALVETRALicenseAdvancedSettings()
        {
            galdaLorLMSPSClient = new GaldaLorLMSPSClient();
        }

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter IP Address of LMS")]
        [Alias("LMS IPAddress")]
        public string IPAddress
        {
            get { return _iPAddress; }
            set { _iPAddress = value; }
        }

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter proxy IP Address")]
        public string ProxyIP
        {
            get { return _proxyIP; }
            set { _proxyIP = value; }
        }

        private string _proxyIP;
        /// <summary>
        /// Used when -IPAddress is omitted, so the request goes to the local machine.
        /// </summary>
        private string _iPAddress = "127.0.0.1";

        protected override void ProcessRecord()
        {
            try
            {
                // The proxy address is passed exactly as typed. Its format is not checked at this
                // point.
                AdvancedSettingsParams _advSettingsParamsObj = new AdvancedSettingsParams()
                {
                    proxyip = this.ProxyIP,
                };
                // A false result writes nothing and raises no error.
                if (galdaLorLMSPSClient.EnableAndUpdatetProxyIP(this.IPAddress, _advSettingsParamsObj))
                {
                    WriteObject("LMS advanced settings configured successfully.");
                }

            }
            catch (LMSCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
