using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using System.Web.Script.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime.GaldaLorLMSConfig;
using Briririo.Zalvimex.Prime.Models;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Client for cache pre-population jobs on the local License Manager Server, identified by
    /// integer job ids.
    /// </summary>
    public class PrePopHttpClient : IPrePopClientInterface
    {
        private static string baseURL = "https://127.0.0.1/lms";
        private static HttpClient client = new HttpClient();

        public PrePopHttpClient()
        {
        }

        /// <summary>
        /// Gets all Pre populate jobs
        /// </summary>
        /// <returns>A list of Pre populate jobs</returns>
        public async Task<List<PrePopulationJob>> GetPrePopulationJobs()
        {
            List<PrePopulationJob> jobList = null;

            try
            {
                // Returns null both on failure and on any exception. It never throws.
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/ppjob");
                if (response.IsSuccessStatusCode)
                {
                    jobList = JsonConvert.DeserializeObject<List<PrePopulationJob>>(await response.Content.ReadAsStringAsync());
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
        public async Task<PrePopulationJob> GetJobDetails(int jobID)
        {
            PrePopulationJob jobDetails = null;

            try
            {
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/ppjob/" + jobID.ToString());

                if (response.IsSuccessStatusCode)
                {
                    jobDetails = JsonConvert.DeserializeObject<PrePopulationJob>(await response.Content.ReadAsStringAsync());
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
        public async Task<bool> CreatePrePopulationJob(PrePopulationJob jobParams)
        {
            try
            {
                // The trailing slash in the create URL is part of the route that is sent.
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/ppjob/", new StringContent(new JavaScriptSerializer().Serialize(jobParams), Encoding.UTF8, "application/json"));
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
        public async Task<bool> UpdatePrePopJobs(int jobID, PrePopulationJob JobParam)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/ppjob/" + jobID.ToString(), new StringContent(new JavaScriptSerializer().Serialize(JobParam), Encoding.UTF8, "application/json"));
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
        public async Task<HttpStatusCode> DeletePrePopJobs()
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/ppjob");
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
        public async Task<HttpStatusCode> DeletePrePopJob(int jobID)
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/ppjob/" + jobID.ToString());
            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }


        /// <summary>
        /// Has no try block, so network errors propagate to the caller. A non-success status gives
        /// an empty string.
        /// </summary>
        public async Task<string> GetPrePopJobPreview()
        {
            string previewPolicy = string.Empty;

            HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/ppjob/summary");
            if (response.IsSuccessStatusCode)
            {
                previewPolicy = response.Content.ReadAsStringAsync().Result;
            }

            return previewPolicy;
        }
    }
}
