/*
 * Wraps the local License Manager Server's policy and rule REST API at a fixed loopback base
 * address. Reads deserialize the body with Newtonsoft on a success status. Otherwise, including on
 * any exception, they return null, so callers cannot tell an absent item from a failed call.
 * Writes serialize their body with JavaScriptSerializer and report success as a bool; deletes and
 * reordering return the raw HTTP status, and rule creation returns the new id or -1.
 * IsPolicyModified and GetPolicyPreview have no try block, so their network failures reach the
 * caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace Briririo.Zalvimex.Prime
{
    public class PolicyHTTPClient : IPolicyClientInterface
    {
        /// <summary>
        /// Nothing in this class reassigns the base address, so every call goes to the local
        /// machine.
        /// </summary>
        private static string baseURL = "https://127.0.0.1/lms";
        /// <summary>
        /// One HttpClient is shared by every instance and every call.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public PolicyHTTPClient()
        {
        }

        public async Task<List<Policy>> GetPolicies()
        {
            List<Policy> policyList = null;

            try
            {
                // Any exception, including a body that is not a valid policy list, is swallowed by
                // the empty catch, and the method returns null.
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies");
                if (response.IsSuccessStatusCode)
                {
                    policyList = JsonConvert.DeserializeObject<List<Policy>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch { }

            return policyList;
        }

        public async Task<Policy> GetPolicyDetails(string policyName)
        {
            Policy policy = null;

            try
            {
                // policyName goes into the path unescaped, so it must already be a valid single
                // path segment.
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/" + policyName);

                if (response.IsSuccessStatusCode)
                {
                    policy = JsonConvert.DeserializeObject<Policy>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return policy;
        }

        public async Task<DataMovementParams[]> GetDataMovementParams(string policyName)
        {
            DataMovementParams[] dmParams = null;

            try
            {
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/" + policyName + "/dm");

                if (response.IsSuccessStatusCode)
                {
                    dmParams = JsonConvert.DeserializeObject<DataMovementParams[]>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return dmParams;
        }

        public async Task<List<Rule>> GetRules(string policyName)
        {
            List<Rule> policyList = null;

            try
            {
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/" + policyName + "/rules");
                if (response.IsSuccessStatusCode)
                {
                    policyList = JsonConvert.DeserializeObject<List<Rule>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return policyList;
        }

        public async Task<Rule> GetRuleDetails(string policyName, uint ruleId)
        {
            Rule ruleDetails = null;

            try
            {
                // The id is converted to decimal text and appended as the last path segment.
                HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/" + policyName + "/rules/" + ruleId.ToString());
                if (response.IsSuccessStatusCode)
                {
                    ruleDetails = JsonConvert.DeserializeObject<Rule>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return ruleDetails;
        }

        public async Task<bool> UpdatePolicy(string policyName, Policy policyParam)
        {
            try
            {
                // EnsureSuccessStatusCode throws on any non-2xx status, and the catch turns that,
                // like a network error, into false.
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/policies/" + policyName, new StringContent(new JavaScriptSerializer().Serialize(policyParam), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async Task<bool> UpdateDataMovementParams(string policyName, DataMovementParams[] dmParams)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/policies/" + policyName + "/dm", new StringContent(new JavaScriptSerializer().Serialize(dmParams), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async Task<bool> UpdateRule(string policyName, int ruleId, Rule ruleParam)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/policies/" + policyName + "/rules/" + ruleId.ToString(), new StringContent(new JavaScriptSerializer().Serialize(ruleParam), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async Task<HttpStatusCode> DeletePolicy(string policyName)
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/policies/" + policyName);
            }
            catch (Exception)
            {
                // A request that throws is reported as InternalServerError, so a 500 returned here
                // may not have come from the server.
                return HttpStatusCode.InternalServerError;
            }

            // response is non-null here, because the try either assigned it or the catch returned.
            return response.StatusCode;
        }

        public async Task<int> CreateNewRule(string policyName, Rule ruleParams)
        {
            // -1 is returned whenever creation fails or the body cannot be read as an integer.
            int createRuleId = -1;

            try
            {
                HttpResponseMessage response = await client.PostAsync(baseURL + "/api/v1/policies/" + policyName + "/rules", new StringContent(new JavaScriptSerializer().Serialize(ruleParams), Encoding.UTF8, "application/json"));

                if (response.IsSuccessStatusCode)
                {
                    // On success the body must be a bare JSON integer, which is taken as the new
                    // rule's id.
                    createRuleId = JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) { }

            return createRuleId;
        }

        public async Task<HttpStatusCode> DeleteRule(string policyName, int ruleId)
        {
            HttpResponseMessage response = null;

            try
            {
                response = await client.DeleteAsync(baseURL + "/api/v1/policies/" + policyName + "/rules/" + ruleId.ToString());
            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }

        public async Task<HttpStatusCode> ReorderPolicy(string policyName, int newPosition)
        {
            HttpResponseMessage response = null;

            try
            {
                // The new position travels in the query string, and the PUT carries no body.
                response = await client.PutAsync(baseURL + "/api/v1/policies/" + policyName + "?position=" + newPosition.ToString(), null);
            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }

        /// <summary>
        /// Returns the response body and the newest modification timestamp. The timestamp starts as
        /// the caller's value and is replaced only if the response has the
        /// X-PolicyStatus-ModifiedTS header; if that header has several values, the last one wins.
        /// </summary>
        public async Task<Tuple<string, string>> IsPolicyModified(string lastUpdatedTime)
        {
            string latestUpdatedTime = lastUpdatedTime;
            HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/ismodified?lastupdated=" + lastUpdatedTime);

            if (response.Headers.Contains("X-PolicyStatus-ModifiedTS"))
            {
                var header_values = response.Headers.GetValues("X-PolicyStatus-ModifiedTS");
                foreach (var value in header_values)
                {
                    latestUpdatedTime = value;
                }
            }

            // The body is returned whatever the status code, so the text of an error response
            // reaches the caller as the first item.
            return Tuple.Create<string, string>(response.Content.ReadAsStringAsync().Result, latestUpdatedTime);
        }

        /// <summary>
        /// Returns the policy summary text, or an empty string on a non-success status.
        /// </summary>
        public async Task<string> GetPolicyPreview()
        {
            string previewPolicy = string.Empty;

            HttpResponseMessage response = await client.GetAsync(baseURL + "/api/v1/policies/summary");
            if (response.IsSuccessStatusCode)
            {
                previewPolicy = response.Content.ReadAsStringAsync().Result;
            }

            return previewPolicy;
        }
    }
}
