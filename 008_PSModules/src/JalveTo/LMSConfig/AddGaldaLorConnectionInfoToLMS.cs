/*
 * Reads a connection-info object from the pipeline and sends its client id, client secret and
 * tenant id to the license server at IPAddress. The object's PowerShell properties are flattened
 * into a dictionary and round-tripped through JSON into a GaldaLorAzureConnectionInfo. The three
 * fields are then serialized again into a JSON string, wrapped in GaldaLorConnectionInfoParams and
 * passed to AddLMSConnectionInfo. A success message is written only when that call returns true.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace JalveTo.LMSConfig
{
    /// <summary>
    /// Cmdlet that sends a connection-info object, such as the output of
    /// Set-GaldaLorLMSAzureConnectionInfo, to the license server.
    /// </summary>
    [Cmdlet("Add", "GaldaLorConnectionInfoToLMS")]
    public class AddGaldaLorConnectionInfoToLMS : PSCmdlet
    {
        /// <summary>
        /// Each cmdlet instance creates its own client in the constructor, and ProcessRecord uses
        /// it for every piped record.
        /// </summary>
        private IGaldaLorLMSPSClient galdaLorLMSPSClient;

        public AddGaldaLorConnectionInfoToLMS()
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

        [Parameter(Mandatory = true, Position = 1, ValueFromPipeline = true, HelpMessage = "Pass connection info object")]
        public PSObject ConnInfoObject
        {
            get { return _connInfoObject; }
            set { _connInfoObject = value; }
        }

        /// <summary>
        /// This default is used whenever -IPAddress is omitted, so the request goes to the local
        /// machine.
        /// </summary>
        string _IPAddress = "127.0.0.1";
        private PSObject _connInfoObject;

        protected override void ProcessRecord()
        {
            try
            {
                if (this._connInfoObject == null)
                {
                    throw new ArgumentNullException();
                }

                // Property names become the JSON keys, so the piped object needs properties named
                // like ClientId, ClientSecret and TenantId for deserialization to fill them.
                // Newtonsoft matches names case-insensitively by default and ignores extra
                // properties.
                var jsonObj = JsonConvert.SerializeObject(this._connInfoObject.Properties.ToDictionary(k => k.Name, v => v.Value));
                var GaldaLorAzureConnectionInfo = JsonConvert.DeserializeObject<GaldaLorAzureConnectionInfo>(jsonObj);
                // The anonymous type's lowercase member names become the payload keys, giving
                // {"clientId":…,"clientSecret":…,"tenantId":…}. Any other property of the piped
                // object is dropped here.
                var connectionInfoObj = new
                {
                    clientId = GaldaLorAzureConnectionInfo.ClientId,
                    clientSecret = GaldaLorAzureConnectionInfo.ClientSecret,
                    tenantId = GaldaLorAzureConnectionInfo.TenantId,
                };
                var serializedConnInfoObj = JsonConvert.SerializeObject(connectionInfoObj);

                // The connection info travels as a JSON string nested inside the params object,
                // not as a child object.
                var _connInfoParamsObj = new GaldaLorConnectionInfoParams()
                {
                    connectionInfo = serializedConnInfoObj,
                };

                // A false result writes nothing and raises no error.
                if (galdaLorLMSPSClient.AddLMSConnectionInfo(this.IPAddress, _connInfoParamsObj))
                {
                    WriteObject("LMS Service Principal Name configured successfully.");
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
