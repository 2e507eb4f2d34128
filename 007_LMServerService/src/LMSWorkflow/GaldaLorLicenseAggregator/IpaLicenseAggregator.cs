/*
 * Counts licenses from a remote license service as one link in a chain of aggregators that share a
 * LicenseContext. Calculate loads stored credentials into a field and calls GetAccessToken, which
 * logs in and keeps the bearer token in _accessToken. GetLicenseRecords then sends that token to
 * fetch a LicensePack. Records whose serial number holds the prefix are summed by capacity,
 * skipping expired or unparsable end dates. The total, a summary line and the latest end date go
 * into the context, and every outcome ends by passing the context to the next aggregator.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using LicenseManagerCryptoLib;
using System.Globalization;
using LMServerService.Models;
using LMServerService.LMSCacher;
using LMServerService.Logger;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    class IPALicenseAggregator: ILicenseAggregator
    {
        /// <summary>
        /// Matched with Contains, so a serial number qualifies if this text appears anywhere in it,
        /// not only at its start.
        /// </summary>
        private const string _licensePrefix = "461000";
        /// <summary>
        /// Set by Calculate before GetAccessToken runs, which reads the user name and encrypted
        /// password from it; if it is unset, building the request throws inside GetAccessToken's
        /// try and the login reports a 500.
        /// </summary>
        private LMServerService.Models.GaldaLorNSSCredentials _nssCredsFromTable;

        /// <summary>
        /// Reads the UseMockIPA setting on every access; any non-blank value builds a plain HTTP
        /// address on port 5000 of that host, otherwise the fixed HTTPS token endpoint is used.
        /// </summary>
        private string BaseLoginURL
        { 
            get
            {
                string mockIPAServerIP = ConfigurationManager.AppSettings["UseMockIPA"]; //Should be set to IP or FQDN of the system hosting the mock IPA.
                if (!string.IsNullOrWhiteSpace(mockIPAServerIP)) //If we need to use the Mock IPA connection.
                    return string.Format("http://{0}:5000/connect/token", mockIPAServerIP);
                else //The real IPA URL if we are not using the Mock connection.
                    return "https://login.ipa-vendor.example/ms_oauth/oauth2/endpoints/oauthservice/tokens";
            }
                
        }

        /// <summary>
        /// Reads the same setting as BaseLoginURL, so login and fetch switch between the mock host
        /// (port 5001 here) and the real endpoints together.
        /// </summary>
        private string BaseFetchURL
        {
            get
            {
                string mockIPAServerIP = ConfigurationManager.AppSettings["UseMockIPA"]; //Should be set to IP or FQDN of the system hosting the mock IPA.
                if (!string.IsNullOrWhiteSpace(mockIPAServerIP)) //If we need to use the Mock IPA connection.
                    return string.Format("http://{0}:5001/api/licenses", mockIPAServerIP);
                else //The real IPA URL if we are not using the Mock connection.
                    return "https://apigtwy.ipa-vendor.example/admz/rest/oaua/license/v1.0/licenses";
            }
        }


        /// <summary>
        /// Requests an access token from GaldaLor IPA . 
        /// </summary>
        /// <returns></returns>
        private async Task<HttpStatusCode> GetAccessToken()
        {
            // Declared outside the try so its status can be returned at the end; every path that
            // reaches that return has assigned it, because the catch returns early.
            HttpResponseMessage response;

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseLoginURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    //Setup the basic authorization headers required for consuming this Auth API.
                    var authenticationString = "<client-id>:<client-secret>";
                    // Basic credentials are the ASCII bytes of id:secret in Base64, as the Basic
                    // scheme requires.
                    var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);

                    //Setup the post parameters to request for an access token
                    var postParams = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("grant_type", "password"),
                        new KeyValuePair<string, string>("scope", "<client-id>.me"),
                        new KeyValuePair<string, string>("username", _nssCredsFromTable.userName),
                        new KeyValuePair<string, string>("password",GaldaLorLMSCryptoFunc.Decrypt(_nssCredsFromTable.password))
                    });

                    // An empty relative path posts to BaseAddress itself.
                    response = await client.PostAsync("", postParams);
                    if (response.IsSuccessStatusCode)
                    {
                        dynamic resp = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                        // The token is stored only on a success status; on failure _accessToken
                        // keeps its previous value, empty on first use, and the caller learns of
                        // the failure only through the returned status.
                        _accessToken = resp.access_token; //Readthe access token which is supposed to be used in subsequent API calls.
                    }
                    else //Something went wrong with the login . 
                    {
                        PrilaRiaLogger.Instance.log.Error($"[IPALicenseAggregator] IPA login API returned an error.");
                        string str = await response.Content.ReadAsStringAsync();
                        PrilaRiaLogger.Instance.log.Error("[IPALicenseAggregator] Error Content: {0}", str);
                    }
                        
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[IPALicenseAggregator] Exception occured when connecting to IPA login endpoint.");
                // Any exception, including a missing credential object or a failed decrypt,
                // becomes 500 so the caller sees a non-OK status instead of a throw.
                return HttpStatusCode.InternalServerError; //Unexpected error occured.
            }


            // Calculate goes on only for exactly 200, so another 2xx code skips the fetch even
            // though a token may have been stored.
            return response.StatusCode;
        }


        /// <summary>
        /// Sends the bearer token left in _accessToken by GetAccessToken, so it must run after a
        /// successful login. Returns the parsed pack on success and null on an error status or any
        /// exception, which Calculate treats as a failed fetch.
        /// </summary>
        private async Task<LicensePack> GetLicenseRecords()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseFetchURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Raises the limit from the HttpClient default of 100 seconds to ten minutes
                    // for this request.
                    client.Timeout = TimeSpan.FromMinutes(10);


                    //Add the authorization token to the request headers.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + _accessToken);

                    HttpResponseMessage response = await client.GetAsync("");
                    if (response.IsSuccessStatusCode)
                    {
                        string contentRetrieved = await response.Content.ReadAsStringAsync();

                        // The records field may arrive as a single object or an array; its
                        // converter turns either into a list.
                        return JsonConvert.DeserializeObject<LicensePack>(contentRetrieved);
                    }
                    else //Something went wrong with the fetch . 
                    {
                        PrilaRiaLogger.Instance.log.Error($"[IPALicenseAggregator] IPA license fetch API returned an error.");
                        string str = await response.Content.ReadAsStringAsync();
                        PrilaRiaLogger.Instance.log.Error("[IPALicenseAggregator] Error Content: {0}", str);
                    }

                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[IPALicenseAggregator] Exception occured when connecting to IPA license request endpoint.");
                if (ex.InnerException != null)
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, $"[IPALicenseAggregator] Inner Exception:");
            }


            // Reached only after an error status or a caught exception.
            return null;
        }

        /// <summary>
        /// Empty until a login succeeds; it is the only link between GetAccessToken and
        /// GetLicenseRecords.
        /// </summary>
        string _accessToken=String.Empty;
        public override void Calculate(LicenseContext licContext)
        {
             
            try
            {
                PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] License aggregation request received. Checking if NSS credentials set.");
                CacheProvider cProvider = new CacheProvider("connectioninfoMaster");
                // Credentials are looked up per customer under the NSSCredentials key; a null
                // result means none are stored, and the source is skipped without setting any
                // summary.
                var connectioninfo = cProvider.GetSingle<ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId,
                    "NSSCredentials");
                if (connectioninfo != null)//NSS credentials are set
                { 
                    // ResourceConnectionInfo holds the credentials as JSON; malformed JSON throws
                    // into the outer catch, which records an error summary.
                    _nssCredsFromTable = JsonConvert.DeserializeObject<GaldaLorNSSCredentials>(connectioninfo.ResourceConnectionInfo);
                    PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] Logging into the IPA");
                    // Blocks on the async login; only status 200 proceeds to the fetch.
                    if (GetAccessToken().Result == HttpStatusCode.OK)//Login succesfull and we have an access code
                    {                   
                        PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] Login successful. Fetching license records.");

                        LicensePack licPack = GetLicenseRecords().Result;//Get the license packs
                        if (licPack != null)//We got some license packs
                        {
                            // totalRecords is a string; null converts to 0 and takes the
                            // no-records branch, while non-numeric text throws into the outer
                            // catch.
                            if (Convert.ToInt32(licPack.totalRecords) > 0)//We got some records back
                            {
                                PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] Filtering record for serial numbers with prefix.");

                                // Where is lazy, so a record with a missing statusResp or serial
                                // number throws during the foreach below and aborts the whole
                                // count through the outer catch.
                                var filteredRecords = licPack.records.Where(record => record.license_record.statusResp.serialNumber.Contains(_licensePrefix));
                                int licenseCount = 0;
                                // Starts at DateTime.MinValue, so the first parsed end date always
                                // replaces it; if no end date parses, MinValue is written to the
                                // context.
                                DateTime ExpiryDate = new DateTime();

                                foreach (var record in filteredRecords)
                                {
                                    PrilaRiaLogger.Instance.log.Information("[IPALicenseAggregator] License Serial Number => [{0}]", record.license_record.statusResp.serialNumber);
                                    try
                                    {
                                        DateTime licenseEndDate =DateTime.ParseExact(record.license_record.statusResp.licenses.endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                        // The latest end date is taken before the expiry check, so
                                        // expired records still count here; if every matching
                                        // record has expired, the context gets the latest past end
                                        // date.
                                        if (licenseEndDate > ExpiryDate)
                                        {
                                            ExpiryDate = licenseEndDate;
                                            PrilaRiaLogger.Instance.log.Information("LicenseEndDate > ExpiryDateTime, setting the ExpiryDateTime: " + ExpiryDate.ToString());
                                        }

                                        // Compares dates only, so a license that ends today still
                                        // counts.
                                        if (licenseEndDate.Date < DateTime.Now.Date)//License has expired, don't add it
                                        {
                                            PrilaRiaLogger.Instance.log.Information("[IPALicenseAggregator] Expired license found. License End Date {0}", licenseEndDate.Date);
                                            continue;
                                        }

                                    }
                                    catch (Exception)
                                    {
                                        // A parse failure, such as another date format or a null
                                        // end date, skips only this record; the other records are
                                        // still counted.
                                        PrilaRiaLogger.Instance.log.Error("Error occured when validating the license end date [{0}]", record.license_record.statusResp.licenses.endDate);
                                        PrilaRiaLogger.Instance.log.Error($"The license record will be skipped. {{@lic}}", record);
                                        continue;
                                    }

                                    
                                    var licenseFromIPA = record.license_record.statusResp.licenses.capacity;
                                    PrilaRiaLogger.Instance.log.Debug("[IPALicenseAggregator] License Count [{0}]", licenseFromIPA);

                                    // Convert.ToInt32 gives 0 for a null capacity. A non-numeric
                                    // one throws outside the inner try and aborts the count
                                    // through the outer catch, leaving LicenseCount unchanged.
                                    // Example: two current records with capacities 10 and 5 add
                                    // 15.
                                    licenseCount += Convert.ToInt32(licenseFromIPA);

                                }

                                // Adds to the total carried in from earlier aggregators instead of
                                // replacing it.
                                licContext.LicenseCount += licenseCount;//Increment the license count with the capacities collected in IPA results.
                                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_IPA_LICENSES, $"[{licenseCount}] licenses found in IPA");
                                // Overwrites any expiry date set by an earlier aggregator without
                                // comparing the two.
                                licContext.LicenseExpiryDate = ExpiryDate;
                                PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] [{licenseCount}] licenses found in IPA");
                            }
                            else
                            {
                                PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] No license records found. 0 licenses will be added.");
                                // With zero records, the count and expiry date in the context are
                                // left unchanged.
                                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_IPA_LICENSES, $"[0] license records found in IPA.");

                            }

                        }
                        else
                        {
                            PrilaRiaLogger.Instance.log.Error($"[IPALicenseAggregator] Error fetching license records from the IPA. IPA license calculation will be skipped.");
                        }
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error($"[IPALicenseAggregator] Error fetching access token from the IPA. IPA license calculation will be skipped.");
                    }
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information($"[IPALicenseAggregator] NSS credentials not set. IPA license calculation will be skipped.");
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[IPALicenseAggregator] Exception occured when calulating IPA licenses.");
                if (ex.InnerException != null)
                    PrilaRiaLogger.Instance.log.Error(ex, $"[IPALicenseAggregator] Inner Exception");
                // Replaces any earlier summary for this source; the count stays unchanged unless
                // the addition above had already run.
                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_IPA_LICENSES, $"Error occured when fetching IPA licenses. Refer to LMS logs for more details.");
            }

            // Sits outside the try, so the chain continues whatever happened above; the last link
            // has no next aggregator and stops here.
            if (_nextAggregator != null)
                _nextAggregator.Calculate(licContext);//Invoke the next license aggregator to the chain .
        }
    }
}
