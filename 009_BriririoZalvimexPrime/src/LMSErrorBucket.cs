/*
 * Translates error code strings returned by the License Manager Server into user-facing messages;
 * the GaldaLor client calls it before throwing LMSCustomException.
 */
using System;







namespace Briririo.Zalvimex.Prime
{
    public static class LMSErrorBucket
    {
        /// <summary>
        /// Matching is exact and case-sensitive on the whole code, so a code with different casing
        /// or extra whitespace falls to the default message.
        /// </summary>
        public static string getErrorString(string ErrorCode)
        {
            string error = null;

            // A null code is allowed in a C# string switch and matches no case, so it also reaches
            // the default branch. GetLMSNSSCredentials relies on this for its generic failure.
            switch (ErrorCode)
            {
                case "ERROR_LMS_UNREACHABLE":
                    error = "Unable to contact the License Manager Server. Check if the IP/HostName is correct and reachable.";
                    break;
                case "ERROR_CUSTOMER_ALREADY_REGISTERED":
                    error = "The customer is already registered with LMS.";
                    break;
                case "ERROR_LMS_ALREADY_REGISTERED":
                    error = "The LMS has already been registered for a customer.";
                    break;
                case "ERROR_INVALID_CUSTOMER_ID":
                    error = "Invalid custormer ID. Please check the customer ID.";
                    break;
                case "EXCEPTION_STORAGE_EXCEPTION":
                    error = "Exception occured while connecting to the storage when retrieving LMS information.";
                    break;
                case "ERROR_NSS_CREDS_ALREADY_REGISTERED":
                    error = "NSS credentials already registered with LMS.";
                    break;
                case "ERROR_LMS_INVALID_MODE":
                    error = "NSS registration mode invalid.";
                    break;
                case "ERROR_LMS_IDENTIFIER_MISSING":
                    error = "LMS identifier missing.";
                    break;
                case "ERROR_LMS_NOT_REGISTERED":
                    error = "LMS not registered.";
                    break;
                case "ERROR_PERSIST_NSS_CREDS":
                    error = "Exception occured when persisting NSS credentials.";
                    break;
                case "EXCEPTION_GALDALOR_NSS_CREDS":
                    error = "Exception occured when registering NSS credentials.";
                    break;
                // Every unrecognized code gets this one message, so the original code does not
                // reach the caller.
                default:
                    error = "Unknown error occured. Please check License Manager Server logs for more details.";
                    break;
            }
            return error;
        }
    }
}
