/*
 * Keeps a file-based copy of each fetched Zuora subscription so licenses can still be counted when
 * the token request fails. SetOfflineZuoraLicense writes the raw JSON and a .sig file next to it.
 * GetOfflineZuoraLicense reads both, recomputes the signature and deserializes only when they
 * match. The signature is the SHA-256 hex digest of the JSON after each character is XORed with
 * the text's length. Both operations do nothing when configuration disables offline storage.
 */
using LMServerService.Models;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using LMServerService.Logger;
using LMServerService.LMSCacher;
using Newtonsoft.Json.Linq;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora
{
    public class ZuoraOfflineLicenseAggregator
    {
        /// <summary>
        /// When true, SetOfflineZuoraLicense returns at once and GetOfflineZuoraLicense returns
        /// null.
        /// </summary>
        private bool _skipOffline = false;
        private string _baseFolder = string.Empty;
        private string _inventoryFolder = "OfflineInventory";
        private string _offlineZuoraFolder = "Zuora";

        /// <summary>
        /// Reads the storage switches once, here. DisableFileStorage set to "true" turns offline
        /// storage off, unless DisableAzureStorage is also "true", which leaves it on. The folders
        /// are created whatever the switches say.
        /// </summary>
        public ZuoraOfflineLicenseAggregator() 
        {
            bool skipOffline = false;
            bool useAzureStorage = false;
            string disableAzureStorage = ConfigurationManager.AppSettings["DisableAzureStorage"];
            if (!String.IsNullOrWhiteSpace(disableAzureStorage) && disableAzureStorage.ToLower().Equals("true")) {
                useAzureStorage = true;
            }

            string disableFileStorage = ConfigurationManager.AppSettings["DisableFileStorage"];
            if (!useAzureStorage && !String.IsNullOrWhiteSpace(disableFileStorage) && disableFileStorage.ToLower().Equals("true"))
            {
                skipOffline = true;
            }

            if (skipOffline) 
            {
                _skipOffline = true;
            }

            // Files live in OfflineInventory\Zuora under the application base directory, named by
            // subscription number, each with a matching .sig file.
            _baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (!Directory.Exists(_baseFolder + @"\" + _inventoryFolder))
            {
                Directory.CreateDirectory(_baseFolder + @"\" + _inventoryFolder);
            }

            if (!Directory.Exists(_baseFolder + @"\" + _inventoryFolder + @"\" + _offlineZuoraFolder))
            {
                Directory.CreateDirectory(_baseFolder + @"\" + _inventoryFolder + @"\" + _offlineZuoraFolder);
            }
        }

        /// <summary>
        /// XORs each UTF-16 char with key, and applying it twice with the same key restores the
        /// input. For example, key 3 turns 'a' (0x61) into 'b' (0x62).
        /// </summary>
        string DuplexCrypt(string subscriptionRecord, int key)
        {
            StringBuilder ipString = new StringBuilder(subscriptionRecord);
            StringBuilder opString = new StringBuilder(subscriptionRecord.Length);
            char op;
            for (int i = 0; i < subscriptionRecord.Length; i++)
            {
                op = ipString[i];
                op = (char)(op ^ key);
                opString.Append(op);
            }

            return opString.ToString();
        }

        /// <summary>
        /// Uses the text's own length as the XOR key, then hashes the UTF-8 bytes with SHA-256 into
        /// 64 uppercase hex digits. An edited file therefore no longer matches its stored
        /// signature.
        /// </summary>
        string GetMD5ForSubscriptionRecord(string subscriptionRecord)
        {
            string encryptedContent = DuplexCrypt(subscriptionRecord, subscriptionRecord.Length);
            string sig = string.Empty;

            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] sourceBytes = Encoding.UTF8.GetBytes(encryptedContent);
                sig = string.Concat(Array.ConvertAll(sha256Hash.ComputeHash(sourceBytes), h => h.ToString("X2")));
            }
            return sig;
        }

        /// <summary>
        /// Overwrites both files for this subscription, writing the signature first. If the content
        /// write then fails, the old content sits beside the new signature and a later read rejects
        /// it unless the content is unchanged. Exceptions are logged and not rethrown.
        /// </summary>
        public void SetOfflineZuoraLicense(string subscriptionNo, string subscriptionRecord)
        {
            if (_skipOffline)
            {
                PrilaRiaLogger.Instance.log.Information("[ZuoraOfflineLicenseAggregator] Skip offline mode enabled!");
                return;
            }

            try
            {
                // The subscription number is used directly as the file name.
                string subscriptionLicenseFilePath = _baseFolder + @"\" + _inventoryFolder + @"\" + _offlineZuoraFolder + @"\" + subscriptionNo;

                string sig = GetMD5ForSubscriptionRecord(subscriptionRecord);

                StreamWriter sigFileStream = new StreamWriter(subscriptionLicenseFilePath + ".sig", false, Encoding.ASCII);
                sigFileStream.Write(sig);
                sigFileStream.Close();

                PrilaRiaLogger.Instance.log.Information("[ZuoraOfflineLicenseAggregator] Setting offline zuora license to path: [{0}]", subscriptionLicenseFilePath);

                StreamWriter subscriptionStream = new StreamWriter(subscriptionLicenseFilePath, false, Encoding.ASCII);
                subscriptionStream.Write(subscriptionRecord);
                subscriptionStream.Close();

                PrilaRiaLogger.Instance.log.Information("[ZuoraOfflineLicenseAggregator] Offline license set successfully.");

            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[ZuoraOfflineLicenseAggregator] Error saving the Zuora license to a file.");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, $"[ZuoraOfflineLicenseAggregator] Inner Exception");
                }
            }
        }
        /// <summary>
        /// Returns null when storage is disabled, when either file is missing or unreadable (the
        /// catch logs it), or when the recomputed signature differs from the stored one.
        /// </summary>
        public SubscriptionRecord GetOfflineZuoraLicense(string subscriptionNo)
        {
            if (_skipOffline)
            {
                PrilaRiaLogger.Instance.log.Information("[ZuoraOfflineLicenseAggregator] Skip offline mode enabled!");
                return null;
            }

            SubscriptionRecord subscription = null;
            try
            {
                string subscriptionLicenseFilePath = _baseFolder + @"\" + _inventoryFolder + @"\" + _offlineZuoraFolder + @"\" + subscriptionNo;
                PrilaRiaLogger.Instance.log.Debug("[ZuoraOfflineLicenseAggregator] License File Path: {0}", subscriptionLicenseFilePath);
                StreamReader file = new StreamReader(subscriptionLicenseFilePath);
                string subscriptionContent = file.ReadToEnd();
                file.Close();

                // The .sig file must hold exactly the digest: the comparison below is exact and
                // case-sensitive, so even a trailing newline makes it fail.
                StreamReader sigFile = new StreamReader(subscriptionLicenseFilePath + ".sig");
                string contentSig = sigFile.ReadToEnd();
                sigFile.Close();

                //1. Calculate the signature for text content
                string calulatedSig = GetMD5ForSubscriptionRecord(subscriptionContent);
                //2. Compare the calculated signature with the one in the file
                if (!contentSig.Equals(calulatedSig)) {
                    PrilaRiaLogger.Instance.log.Error("[ZuoraOfflineLicenseAggregator] Zuora license file tampered with. Subscription #{0} will not be considered.", subscriptionNo);
                    return null;
                }
                // Reached only when the signatures match. The JSON is parsed with
                // NullValueHandling.Ignore, as on the online path.
                subscription = JsonConvert.DeserializeObject<SubscriptionRecord>(subscriptionContent, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                PrilaRiaLogger.Instance.log.Debug("[ZuoraOfflineLicenseAggregator] Offline license found and validated.", subscriptionLicenseFilePath);
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex, $"[ZuoraOfflineLicenseAggregator] Error getting zuora license information.");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, $"[ZuoraOfflineLicenseAggregator] Inner Exception");
                }
            }

            return subscription;
        }
    }
}
