/*
 * Issues per-table SAS credentials for Azure Table storage from one lazily created shared
 * instance. Building that instance posts the function app name to an HTTP-triggered Azure Function
 * and caches the returned table-name-to-token pairs in a dictionary. GetAzureTableSasCreds reads
 * that cache and refetches it when it is empty or a refresh is forced. AccountURL and
 * UseTestTablesForLicense read an environment variable on every call, so the production and test
 * accounts can be switched while the process runs.
 */
using Microsoft.WindowsAzure.Storage.Auth;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace AzureTSProviderLib
{
    public class AzStorageCredFactory
    {
        /// <summary>
        /// Marked volatile so the unlocked null check in Instance sees a fully constructed object
        /// once another thread has published it.
        /// </summary>
        private static volatile AzStorageCredFactory instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// Maps table name to SAS token, holding exactly what the token server returned; it is
        /// emptied whenever a fetch fails.
        /// </summary>
        private Dictionary<string, string> _sasTokens;

        public string AccountURL
        {
            get
            {
                string url = string.Format(_urlPlaceHolder, _prodAccountName);

                if (UseTestTablesForLicense())
                    url = string.Format(_urlPlaceHolder, _testAccountName);

                return url;
            }
        }

        private string _prodAccountName = "sampleaccount";
        private string _testAccountName = "sampleaccounttest";
        private string _urlPlaceHolder = "https://{0}.table.core.windows.net";
        private string _funcAppName = "samplefunctions";
        private string _httpTriggerFunc = "SASHttpTrigger";
        /// <summary>
        /// Read once when the singleton is built and sent as the code query parameter on every
        /// token request.
        /// </summary>
        private string _funcAppCode = Environment.GetEnvironmentVariable("GFC_FUNC_APP_CODE");

        public string TestTableConnectionString { get; private set; } = Environment.GetEnvironmentVariable("GFC_TEST_TABLE_CONNECTION_STRING");

        private string _testTableEnvVarKey = "GFC_LICENSE_INV";
        private string _testTableEnvVarValue = "USE_TEST_TABLES";

        /// <summary>
        /// The first token fetch runs here, so a failure escapes from Instance and leaves instance
        /// null, which makes the next access try again.
        /// </summary>
        AzStorageCredFactory()
        {
            _sasTokens = new Dictionary<string, string>();
            FetchSASTokenFromFuncApp();
        }

        public static AzStorageCredFactory Instance
        {
            get
            {
                // The second check inside the lock stops two threads that both saw null from each
                // creating an instance and fetching tokens twice.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new AzStorageCredFactory();
                    }
                }

                return instance;
            }
        }

        private void FetchSASTokenFromFuncApp()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string funcAppURL = string.Format("https://{0}.azurewebsites.net/", _funcAppName);
                    client.BaseAddress = new Uri(funcAppURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = null;
                    // For example this becomes "api/SASHttpTrigger?code=<value of
                    // GFC_FUNC_APP_CODE>" relative to the base address.
                    string urlParameters = string.Format("api/{0}?code={1}", _httpTriggerFunc, _funcAppCode);

                    // Blocks on the asynchronous post; the body is the function app name
                    // serialized as JSON.
                    response = client.PostAsJsonAsync(urlParameters, _funcAppName).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        _sasTokens.Clear();

                        // The response must be a JSON array of strings, each shaped
                        // "tablename|token".
                        string[] data = response.Content.ReadAsAsync<string[]>().Result;

                        foreach (var item in data)
                        {
                            string[] splitItem = item.Split('|');

                            // The text before the first '|' becomes the key and the text after it
                            // becomes the token; a duplicate key or an item with no '|' throws
                            // here, and the catch block then empties the cache.
                            _sasTokens.Add(splitItem[0], splitItem[1]);
                        }
                    }
                    else
                    {
                        string errorMsg = string.Format("Status Code: {0} Reason: {1}", response.StatusCode, response.ReasonPhrase);
                        throw new Exception("[Credential Factory] Could not connect to Authorization Token Server.", new Exception(errorMsg));
                    }
                }
            }
            catch (Exception ex)
            {
                // Leaves the cache empty after any failure, including a non-success status, so the
                // next credential request triggers a new fetch.
                _sasTokens.Clear();
                throw ex;
            }
        }

        /// <summary>
        /// Refetches when the cache is empty or forceRefresh is set, then looks up the lowercased
        /// name. For example, "Licenses" matches only a key "licenses", so server keys must be
        /// lowercase to be found.
        /// </summary>
        public StorageCredentials GetAzureTableSasCreds(string tableName, bool forceRefresh = false)
        {
            string sasToken = string.Empty;

            if (_sasTokens.Count == 0 || forceRefresh)
                FetchSASTokenFromFuncApp();

            if (_sasTokens.ContainsKey(tableName.ToLower()))
                sasToken = _sasTokens[tableName.ToLower()];
            else
                throw new Exception("[Credential Factory] The authorization token is missing for table [" + tableName + "].");

            return new StorageCredentials(sasToken);
        }

        public bool UseTestTablesForLicense()
        {
            var useTestTables = System.Environment.GetEnvironmentVariable(_testTableEnvVarKey);

            // The comparison is exact and case-sensitive, so only "USE_TEST_TABLES" turns test
            // mode on, and an unset variable leaves it off.
            if (useTestTables != null && useTestTables.Equals(_testTableEnvVarValue))
                return true;

            return false;
        }
    }
}
