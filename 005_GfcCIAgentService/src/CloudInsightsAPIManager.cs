/*
 * Posts collected data to the CloudInsights REST API, with one method for metric points sent to a
 * lake category and one for log entries. Each call builds its own HttpClient from Globals.BaseUrl
 * and Globals.ApiKey, serializes the list with Json.NET and blocks on the POST. It reports the
 * outcome as a bool instead of throwing. The event log monitor turns a false result into an
 * exception, while the performance monitor does not read the result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using GfcCIAgentService;
using Newtonsoft.Json;

namespace GfcCIAgentService
{
    public class CloudInsightsAPIManager
    {
        public CloudInsightsAPIManager()
        {
        }

        /// <summary>
        /// Wraps the list in a MetricsData whose metrics member holds it and sends the lake
        /// category as a header, so one call carries all points for one category. Returns true only
        /// on a 2xx status. A non-success status logs the response body and returns false. Any
        /// exception in the try, including one wrapped by .Result, is logged and also gives false.
        /// </summary>
        public static bool IngestMetadata(string LakeCategory, List<object> data)
        {
            MetricsData ingestData = new MetricsData
            {
                metrics = data
            };
            bool status = false;
            try
            {
                // The client is created and disposed per call, so the headers added below apply to
                // this request only.
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Globals.BaseUrl);
                    client.DefaultRequestHeaders.Add("X-CloudInsights-ApiKey", Globals.ApiKey);
                    client.DefaultRequestHeaders.Add("X-CloudInsights-Lake-Category", LakeCategory);
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    string jsonString = JsonConvert.SerializeObject(ingestData);
                    var _Body = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");

                    // .Result blocks the calling thread until the whole response has been
                    // received.
                    HttpResponseMessage response = client.PostAsync("/rest/v1/lake/ingest/influxdb", _Body).Result;
                    String result = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        PrilaRiaLogger.Instance.log.Information("[IngestMetadata] Data submitted successfully to CloudInsights. DataLake Category : " + LakeCategory + "; JSON: " + jsonString);
                        status = true;
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error("[IngestMetadata] Error occured while submitting the data to CloudInsights. CI Error : " + result);
                        status = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[IngestMetadata] Error occured while injecting the data to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return status;
        }
        /// <summary>
        /// Unlike IngestMetadata, the list itself is serialized, giving a bare JSON array, and no
        /// lake category header is sent. An empty list still posts an empty array. Success and
        /// failure are reported the same way: true on a 2xx status, false otherwise.
        /// </summary>
        public static bool IngestLogs(List<object> data)
        {
            bool status = false;
            string jsonString = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Globals.BaseUrl);
                    client.DefaultRequestHeaders.Add("X-CloudInsights-ApiKey", Globals.ApiKey);
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    jsonString = JsonConvert.SerializeObject(data);
                    var _Body = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = client.PostAsync("/rest/v1/logs/ingest", _Body).Result;
                    String result = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The full JSON of the batch is written to the log on success.
                        PrilaRiaLogger.Instance.log.Information("[IngetstLogs] Log entries submitted successfully to CloudInsights. JSON: " + jsonString);
                        status = true;
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error("[IngetstLogs] Error occured while submitting log entries to CloudInsights. CI Error : " + result);
                        status = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[IngetstLogs] Error occured while injecting the data to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return status;
        }

    }
}
