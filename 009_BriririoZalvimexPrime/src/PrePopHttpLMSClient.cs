using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime.Models;
using System.Net.NetworkInformation;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Client for license-manager pre-population jobs with string ids. The server address comes
    /// from the registry when the client is constructed.
    /// </summary>
    public class PrePopHttpLMSClient : IPrePopClientLMSInterface
    {
        private static string baseURL = "https://127.0.0.1/lms";
        /// <summary>
        /// baseURL is static, so building any instance rewrites the address used by every instance.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public PrePopHttpLMSClient()
        {
            // The registry is read on every construction, so a change in the registry takes effect
            // at the next new instance.
            CreateBaseURL();
        }

        /// <summary>
        /// Retrieves the IP details from the registry and generates the base url
        /// </summary>
        private void CreateBaseURL()
        {
            string RegistryPath = "Software\\Briririo\\LicenseClient";
            try
            {
                // If the key is missing, the previous static baseURL stays in use, which is the
                // local host unless another instance changed it.
                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryPath) != null)
                {
                    string IPAddress = (string)RegistryBackend.GetValue(RegistryPath, "LicenseServer");
                    // When the configured server is this machine, the loopback address is used
                    // instead of the external IP.
                    if(IPAddress == PrimeHelper.GetIPAddress())
                        PrePopHttpLMSClient.baseURL = "https://127.0.0.1/lms";
                    else
                        PrePopHttpLMSClient.baseURL = "https://" + IPAddress + "/lms";
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets all Pre populate jobs
        /// </summary>
        /// <returns>A list of Pre populate jobs</returns>
        public async Task<List<PrePopulationLMSJob>> GetPrePopulationJobs()
        {
            List<PrePopulationLMSJob> jobList = null;

            try
            {
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/pplmsjob");
                if (response.IsSuccessStatusCode)
                {
                    jobList = JsonConvert.DeserializeObject<List<PrePopulationLMSJob>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch { }

            return jobList;
        }

        /// <summary>
        /// Gets Pre populate job details
        /// </summary>
        /// <param name="jobID">Pre populate job Id </param>
        /// <returns> Pre populate job parameters</returns>
        public async Task<PrePopulationLMSJob> GetJobDetails(string jobID)
        {
            PrePopulationLMSJob jobDetails = null;

            try
            {
                // The job id is appended to the path unescaped.
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/pplmsjob/" + jobID);

                if (response.IsSuccessStatusCode)
                {
                    jobDetails = JsonConvert.DeserializeObject<PrePopulationLMSJob>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return jobDetails;
        }

        /// <summary>
        /// Creates a new Pre populate job
        /// </summary>
        /// <param name="jobParams">Pre populate job parameters</param>
        /// <returns>whether job creation was successful or not</returns>
        public async Task<bool> CreatePrePopulationJob(PrePopulationLMSJob jobParams)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/pplmsjob/", new StringContent(new JavaScriptSerializer().Serialize(jobParams), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates Pre populate jobs Parameters
        /// </summary>
        /// <param name="jobID">Pre populate job Id</param>
        /// <param name="JobParam">Pre populate job parameters</param>
        /// <returns>whether job update was successful or not</returns>
        public async Task<bool> UpdatePrePopJobs(string jobID, PrePopulationLMSJob JobParam)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/pplmsjob/" + jobID, new StringContent(new JavaScriptSerializer().Serialize(JobParam), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes all jobs
        /// </summary>
        /// <returns> whether all jobs were cleared successfully</returns>
        public async Task<HttpStatusCode> DeleteAllPrePopJobs()
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/pplmsjob");
            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }

        /// <summary>
        /// Deletes single PrePopulate Job
        /// </summary>
        /// <param name="jobID">Pre populate job Id</param>
        /// <returns>whether given job was cleared successfully</returns>
        public async Task<HttpStatusCode> DeletePrePopJob(string jobID)
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/pplmsjob/" + jobID);
            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }


        public async Task<string> GetPrePopJobPreview()
        {
            string previewPolicy = string.Empty;

            HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/pplmsjob/summary");
            if (response.IsSuccessStatusCode)
            {
                previewPolicy = response.Content.ReadAsStringAsync().Result;
            }

            return previewPolicy;
        }

        /// <summary>
        /// Gets the license information from the LMS
        /// </summary>
        /// <returns>license status and server information</returns>
        public async Task<LicenseInfoSummary> GetEdgeList()
        {
            LicenseInfoSummary edgeInfo = null;
            // A new HttpClient is created on each call instead of the shared one. GetStringAsync
            // throws on a non-success status, and nothing here catches it.
            HttpClient http_client = new HttpClient();
            
            string reply = await http_client.GetStringAsync(baseURL + "/api/v1/license");

            edgeInfo = JsonConvert.DeserializeObject<LicenseInfoSummary>(reply);

            return edgeInfo;
        }


        public async Task<string> GetLmsStatus()
        {
            string strStatus = null;

            // This always targets the local host and ignores the registry-derived baseURL.
            HttpResponseMessage response = await client.GetAsync("https://127.0.0.1/lms/api/v1/config/status");
            if (response.IsSuccessStatusCode)
            {
                string strContentString = response.Content.ReadAsStringAsync().Result;
                // The status is sent as a JSON string literal, so it is deserialized to remove the
                // quotes.
                strStatus = JsonConvert.DeserializeObject<string>(strContentString);
            }

            return strStatus;
        }
    }    
}
