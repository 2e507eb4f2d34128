/*
 * Submits LMS registration data (the given CustomerID together with a fixed mode string) to the
 * license server at IPAddress. A success message is written only when AddLMSConfigInfo returns
 * true.
 */
using System;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Management.Automation;
using Newtonsoft.Json;

namespace JalveTo.LMSConfig
{
    [Cmdlet("Set", "GaldaLorLMSConfigurationInfo")]
    public class SetGaldaLorLMSConfigurationInfo : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public SetGaldaLorLMSConfigurationInfo()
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
        /// <summary>
        /// Used when -IPAddress is omitted, so the request targets the local machine.
        /// </summary>
        private string _iPAddress = "127.0.0.1";

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter Unique Customer Identifier")]
        public string CustomerID
        {
            get { return _customerID; }
            set { _customerID = value; }
        }
        private string _customerID;

        protected override void ProcessRecord()
        {
            try
            {
                // The mode is always the literal "azurecvo". Only customerId varies with the
                // caller's input.
                GaldaLorLMSRegInfoParams _lmsRegInfoParamsObj = new GaldaLorLMSRegInfoParams()
                {
                    mode = "azurecvo",
                    customerId = this.CustomerID,
                };

                // A false result is silent: it writes no output and raises no error.
                if (galdaLorLMSPSClient.AddLMSConfigInfo(this.IPAddress, _lmsRegInfoParamsObj))
                {
                    WriteObject("LMS Configuration information submitted successfully.");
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
