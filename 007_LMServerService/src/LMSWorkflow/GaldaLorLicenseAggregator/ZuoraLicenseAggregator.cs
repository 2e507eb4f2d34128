/*
 * Counts licenses held in Zuora subscriptions and adds them to a shared LicenseContext. Calculate
 * reads the customer's connection records from the cache and keeps those whose row key marks them
 * as Zuora subscriptions. If any exist, it first obtains an OAuth token by client-credentials
 * login and stores it in _accessToken for the fetch requests that follow. Each subscription number
 * is then fetched from the Zuora REST API and deserialized into the SubscriptionRecord, Rateplan
 * and Rateplancharge classes below. Subscriptions that fail to load, have an unreadable term end
 * date or have already ended are skipped, and charge quantities from rate plans with the matching
 * SKU are summed into the context.
 */
using LMServerService.LMSCacher;
using LMServerService.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    internal class ZuoraLicenseAggregator : ILicenseAggregator
    {
        /// <summary>
        /// Client credentials sent in the form body of the token request in GetAccessToken.
        /// </summary>
        private const string _clientId = "YOUR_CLIENT_ID";
        private const string _clientSecrect = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Sent as the Zuora-Entity-Ids header on every subscription fetch, so records are read
        /// from this entity only.
        /// </summary>
        private const string _zuoraEntityId = "YOUR_ZUORA_ENTITY_ID";
        /// <summary>
        /// Only rate plans whose productSku equals this value contribute to the license count; all
        /// other rate plans of a subscription are ignored.
        /// </summary>
        private const string _GFCSKU = "SKU-00000038";
        /// <summary>
        /// Shared between the two request methods: GetAccessToken writes it and
        /// GetSubscriptionRecords reads it into the bearer header, so a successful token call must
        /// come first or the fetch sends an empty bearer value.
        /// </summary>
        private string _accessToken = string.Empty; 
        
        private string BaseLoginURL
        {
            get
            {
                return "https://rest.zuora.com/oauth/token";
            }
        }

        private string BaseFetchURL
        {
            get
            {
                // The {0} placeholder is replaced with the subscription number by string.Format,
                // giving the full request URL.
                return "https://rest.zuora.com/v1/subscriptions/{0}";
            }
        }

        /// <summary>
        /// Logs in with the client-credentials grant and stores the returned token in _accessToken.
        /// It returns the HTTP status of the login call, or InternalServerError when any exception
        /// is thrown, so callers can tell success from failure without catching anything.
        /// </summary>
        private async Task<HttpStatusCode> GetAccessToken()
        {
            HttpResponseMessage response;
            try
            {
                Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Fetching access token for Zuora API access.");

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseLoginURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // The token endpoint expects form-encoded fields rather than JSON, hence
                    // FormUrlEncodedContent.
                    var Data = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("grant_type", "client_credentials"),
                        new KeyValuePair<string, string>("client_id", _clientId),
                        new KeyValuePair<string, string>("client_secret", _clientSecrect)
                    });

                    // An empty relative URI posts to BaseAddress itself, which is already the full
                    // token URL.
                    response = await client.PostAsync("", Data);
                    if (response.IsSuccessStatusCode)
                    {
                        dynamic loginResponse = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                        // Only access_token is read from the reply; _accessToken keeps its old
                        // value when the call fails.
                        _accessToken = loginResponse.access_token;
                        Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Access token retrieved successfully.");
                    }
                    else
                    {
                        Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Zoura login API returned an error.");
                        var strErrorMessage = await response.Content.ReadAsStringAsync();
                        Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error Content: {0}", strErrorMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.PrilaRiaLogger.Instance.log.Error(e, "[ZuoraLicenseAggregator] Exception occured when connecting to Zuora login endpoint.");
                return HttpStatusCode.InternalServerError;
            }

            // Any 2xx code passes the check above, but Calculate proceeds only on exactly 200 OK.
            return response.StatusCode;
        }

        /// <summary>
        /// Make an async call to Zuora subscription record API and fetch the details.
        /// </summary>
        private async Task<SubscriptionRecord> GetSubscriptionRecords(string subscriptionNumber)
        {
            // Returns null for every failure path: a non-success HTTP status, a 200 reply whose
            // success flag is not true, or an exception. Callers treat null as skip this
            // subscription.
            try
            {
                Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Getting subscription record for #{0}.", subscriptionNumber);

                using (var client = new HttpClient())
                {
                    // The whole URL, including the subscription number, becomes BaseAddress, and
                    // GetAsync("") requests it unchanged.
                    client.BaseAddress = new Uri(string.Format(BaseFetchURL, subscriptionNumber));
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Raises the request timeout from the HttpClient default of 100 seconds to ten
                    // minutes.
                    client.Timeout = TimeSpan.FromMinutes(10);
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + _accessToken);
                    client.DefaultRequestHeaders.Add("Zuora-Entity-Ids", _zuoraEntityId);

                    HttpResponseMessage response = await client.GetAsync("");
                    if (response.IsSuccessStatusCode)
                    {
                        var strResponseContent = await response.Content.ReadAsStringAsync();
                        var septoken = JObject.Parse(strResponseContent);
                        // The JSON is parsed loosely first, only to read the success flag. A
                        // missing success key gives a null token, which converts to false and is
                        // handled as a failure.
                        bool bSuccess = Convert.ToBoolean(septoken["success"]);

                        if (!bSuccess)
                        {
                            Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error encountered when attempting to fetch the subscription details.");
                            Logger.PrilaRiaLogger.Instance.log.Error("Details: {0}", strResponseContent);
                            // returns HTTP status code 200 and an error message if the request fails.
                            return null;
                        }

                        Logger.PrilaRiaLogger.Instance.log.Information(strResponseContent);
                        // Ignoring nulls leaves properties at their defaults when the JSON holds
                        // null, so non-nullable int, bool and float members do not fail
                        // deserialization.
                        var rawDocument = JsonConvert.DeserializeObject<SubscriptionRecord>(strResponseContent, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                        Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Subscription details fetched successfully.");
                        return rawDocument;
                    }
                    else
                    {
                        Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Zuora subscription fetch API returned an error.");
                        var strErrorMessage = await response.Content.ReadAsStringAsync();
                        Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error Content: {0}", strErrorMessage);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.PrilaRiaLogger.Instance.log.Error(e, "[ZuoraLicenseAggregator] Exception occured when connecting to Zuora subscription request endpoint.");
                if (e.InnerException != null)
                {
                    Logger.PrilaRiaLogger.Instance.log.Error(e.InnerException, "[ZuoraLicenseAggregator] Inner Exception:");
                }
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously, waiting on each async call through Result, so requests happen one
        /// after another. All failures are logged and swallowed; an exception replaces the summary
        /// with an error text and adds nothing to the count.
        /// </summary>
        public override void Calculate(LicenseContext licContext)
        {
            try
            {
                Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] License aggregation request received. Checking if Zuora subscriptions are set.");

                // Connection records live in the connectioninfoMaster cache table and are read for
                // the current customer only.
                CacheProvider _cacheProvider = new CacheProvider("connectioninfoMaster");
                // Only rows whose RowKey starts with the ZOURA- prefix are treated as Zuora
                // subscriptions; other connection records of the customer are ignored.
                var ZuoraSubscripitons = _cacheProvider.GetAll<ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId).FindAll(ci => ci.RowKey.StartsWith("ZOURA-"));
                if (ZuoraSubscripitons.Count > 0)
                {
                    var tResult = GetAccessToken();
                    // The token must be fetched before the loop because every subscription request
                    // uses _accessToken; without a 200 login no subscription is queried and the
                    // count stays untouched.
                    if(tResult.Result == HttpStatusCode.OK)
                    { 
                        // Accumulated locally and applied to licContext only after the loop
                        // finishes, so an exception partway through adds no partial count.
                        int iLicCount = 0;
                        foreach (var zs in ZuoraSubscripitons)
                        {
                            // ResourceConnectionInfo holds a JSON object from which only
                            // subscriptionNumber is used.
                            var subscriptionInfo = JsonConvert.DeserializeObject<GaldaLorZuoraSubscription>(zs.ResourceConnectionInfo);
                            var subscriptionRecord = GetSubscriptionRecords(subscriptionInfo.subscriptionNumber);
                            if (subscriptionRecord.Result == null)
                            {
                                continue;
                            }

                            //Parse Date
                            DateTime termendDate;
                            // Only the exact yyyy-MM-dd form is accepted, and the result is
                            // midnight at the start of that day.
                            bool bDateValidFormat = DateTime.TryParseExact(subscriptionRecord.Result.termEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out termendDate);

                            if (!bDateValidFormat)
                            {
                                Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error parsing the term date {0}. Skipping license count.", subscriptionRecord.Result.termEndDate);
                                continue;
                            }

                            //Is subscription Valid ?
                            if (DateTime.Now > termendDate)
                            {
                                Logger.PrilaRiaLogger.Instance.log.Warning("[ZuoraLicenseAggregator] License for subscription #{0} has expired. Term End date {1}", subscriptionRecord.Result.subscriptionNumber, termendDate);
                                continue;
                            }

                            Logger.PrilaRiaLogger.Instance.log.Debug("[ZuoraLicenseAggregator] Subscription : {0} RatePlan Count: {1}", subscriptionRecord.Result.subscriptionNumber, subscriptionRecord.Result.ratePlans.Length);
                            foreach (Rateplan rp in subscriptionRecord.Result.ratePlans)
                            {
                                //Check SKU
                                Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Rate Plan SKU: {0} - Rate Plan Name: {1}", rp.productSku, rp.ratePlanName);
                                if (rp.productSku == _GFCSKU)
                                {
                                    foreach (Rateplancharge rpc in rp.ratePlanCharges)
                                    {
                                        //Count licenses 
                                        Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] Rate Plan Charge #{0} - Rate Plan Name: {1} - Quantity: {2}", rpc.number, rpc.name, rpc.quantity);
                                        // Quantities are nullable floats: a null quantity converts
                                        // to 0, and a fractional one is rounded to the nearest
                                        // integer with ties to even, so 2.5 adds 2 and 3.5 adds 4.
                                        // Two matching charges of 10 and 5 add 15.
                                        iLicCount += Convert.ToInt32(rpc.quantity);
                                    }
                                }
                            }
                        }

                        // Adds to the existing count rather than replacing it, so totals from
                        // other license sources in the same context are kept.
                        licContext.LicenseCount += iLicCount;
                        // The summary is stored under the Zuora source key and reports only this
                        // aggregator's total, for example "[15] licenses found in Zuora
                        // subscriptions".
                        licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_ZUORA_LICENSES, string.Format("[{0}] licenses found in Zuora subscriptions", iLicCount));
                        Logger.PrilaRiaLogger.Instance.log.Information(string.Format("[ZuoraLicenseAggregator] [{0}] licenses found in Zuora", iLicCount));
                    }
                    else
                    {
                        Logger.PrilaRiaLogger.Instance.log.Error("[ZuoraLicenseAggregator] Error fetching access token from the Zuora. Zuora license calculation will be skipped.");
                    }
                }
                else
                {
                    Logger.PrilaRiaLogger.Instance.log.Information("[ZuoraLicenseAggregator] No Zuora subscriptions registered. License aggregation skipped. ");
                }
            }
            catch (Exception e)
            {
                Logger.PrilaRiaLogger.Instance.log.Error(e, "[ZuoraLicenseAggregator] Exception occured when calulating IPA licenses.");
                if (e.InnerException != null)
                {
                    Logger.PrilaRiaLogger.Instance.log.Error(e, "[ZuoraLicenseAggregator] Inner Exception");
                }
                // Replaces the summary for the Zuora source with an error message while leaving
                // LicenseCount as it was before this call.
                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_ZUORA_LICENSES, "Error occured when fetching Zuora licenses. Refer to LMS logs for more details.");
            }
        }
    }

    // Object Definition to hold record deserialized from Zuora REST response
    public class SubscriptionRecord
    {
        /// <summary>
        /// Not consulted after deserialization; the success check is made on the raw JSON in
        /// GetSubscriptionRecords before this object is built.
        /// </summary>
        public bool success { get; set; }
        public string id { get; set; }
        public string accountId { get; set; }
        public string accountNumber { get; set; }
        public string accountName { get; set; }
        public string invoiceOwnerAccountId { get; set; }
        public string invoiceOwnerAccountNumber { get; set; }
        public string invoiceOwnerAccountName { get; set; }
        public string subscriptionNumber { get; set; }
        public int version { get; set; }
        public string termType { get; set; }
        public bool invoiceSeparately { get; set; }
        public string contractEffectiveDate { get; set; }
        public string serviceActivationDate { get; set; }
        public string customerAcceptanceDate { get; set; }
        public string subscriptionStartDate { get; set; }
        public string subscriptionEndDate { get; set; }
        public string termStartDate { get; set; }
        /// <summary>
        /// Kept as a string and parsed by Calculate with the exact yyyy-MM-dd format to decide
        /// whether the subscription is still active.
        /// </summary>
        public string termEndDate { get; set; }
        public int initialTerm { get; set; }
        public string initialTermPeriodType { get; set; }
        public int currentTerm { get; set; }
        public string currentTermPeriodType { get; set; }
        public bool autoRenew { get; set; }
        public string renewalSetting { get; set; }
        public int renewalTerm { get; set; }
        public string renewalTermPeriodType { get; set; }
        public float contractedMrr { get; set; }
        public float totalContractedValue { get; set; }
        public string notes { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Members typed object accept any JSON value; Json.NET fills them with a primitive or a
        /// JToken, and none of them are read by the aggregator.
        /// </summary>
        public object QuoteNumber__QT { get; set; }
        public object PaymentTerm__c { get; set; }
        public object CustomerTaxID__c { get; set; }
        public object OpportunityName__QT { get; set; }
        public string GaldaLorProductCategory__c { get; set; }
        public object InvoiceComments__c { get; set; }
        public string GaldaLorLegalEntity__c { get; set; }
        public object ActivationCode__c { get; set; }
        public object OCCReferenceNumber__c { get; set; }
        public string MinimumCommitmentBillingPeriod__c { get; set; }
        public string CustomerPO__c { get; set; }
        public object GatewayProviderId__c { get; set; }
        public object StripePaymentMethodId__c { get; set; }
        public object MinimumCommitmentNextTrueUpDate__c { get; set; }
        public object TrialId__c { get; set; }
        public object CpqBundleJsonId__QT { get; set; }
        public object ActivationStatus__c { get; set; }
        public object QuoteType__QT { get; set; }
        public string SalesRep__c { get; set; }
        public object QuoteBusinessType__QT { get; set; }
        public object SDIPECID__c { get; set; }
        public object MultiQuoteID__c { get; set; }
        public string InvoiceReviewFlag__c { get; set; }
        public object OwnerEmail__c { get; set; }
        public object MinimumCommitmentAmount__c { get; set; }
        public object SubscriptionSource__c { get; set; }
        public string ContractNumber__c { get; set; }
        public string SalesChannel__c { get; set; }
        public object MasterAgreementNumber__c { get; set; }
        public string POTaxStatus__c { get; set; }
        public object StripeCustomerId__c { get; set; }
        public object OpportunityCloseDate__QT { get; set; }
        public string MinimumCommitmentType__c { get; set; }
        /// <summary>
        /// Iterated by Calculate, which reads Length for logging and then scans each plan's SKU.
        /// </summary>
        public Rateplan[] ratePlans { get; set; }
    }

    /// <summary>
    /// One product rate plan within a subscription; Calculate reads productSku, ratePlanName and
    /// ratePlanCharges.
    /// </summary>
    public class Rateplan
    {
        public string id { get; set; }
        public string productId { get; set; }
        public string productName { get; set; }
        /// <summary>
        /// Compared by exact, case-sensitive string equality with the SKU constant in
        /// ZuoraLicenseAggregator.
        /// </summary>
        public string productSku { get; set; }
        public string productRatePlanId { get; set; }
        public string ratePlanName { get; set; }
        public object MinimumCommitmentBillingPeriod__c { get; set; }
        public object SerialNumber__c { get; set; }
        public object SerialNumber2__c { get; set; }
        public object MinimumCommitmentAmount__c { get; set; }
        public object MinimumCommitmentType__c { get; set; }
        public object Location__c { get; set; }
        public object MinimumCommitmentNextTrueUpDate__c { get; set; }
        public object AdminEmail__c { get; set; }
        /// <summary>
        /// Every charge of a plan with the matching SKU contributes its quantity, whatever the
        /// charge type or model.
        /// </summary>
        public Rateplancharge[] ratePlanCharges { get; set; }
        public object[] subscriptionProductFeatures { get; set; }
    }

    /// <summary>
    /// One charge line of a rate plan; Calculate logs number and name and sums quantity.
    /// </summary>
    public class Rateplancharge
    {
        public string id { get; set; }
        public string originalChargeId { get; set; }
        public string productRatePlanChargeId { get; set; }
        public string number { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string model { get; set; }
        public string uom { get; set; }
        public int version { get; set; }
        public string pricingSummary { get; set; }
        public string priceChangeOption { get; set; }
        public object priceIncreasePercentage { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// Numeric members that Zuora may send as null are nullable floats, so
        /// NullValueHandling.Ignore leaves them null instead of zero.
        /// </summary>
        public float? price { get; set; }
        public object tiers { get; set; }
        public float? includedUnits { get; set; }
        public float? overagePrice { get; set; }
        public object discountPercentage { get; set; }
        public object discountAmount { get; set; }
        public object applyDiscountTo { get; set; }
        public object discountLevel { get; set; }
        public object discountClass { get; set; }
        public object[] discountApplyDetails { get; set; }
        public string billingDay { get; set; }
        public string listPriceBase { get; set; }
        public string billingPeriod { get; set; }
        public object specificBillingPeriod { get; set; }
        public string billingTiming { get; set; }
        public string ratingGroup { get; set; }
        public string billingPeriodAlignment { get; set; }
        /// <summary>
        /// Summed into the license count after conversion to int, with null counting as zero.
        /// </summary>
        public float? quantity { get; set; }
        public object smoothingModel { get; set; }
        public object numberOfPeriods { get; set; }
        public object overageCalculationOption { get; set; }
        public object overageUnusedUnitsCreditOption { get; set; }
        public object unusedUnitsCreditRates { get; set; }
        public object usageRecordRatingOption { get; set; }
        public int segment { get; set; }
        public string effectiveStartDate { get; set; }
        public string effectiveEndDate { get; set; }
        public string processedThroughDate { get; set; }
        public string chargedThroughDate { get; set; }
        public bool done { get; set; }
        public object triggerDate { get; set; }
        public string triggerEvent { get; set; }
        public string endDateCondition { get; set; }
        public object upToPeriodsType { get; set; }
        public object upToPeriods { get; set; }
        public object specificEndDate { get; set; }
        public float? mrr { get; set; }
        public float? dmrc { get; set; }
        public float? tcv { get; set; }
        public float? dtcv { get; set; }
        public string description { get; set; }
        public object PSConsultAllocation__c { get; set; }
        public object HWAllocation__c { get; set; }
        public object MSAllocation__c { get; set; }
        public object PSCSMAllocation__c { get; set; }
        public object SWAllocation__c { get; set; }
        public object PSAllocation__c { get; set; }
        public object SSPAllocation__c { get; set; }
        public object SVCAllocation__c { get; set; }
    }
}
