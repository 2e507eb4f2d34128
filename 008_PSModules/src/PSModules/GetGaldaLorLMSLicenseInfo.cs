/*
 * Reads the license summary from the license server at IPAddress and writes it out as an
 * LMSLicenseInfoSummary. Only four fields are copied: customer id, customer name, edge count and
 * expiry date.
 */
using System;
using Briririo.Zalvimex.Prime;
using System.Management.Automation;
using Briririo.Zalvimex.Prime.Models;
using System.Threading.Tasks;
using PSModules;

namespace JalveTo.LMSConfig
{
    [Cmdlet("Get", "GaldaLorLMSLicenseInfo")]
    public class GetGaldaLorLMSLicenseInfo : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public GetGaldaLorLMSLicenseInfo()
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

        protected override void ProcessRecord()
        {
            try
            {
                // The async call is run on the thread pool and .Result blocks until it completes.
                // Failures surface wrapped in an AggregateException.
                LicenseInfoSummary myObj = Task.Run(async () => await galdaLorLMSPSClient.GetLMSLicenseInfo(this.IPAddress)).Result;
                // Here a null result is treated as an error. An LMSCustomException without a
                // message is thrown and then rethrown by the catch below.
                if(myObj == null)
                {
                    throw new LMSCustomException();
                }

                // Only these four fields reach the pipeline. Any other data in the server's
                // summary is not shown.
                LMSLicenseInfoSummary myRetObj = new LMSLicenseInfoSummary()
                {
                    CustomerID = myObj.CustomerID,
                    CustomerName = myObj.CustomerName,
                    EdgeCount = myObj.EdgeCount,
                    LicenseExpiryDate = myObj.LicenseExpiryDate,
                };

                WriteObject(myRetObj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
