using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Management.Automation;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;

namespace PSModules
{
    [Cmdlet("Test", "TALVETRA_LMSLicense")]
    public class TLNTLN_LMSLicense: PSCmdlet
    {
        private ILicense m_license;

        public TLNTLN_LMSLicense()
        {
            m_license = new License();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter IP address of LMS instance.")]
        [Alias("IP Address")]
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        private string _ipAddress;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter Azure account name.")]
        [Alias("Azure Account Name")]
        public string AzureAccountName
        {
            get { return _azureAcName; }
            set { _azureAcName = value; }
        }
        private string _azureAcName;

        protected override void ProcessRecord()
        {
            using (var client = new HttpClient())
            {
                // The trailing slash on the base address makes the relative path "api/v1/license"
                // resolve under /lms/ instead of replacing that segment.
                String serverInfo = String.Format("https://{0}:443/lms/", this._ipAddress.Trim());
                client.BaseAddress = new Uri(serverInfo);

                // Add an Accept header for JSON format.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // Only '+' is escaped as %2B, because an unescaped '+' in a query string is
                // commonly decoded as a space. Other characters are sent as typed.
                string sanstr = this._azureAcName.Trim().Replace("+", "%2B");
                System.Threading.Tasks.Task<HttpResponseMessage> response = null;
                try
                {
                    // GetAsync returns a task, and reading .Result below blocks until it
                    // completes. Failures inside the task arrive wrapped in an AggregateException,
                    // so they reach the general catch and appear as the inner message, not through
                    // the HttpRequestException catch.
                    response = client.GetAsync(String.Format("api/v1/license?san={0}", sanstr));
                    if (response == null)
                    {
                        throw new Exception("Unable to contact the License Manager Server. Check if the IP/HostName is correct and reachable.");
                    }

                    // A success status writes nothing at all.
                    if (!response.Result.IsSuccessStatusCode)
                    {
                        // The error body is parsed as a JSON object and its Message property is
                        // written. A body that is not such an object throws, and that error is
                        // reported by the general catch as a warning.
                        var error = JObject.Parse(response.Result.Content.ReadAsStringAsync().Result)["Message"];
                        WriteObject(error.ToString());
                    }
                }
                catch (HttpRequestException hre)
                {
                    WriteObject(hre.Message.ToString());
                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                    {
                        WriteWarning(ex.InnerException.Message.ToString());
                    }
                    else
                    {
                        WriteWarning(ex.Message.ToString());
                    }
                }
            }
        }
    }
}
