/*
 * Sends configuration to a License Manager Server at a host the caller supplies, and reads it back
 * over HTTPS under the /lms path. Each Add/Set method serializes its parameter object to JSON with
 * Newtonsoft and posts it through HTTPWebHelper, which reports failure through an out error code.
 * A non-null code becomes an LMSCustomException. Each Get method issues a GET on the shared static
 * HttpClient to the same route its setter posts to, and deserializes the body on a success status.
 * Instances hold no state of their own, because both fields are static.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime.Models;
using Newtonsoft.Json;
using System.Net;
using Briririo.Zalvimex.Prime.GaldaLorLMSConfig;

namespace Briririo.Zalvimex.Prime
{
    public class GaldaLorLMSPSClient : IGaldaLorLMSPSClient
    {
        /// <summary>
        /// The host argument fills the {0} placeholder, and each method then adds its API route
        /// after /lms.
        /// </summary>
        private static string baseURL = @"https://{0}/lms";
        /// <summary>
        /// One HttpClient is shared by every instance, and in this class only the Get methods use
        /// it; the posting methods go through HTTPWebHelper instead.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public GaldaLorLMSPSClient()
        {
        }

        /// <summary>
        /// Registers the server configuration. It returns true when the helper reports no error
        /// code and throws otherwise, so false is never returned.
        /// </summary>
        public bool AddLMSConfigInfo(string IPAddress, GaldaLorLMSRegInfoParams regParams)
        {
            bool success = false;
            string ErrorCode = null;

            try
            {
                // The route is appended before formatting, so {0} is still in the string when the
                // host is substituted. The Get methods format first and append afterwards, which
                // gives the same URL.
                string url = string.Format(GaldaLorLMSPSClient.baseURL + "/api/v1/config/galdalor/register", IPAddress);
                string postData = JsonConvert.SerializeObject(regParams);

                // A null error code is the only success signal checked; no response body is read
                // here.
                HTTPWebHelper.ExecuteHttpWebRequest(url, postData, out ErrorCode);

                if (ErrorCode != null)
                {
                    // The server's code is turned into readable text, and codes LMSErrorBucket
                    // does not list produce its generic unknown-error message.
                    throw new LMSCustomException(LMSErrorBucket.getErrorString(ErrorCode));
                }

                success = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Reads the registration back from the route AddLMSConfigInfo posts to. A non-success
        /// status yields null rather than an exception, while exceptions from the request are
        /// rethrown.
        /// </summary>
        public async Task<GaldaLorLMSRegInfoParams> GetLMSConfigInfo(string IPAddress)
        {
            GaldaLorLMSRegInfoParams regInfoParams = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL, IPAddress);
                HttpResponseMessage response = await client.GetAsync(url + "/api/v1/config/galdalor/register");

                if (response.IsSuccessStatusCode)
                    regInfoParams = JsonConvert.DeserializeObject<GaldaLorLMSRegInfoParams>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                throw e;
            }

            return regInfoParams;
        }

        /// <summary>
        /// Follows the same post-and-check sequence as AddLMSConfigInfo, against the connectinfo
        /// route.
        /// </summary>
        public bool AddLMSConnectionInfo(string IPAddress, GaldaLorConnectionInfoParams regParams)
        {
            bool success = false;
            string ErrorCode = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL + "/api/v1/config/galdalor/connectinfo", IPAddress);
                string postData = JsonConvert.SerializeObject(regParams);

                HTTPWebHelper.ExecuteHttpWebRequest(url, postData, out ErrorCode);

                if (ErrorCode != null)
                {
                    throw new LMSCustomException(LMSErrorBucket.getErrorString(ErrorCode));
                }

                success = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Returns null on a non-success status, like GetLMSConfigInfo.
        /// </summary>
        public async Task<GaldaLorConnectionInfoParams> GetLMSConnectionInfo(string IPAddress)
        {
            GaldaLorConnectionInfoParams InfoParams = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL, IPAddress);
                HttpResponseMessage response = await client.GetAsync(url + "/api/v1/config/galdalor/connectinfo");

                if (response.IsSuccessStatusCode)
                    InfoParams = JsonConvert.DeserializeObject<GaldaLorConnectionInfoParams>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                throw e;
            }

            return InfoParams;
        }

        /// <summary>
        /// Posts NSS credentials, with the same error handling as AddLMSConfigInfo.
        /// </summary>
        public bool SetLMSNSSCredentials(string IPAddress, GaldaLorNSSCredentials regParams)
        {
            bool success = false;
            string ErrorCode = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL + "/api/v1/config/galdalor/nsscreds", IPAddress);
                string postData = JsonConvert.SerializeObject(regParams);

                HTTPWebHelper.ExecuteHttpWebRequest(url, postData, out ErrorCode);

                if (ErrorCode != null)
                {
                    throw new LMSCustomException(LMSErrorBucket.getErrorString(ErrorCode));
                }

                success = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Unlike the other getters, this never returns null: a non-success status leaves the
        /// result unset and the check below throws.
        /// </summary>
        public async Task<GaldaLorNSSCredentials> GetLMSNSSCredentials(string IPAddress)
        {
            GaldaLorNSSCredentials nssInfoParams = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL, IPAddress);
                HttpResponseMessage response = await client.GetAsync(url + "/api/v1/config/galdalor/nsscreds");

                if (response.IsSuccessStatusCode)
                {
                    // The whole body becomes the username as raw text; it is not deserialized, and
                    // no other field of the result is filled.
                    string username = await response.Content.ReadAsStringAsync();
                    nssInfoParams = new GaldaLorNSSCredentials() { username = username};
                }
            }
            catch (Exception e)
            {
                // An exception carrying an inner exception is reported with the unreachable-server
                // message, and the cause is kept as the inner exception. Other exceptions are
                // rethrown as they are.
                if (e.InnerException != null)
                    throw new LMSCustomException(LMSErrorBucket.getErrorString("ERROR_LMS_UNREACHABLE"), e.InnerException);
                else
                    throw e;
            }

            if (nssInfoParams == null)
            {
                // Passing null selects the default case in LMSErrorBucket, so the message is the
                // generic unknown-error text. This throw is outside the try, so it is not
                // rewrapped.
                throw new LMSCustomException(LMSErrorBucket.getErrorString(null));
            }

            return nssInfoParams;
        }

        /// <summary>
        /// Reads the license summary and returns null on a non-success status.
        /// </summary>
        public async Task<LicenseInfoSummary> GetLMSLicenseInfo(string IPAddress)
        {
            LicenseInfoSummary licenseInfoSummary = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL, IPAddress);
                HttpResponseMessage response = await client.GetAsync(url + "/api/v1/license");

                if (response.IsSuccessStatusCode)
                {
                    licenseInfoSummary = JsonConvert.DeserializeObject<LicenseInfoSummary>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return licenseInfoSummary;
        }

        /// <summary>
        /// Posts advanced settings to the general config save route rather than a galdalor route.
        /// Like the other setters, it returns true or throws.
        /// </summary>
        public bool EnableAndUpdatetProxyIP(string IPAddress, AdvancedSettingsParams settingsParams)
        {
            bool success = false;
            string ErrorCode = null;

            try
            {
                string url = string.Format(GaldaLorLMSPSClient.baseURL + "/api/v1/config/save", IPAddress);
                string postData = JsonConvert.SerializeObject(settingsParams);

                HTTPWebHelper.ExecuteHttpWebRequest(url, postData, out ErrorCode);

                if (ErrorCode != null)
                {
                    throw new LMSCustomException(LMSErrorBucket.getErrorString(ErrorCode));
                }

                success = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Posts the subscription parameters. Unlike the other setters, the failure the caller sees
        /// is a plain Exception whose message is the raw server error code, not the LMSErrorBucket
        /// text.
        /// </summary>
        public bool SetGFCLicenseInformation(string ipAddress, GaldaLorZuoraSubscription gFCLicenseParams)
        {
            bool success = false;
            string strErrorCode = null;

            try
            {
                string strUrl = string.Format(GaldaLorLMSPSClient.baseURL + "/api/v1/config/galdalor/zuorasub", ipAddress);
                string strPostData = JsonConvert.SerializeObject(gFCLicenseParams);

                HTTPWebHelper.ExecuteHttpWebRequest(strUrl, strPostData, out strErrorCode);

                if (strErrorCode != null)
                {
                    throw new LMSCustomException(strErrorCode);
                }

                success = true;
            }
            catch (LMSCustomException)
            {
                // The LMSCustomException built from the raw code is caught here and replaced by a
                // plain Exception carrying the same code string.
                throw new Exception(strErrorCode);
            }
            catch (Exception e)
            {

                throw e;
            }

            return success;
        }
    }
}
