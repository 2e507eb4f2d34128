/*
 * Counts licenses from the Zuora subscriptions registered for the current customer. Calculate
 * reads connection entries from the cache and requests one client-credentials token. With that
 * token it fetches each subscription over REST, and each successful fetch is also saved to the
 * offline store. If the token request fails, it reads that store instead. Unexpired subscriptions
 * add the quantities of their matching-SKU charges, and the latest parsed term end date becomes
 * the expiry. Results go into the shared LicenseContext before the next aggregator runs.
 * UseZuoraSandbox switches every endpoint and credential between sandbox and production.
 */
using LMServerService.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LMServerService.Logger;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using LMServerService.LMSCacher;
using Newtonsoft.Json.Linq;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora
{
    /// <summary>
    /// ILicenseAggregator acts as a base class here: Calculate is an override, and _nextAggregator
    /// comes from it for chaining.
    /// </summary>
    internal class ZuoraLicenseAggregator : ILicenseAggregator
    {
        /// <summary>
        /// One offline store per aggregator instance. Its constructor creates the OfflineInventory
        /// and Zuora folders, so constructing this aggregator touches the file system.
        /// </summary>
        ZuoraOfflineLicenseAggregator offlineLicense = new ZuoraOfflineLicenseAggregator();
        /// <summary>
        /// Set by GetAccessToken and sent as the bearer token by GetSubscriptionRecords. Calculate
        /// calls the fetch only after the token request returned 200 OK.
        /// </summary>
        private string _accessToken = string.Empty;

        /// <summary>
        /// This property and the ones below reread UseZuoraSandbox on every access. Only a
        /// case-insensitive "true" selects sandbox; any other value, blank or absent, selects
        /// production.
        /// </summary>
        private string BaseLoginURL 
        {
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "https://rest.apisandbox.zuora.com/oauth/token";
                }
                return "https://rest.zuora.com/oauth/token";
            }
        }

        /// <summary>
        /// GetSubscriptionRecords fills {0} with the subscription number through string.Format.
        /// </summary>
        private string BaseFetchURL
        {
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "https://rest.apisandbox.zuora.com/v1/subscriptions/{0}";
                }
                return "https://rest.zuora.com/v1/subscriptions/{0}";
            }
        }
        private string ClientId
        {
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "<SANDBOX_CLIENT_ID>";
                }
                return "<CLIENT_ID>";
            }
        }

        private string ClientSecret { 
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "<SANDBOX_CLIENT_SECRET>";
                }

                return "<CLIENT_SECRET>";
            }
         }

        private string ZuoraEntityId
        {
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "<SANDBOX_ZUORA_ENTITY_ID>";
                }

                return "<ZUORA_ENTITY_ID>";
            }
        }

        /// <summary>
        /// Only rate plans whose productSku equals this value exactly, with a case-sensitive match,
        /// add quantity to the count. The value differs between sandbox and production.
        /// </summary>
        private string GFCSKU
        {
            get
            {
                string sandboxMode = ConfigurationManager.AppSettings["UseZuoraSandbox"];
                if (!String.IsNullOrWhiteSpace(sandboxMode) && sandboxMode.ToLower().Equals("true"))
                {
                    return "SKU-00000105";
                }
                return "SKU-00000038";
            }
        }

        /// <summary>
        /// Posts a client-credentials form to the token endpoint and stores access_token on
        /// success. Returns the HTTP status for both success and error responses, and
        /// InternalServerError when an exception such as a network failure is thrown. Calculate
        /// goes online only on exactly 200 OK, so any other 2xx code also falls back to offline
        /// licenses.
        /// </summary>
        private async Task<HttpStatusCode> GetAccessToken()
        {
            HttpResponseMessage response;
            try
            {
                PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Fetching access token for Zuora API access.");

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseLoginURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var clientData = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("grant_type", "client_credentials"),
                        new KeyValuePair<string, string>("client_id", ClientId),
                        new KeyValuePair<string, string>("client_secret", ClientSecret)
                    });

                    // An empty relative URI sends the request to BaseAddress itself, which is the
                    // token endpoint.
                    response = await client.PostAsync("", clientData);

                    if (response.IsSuccessStatusCode)
                    {
                        var tokenResponse = await response.Content.ReadAsStringAsync();
                        dynamic accessTokenResponse = JsonConvert.DeserializeObject(tokenResponse);
                        // access_token is read dynamically. If the body lacks that key,
                        // _accessToken becomes null without an exception.
                        _accessToken = accessTokenResponse.access_token;
                        PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Access token retrieved successfully.");
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Zoura login API returned an error.");
                        var content = await response.Content.ReadAsStringAsync();
                        PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error Content: {0}", content);
                    }
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[ZuoraLicenseAggregator] Exception occured when connecting to Zuora login endpoint.");
                return System.Net.HttpStatusCode.InternalServerError;
            }

            // Reached only when no exception occurred, so response has always been assigned here.
            return response.StatusCode;
        }

        /// <summary>
        /// Fetches one subscription with the bearer token and the entity header and returns it
        /// deserialized. As a side effect it saves the raw JSON to the offline store. Returns null
        /// on a non-success status, a false or missing success flag, or any exception, including
        /// the 10-minute timeout, so callers need only a null check.
        /// </summary>
        private async Task<SubscriptionRecord> GetSubscriptionRecords(string subscriptionNumber)
        {
            try
            {
                PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Getting subscription record for #{0}.", subscriptionNumber);

                using (var client = new HttpClient())
                {
                    // The full subscription URL becomes BaseAddress, and the request below uses an
                    // empty relative URI.
                    client.BaseAddress = new Uri(string.Format(BaseFetchURL, subscriptionNumber));
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.Timeout = TimeSpan.FromMinutes(10);
                    // A new HttpClient is created on each call, so these default headers never
                    // pile up across subscriptions.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + _accessToken);
                    client.DefaultRequestHeaders.Add("Zuora-Entity-Ids", ZuoraEntityId);

                    HttpResponseMessage response = await client.GetAsync("");
                    if (response.IsSuccessStatusCode)
                    {
                        string subscriptionContent = await response.Content.ReadAsStringAsync();

                        JObject o = JObject.Parse(subscriptionContent);
                        // Convert.ToBoolean gives false when the success key is missing, and that
                        // also counts as failure.
                        bool success = Convert.ToBoolean(o["success"]);
                        if (!success) {
                            PrilaRiaLogger.Instance.log.Error($"[ZuoraLicenseAggregator] Error encountered when attempting to fetch the subscription details.");
                            PrilaRiaLogger.Instance.log.Error("Details: {0}", subscriptionContent);
                            return null;
                        }
                        else
                            PrilaRiaLogger.Instance.log.Information(subscriptionContent);
                        SubscriptionRecord subscription = JsonConvert.DeserializeObject<SubscriptionRecord>(subscriptionContent, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });

                        // The offline file is overwritten only with responses that passed both the
                        // HTTP status check and the success-flag check.
                        offlineLicense.SetOfflineZuoraLicense(subscriptionNumber, subscriptionContent);

                        PrilaRiaLogger.Instance.log.Information($"[ZuoraLicenseAggregator] Subscription details fetched successfully.");

                        return subscription;
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error($"[ZuoraLicenseAggregator] Zuora subscription fetch API returned an error.");
                        var content = await response.Content.ReadAsStringAsync();
                        PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error Content: {0}", content);

                    }
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[ZuoraLicenseAggregator] Exception occured when connecting to Zuora subscription request endpoint.");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, $"[ZuoraLicenseAggregator] Inner Exception:");
                }
            }

            return null;
        }

        /// <summary>
        /// Adds this source's count to licContext.LicenseCount, may raise
        /// licContext.LicenseExpiryDate, and records a summary. It then forwards to _nextAggregator
        /// after the try/catch, so an error caught here does not stop the chain. The async helpers
        /// are waited on through .Result, which blocks the calling thread for the whole run.
        /// </summary>
        public override void Calculate(LicenseContext licContext)
        {
            try
            {
                PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] License aggregation request received. Checking if Zuora subscriptions are set.");

                CacheProvider cacheProvider = new CacheProvider("connectioninfoMaster");
                // Entries come from the connectioninfoMaster cache under the current cloud
                // helper's CustomerId. Only rows whose RowKey starts with "ZOURA-" are used. If
                // that CustomerId throws, as the GCP helper's does, the catch below reports it as
                // a Zuora error.
                List<Models.ConnectionInfoEntity> subscriptionList = cacheProvider.GetAll<Models.ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId).FindAll(ci => ci.RowKey.StartsWith("ZOURA-"));

                if (subscriptionList.Count > 0)
                {
                    // The token is requested once. Its status decides, for every subscription in
                    // the loop, between online fetches and the offline store.
                    HttpStatusCode responseStatusCode = GetAccessToken().Result;

                    //Initialize empty expiry date to a minium date value
                    DateTime licExpiryDate = new DateTime(1601, 01, 01);
                    // txDate keeps the sentinel value. Comparing licExpiryDate with it after the
                    // loop shows whether any term end date was parsed.
                    DateTime txDate = new DateTime(1601, 01, 01);

                    // Total of qualifying charge quantities across every subscription. It is added
                    // to LicenseCount rather than assigned, so counts from other aggregators are
                    // kept.
                    int lictotalCount = 0;

                    //Get the Zuora subscription license information for each subscription
                    foreach (ConnectionInfoEntity connInfo in subscriptionList)
                    {
                        // ResourceConnectionInfo holds JSON carrying the subscription number. A
                        // malformed value throws here and ends the remaining subscriptions through
                        // the outer catch.
                        GaldaLorZuoraSubscription subscription = JsonConvert.DeserializeObject<GaldaLorZuoraSubscription>(connInfo.ResourceConnectionInfo);
                        SubscriptionRecord subscriptionRecord = null;
                        if (responseStatusCode == HttpStatusCode.OK)
                        {
                            subscriptionRecord = GetSubscriptionRecords(subscription.subscriptionNumber).Result;
                        } else {
                            PrilaRiaLogger.Instance.log.Error($"[ZuoraLicenseAggregator] Error fetching access token from the Zuora. Cheking for offline licenses.");
                            // Returns null when offline storage is disabled, the file is missing
                            // or the signature does not match. Such a subscription is then left
                            // out of the count.
                            subscriptionRecord = offlineLicense.GetOfflineZuoraLicense(subscription.subscriptionNumber);
                        }

                        if (subscriptionRecord != null)
                        {
                            DateTime termEndDate;
                            // Parsing uses the invariant culture and the exact yyyy-MM-dd pattern.
                            // On failure the subscription adds neither licenses nor expiry.
                            if (!DateTime.TryParseExact(subscriptionRecord.termEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out termEndDate))
                            {
                                PrilaRiaLogger.Instance.log.Error($"[ZuoraLicenseAggregator] Error parsing the term date {subscriptionRecord.termEndDate}. Skipping license count.");
                                continue; // skip this subscription and move on to the next one
                            }

                            // The expiry is raised before the expired check, so expired
                            // subscriptions still affect it. A past end and a future end give the
                            // future one; two past ends give the later past one.
                            if (termEndDate > licExpiryDate) {
                                licExpiryDate = termEndDate;
                                PrilaRiaLogger.Instance.log.Information($"TermEndDate > ExpiryDateTime, setting the ExpiryDateTime: " + licExpiryDate.ToString());
                            }

                            // termEndDate parses as midnight and is compared with local time, so a
                            // subscription counts as expired from the start of its term end day.
                            bool expired = DateTime.Now > termEndDate;
                            if (expired)
                            {
                                PrilaRiaLogger.Instance.log.Warning("[ZuoraLicenseAggregator] License for subscription #{0} has expired. Term End date {1}", subscriptionRecord.subscriptionNumber, termEndDate);
                                continue; // skip this subscription and move on to the next one
                            }
                            PrilaRiaLogger.Instance.log.Debug("[ZuoraLicenseAggregator] Subscription : {0} RatePlan Count: {1}", subscriptionRecord.subscriptionNumber, subscriptionRecord.ratePlans.Length);
                            foreach (Rateplan plan in subscriptionRecord.ratePlans)
                            {
                                PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Rate Plan SKU: {0} - Rate Plan Name: {1}", plan.productSku, plan.ratePlanName);
                                // A case-sensitive ordinal comparison; a null productSku never
                                // matches.
                                if (plan.productSku != GFCSKU)  // If not a GFC license, then skip this rate plan
                                {
                                    // skip this rate plan and move on to the next one
                                    continue;
                                }
                                foreach (Rateplancharge charge in plan.ratePlanCharges)
                                {
                                    PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Rate Plan Charge #{0} - Rate Plan Name: {1} - Quantity: {2}", charge.number, charge.name, charge.quantity);
                                    // Quantities of 10, null and 2.5 add 10 + 0 + 2 = 12. A
                                    // quantity outside the int range throws OverflowException,
                                    // which the outer catch handles.
                                    lictotalCount += Convert.ToInt32(charge.quantity);
                                }
                            }

                        }
                    }
                    // Runs even when every subscription was skipped, which gives a summary of [0]
                    // licenses.
                    licContext.LicenseCount += lictotalCount;
                    licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_ZUORA_LICENSES, string.Format("[{0}] licenses found in Zuora subscriptions", lictotalCount));

                    // The context's expiry is replaced only when at least one term end date
                    // parsed. Otherwise any value set by an earlier aggregator is kept.
                    if (licExpiryDate > txDate) { 
                        licContext.LicenseExpiryDate = licExpiryDate;
                    }
                    PrilaRiaLogger.Instance.log.Information(string.Format($"[ZuoraLicenseAggregator] [{lictotalCount}] licenses found in Zuora"));
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] No Zuora subscriptions registered. License aggregation skipped. ");
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[ZuoraLicenseAggregator] Exception occured when calulating IPA licenses.");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, $"[ZuoraLicenseAggregator] Inner Exception");
                }
                // This error summary is recorded instead of the count summary. LicenseCount
                // changes only near the end of the try, so an exception inside the loop leaves it
                // untouched.
                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_ZUORA_LICENSES, "Error occured when fetching Zuora licenses. Refer to LMS logs for more details.");
            }

            // Sits outside the try, so the chain continues after a caught error.
            if (_nextAggregator != null)
            { // If chain is setup then invoke next filter in chain
                _nextAggregator.Calculate(licContext);
            }
        }
    }
}
