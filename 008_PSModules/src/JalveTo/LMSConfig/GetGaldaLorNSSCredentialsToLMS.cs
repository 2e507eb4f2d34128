/*
 * Fetches the NSS credentials stored on the license server at IPAddress and writes the returned
 * object to the pipeline when the server returns one.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Threading.Tasks;


namespace JalveTo.LMSConfig
{
    [Cmdlet("Get", "GaldaLorNSSCredentialsToLMS")]
    public class GetGaldaLorNSSCredentialsToLMS : PSCmdlet
    {
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public GetGaldaLorNSSCredentialsToLMS()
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
        string _IPAddress ="127.0.0.1";

        protected override void ProcessRecord()
        {
            try
            {
                // Task.Run with .Result blocks the pipeline thread until the async call finishes.
                // Any failure inside the task arrives wrapped in an AggregateException.
                GaldaLorNSSCredentials returnValObj = Task.Run(async () => await galdaLorLMSPSClient.GetLMSNSSCredentials(this.IPAddress)).Result;
                // A null result writes nothing and raises no error.
                if(returnValObj != null)
                {
                    WriteObject(returnValObj);
                }
            }
            catch(LMSCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // This unwraps the AggregateException produced by .Result, so the caller sees the
                // underlying exception.
                if(ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
        }
    }
}
