/*
 * Serves the service's configuration web pages and the HTTP endpoints that register, inspect and
 * de-register this LMS. Static pages are read from embedded resources by GetStreamContent and
 * returned by Get, with their ~/ links rebased on the virtual path root. The Azure licence POST
 * fills one static AzureLicenseConfigWf and runs its BYOL or PAYG workflow. The progress GET reads
 * ProgressVal and ProgressMsg from that same instance, so callers see whatever that shared
 * workflow last reported. The on-prem and most GaldaLor endpoints key off
 * LicenseMgrService.LicenseManagerGUID and an LMSMasterEntity row in "lmsMaster", and failures
 * come back as 400 responses whose body is an error-code string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using System.Web.Http;
using LMServerService.Controllers.V1;
using LMServerService.Helpers;
using LMServerService.LMSCacher;
using LMServerService.LMSWorkflow;
using LMServerService.Logger;
using LMServerService.Models;
using LMServerService.Routing;
using LMServerService.StorageProvider;
using Newtonsoft.Json;

namespace LMServerService.Controllers.V1
{
    /// <summary>
    /// All action routes below are relative to this prefix, and actions declared with Route("")
    /// answer at the prefix itself, so several of them differ only by HTTP verb or body type.
    /// </summary>
    [ApiVersion1RoutePrefix("config")]
    public class ConfigController : ApiController
    {
        /// <summary>
        /// Manifest resource names are the default namespace followed by the folder path joined
        /// with dots. The {0} slot receives a name that already starts with a dot, so ".index.html"
        /// becomes "LMServerService.Pages.index.html".
        /// </summary>
        private const string ResourcePath = "LMServerService.Pages{0}";
        public static int value = 0;
        private static AzureLicenseConfigWf _azLicCnfWf = new AzureLicenseConfigWf();

        /// <summary>
        /// Loads the specified page from the embedded resources.
        /// </summary>
        /// <param name="folderAndFileInProjectPath">Specifies the file in the Pages folder to be loaded.<example>\text.txt</example></param>
        /// <returns>The content of the resource, or an empty string if it is not found.</returns>
        private static string GetStreamContent(string folderAndFileInProjectPath)
        {
            // Resources are looked up in the assembly that contains this controller, so pages must
            // be compiled into it as embedded resources.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resource = string.Format(ResourcePath, folderAndFileInProjectPath);
            // GetManifestResourceStream returns null when no resource has exactly this name, and
            // that null is how a missing page is detected.
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream != null)
                {
                    // The whole resource is read into one string. StreamReader assumes UTF-8
                    // unless the resource starts with a byte order mark.
                    return new StreamReader(stream).ReadToEnd();
                }
            }

            // An empty string is the signal Get uses to fall back to the not-found page. A
            // resource that exists but has no content looks the same to the caller.
            return string.Empty;
        }

        #region basic_licensing
        // GET /api/v1/config/{configPage}
        [Route("{configPage}", Name = "GetConfigUIRoute")]
        public HttpResponseMessage Get()
        {
            // VirtualPathRoot is "/" when the service is hosted at the root. The branch further
            // down relies on any other value having no trailing slash.
            string baseUrl = Request.GetRequestContext().VirtualPathRoot;

            string uriPath = Request.RequestUri.PathAndQuery;
            var lastOccurrenceOfSeparator = uriPath.LastIndexOf("/", StringComparison.Ordinal);
            // Only the last path segment is kept. It is lower-cased, and its leading slash becomes
            // a dot, so "/api/v1/config/Index.html" becomes ".index.html". Earlier segments are
            // discarded, so only files that sit directly in the Pages folder can be served.
            // PathAndQuery also includes any query string, and that text stays on the name.
            string resourceFileName = uriPath.Substring(lastOccurrenceOfSeparator).ToLower().Replace("/", ".");
            // MimeMapping chooses the type from the file extension and falls back to
            // application/octet-stream for an extension it does not know.
            string mimeType = MimeMapping.GetMimeMapping(resourceFileName);
            string page = GetStreamContent(resourceFileName);

            //Return default html if file resource is not found
            if (string.IsNullOrWhiteSpace(page))
            {
                // The fallback page still goes out with the default 200 status, because the
                // response status is never set.
                mimeType = MimeMapping.GetMimeMapping(".NotFound.html");
                page = GetStreamContent(".NotFound.html");
            }

            //<img src="~/images/some_image.png" id="imgLogo" />
            if (baseUrl != "/")
            {
                // When the service is hosted under a virtual directory, e.g. baseUrl "/lms",
                // "~/images/logo.png" becomes "/lms/images/logo.png".
                page = page.Replace("~/", $"{baseUrl}/");
            }
            else
            {
                // At the root, baseUrl is "/", so "~/images/logo.png" becomes "/images/logo.png"
                // without a doubled slash.
                page = page.Replace("~/", baseUrl);
            }

            var response = new HttpResponseMessage();
            response.Content = new StringContent(page);
            // This replaces the text/plain header that StringContent sets by default. The new
            // header has no charset parameter, even though the body is still UTF-8 encoded.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            return response;
        }

        // GET api/v1/config
        [Route("", Name = "GetConfigUpdateRoute")]
        public Models.UpdateProgress Get([FromUri]string jobId) //UpdateProgress
        {
            // Both values come from the static workflow instance, so every caller gets the same
            // progress, whatever jobId they pass.
            return new Models.UpdateProgress
                   {
                       ProgressValue = _azLicCnfWf.ProgressVal,
                       ProgressMsg = _azLicCnfWf.ProgressMsg
                   };
        }

        //POST api/v1/config
        [Route("", Name = "PostConfigAzureRegistration")]
        public IHttpActionResult Post([FromBody] AzureLicenseConfigParams data)
        {
			// Any exception thrown by validation or by either workflow ends in the catch below as
			// a 400 with EXCEPTION_AZURE_LICENSE_CONFIG.
			try
            {
                // Checks to see if the customer id, vmname, storageaccountname, storageaccountpassword, subscriptionid, resourcegroup and licensetype are not null
                if (data != null)
				{
                    // Fields are checked in this order, and the first empty one decides the error
                    // code. For example, a body with licensetype set but customerid empty returns
                    // ERROR_INVALID_CUSTOMER_ID, even if vmname is empty too.
                    if (string.IsNullOrEmpty(data.licensetype))
                    {
                        return BadRequest("ERROR_INVALID_LICENSE_TYPE");
                    }

                    if (string.IsNullOrEmpty(data.customerid))
                    {
                        return BadRequest("ERROR_INVALID_CUSTOMER_ID");
                    }

                    if (string.IsNullOrEmpty(data.rgpname))
                    {
                        // rgpname is the field copied into ResourceGroup further down, although
                        // its error code names the customer.
                        return BadRequest("ERROR_INVALID_CUSTOMER_NAME");
                    }

                    if (string.IsNullOrEmpty(data.subid))
                    {
                        return BadRequest("ERROR_INVALID_SUBSCRIPTION_ID");
                    }

                    if (string.IsNullOrEmpty(data.username))
                    {
                        return BadRequest("ERROR_INVALID_USER_NAME");
                    }

                    if (string.IsNullOrEmpty(data.userpwd))
                    {
                        return BadRequest("ERROR_INVALID_PASSWORD");
                    }

                    if (string.IsNullOrEmpty(data.vmname))
                    {
                        return BadRequest("ERROR_INVALID_VMNAME");
                    }

                    if (string.IsNullOrEmpty(data.licensetype))
                    {
                        return BadRequest("ERROR_INVALID_LICENSETYPE");
                    }
                }
                else
                {
                    // data is null when the request has no body or when Web API could not bind the
                    // body to AzureLicenseConfigParams. This case is written both to the rolling
                    // log and to the Windows event log.
                    PrilaRiaLogger.Instance.log.Error("[Parameter Validation]Invalid License Configuration parameters.");
                    Program.EventLogger.WriteToLog("[Parameter Validation]Invalid License Configuration parameters.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                    return BadRequest("ERROR_NULL_CONFIG_PARAMS");
                }

                //The call to the Adapter class will contain the data to pass, the customerid, vmname, username and userpwd
                _azLicCnfWf.CustomerId = data.customerid;
                // These assignments change the shared static workflow before it runs. A later POST
                // replaces them for every caller.
                _azLicCnfWf.VmName = data.vmname;
                // The request's username and userpwd fill the workflow's storage account name and
                // password.
                _azLicCnfWf.StorageAccountName = data.username;
                _azLicCnfWf.StorageAccountPassword = data.userpwd;
                _azLicCnfWf.SubscriptionId = data.subid;
                _azLicCnfWf.ResourceGroup = data.rgpname;
                // licensetype is compared after ToLower. "BYOL" or "Byol" runs the BYOL workflow,
                // and every other non-empty value, e.g. "payg" or "trial", runs the PAYG workflow.
                _azLicCnfWf.LicenseType = data.licensetype;

                //
                // Execute the BYOL or PAYG workflow based on the licensetype property. 
                // Note that this data parameter is different than the one used for uploading the License file
                // This contains the related customer details referenced in the portal's ui.
                if (data.licensetype.ToLower() == "byol")
                {
                    //Execute the workflow
                    _azLicCnfWf.Execute_BYOL_WorkFlow();
                }
                else
                {
                    //Execute the workflow
                    _azLicCnfWf.Execute_PAYG_WorkFlow();
                }
            }
			catch (Exception e)
            {
                //Log the errors in the error logs
                string msg = string.Format($"[Exception] Failed to execute the license registration workflow\n\nError Description\n" + e.Message);
                //Continue onto the exception handling
                PrilaRiaLogger.Instance.log.Error(msg);
                // The full exception goes to the verbose level only, while the error level above
                // gets just the message.
                PrilaRiaLogger.Instance.log.Verbose(e, $"Stack Trace:");
                if (e.InnerException != null)
                {
                    // Only one level of inner exception is logged. Deeper nested causes are not
                    // written.
                    PrilaRiaLogger.Instance.log.Verbose(e.InnerException, $"Stack Trace:");
                }

                //Write the error to the event log
                Program.EventLogger.WriteToLog(msg, EventLogEntryType.Error, EventLoggerLib.CategoryType.Service, EventLoggerLib.EventIdType.AzureLicenseConfig);

                //Return 400 with error code EXCEPTION_AZURE_LICENSE_CONFIG
                return BadRequest("EXCEPTION_AZURE_LICENSE_CONFIG");
            }
            // This point is reached only after the chosen workflow method has returned without
            // throwing, so a 200 means that call completed.
            return Ok();
        }
        #endregion

        #region on_premise_lms
        /// <summary>
        /// Registers this machine as the LMS for a customer by inserting an LMSMasterEntity into
        /// "lmsMaster". It first requires a custid, a known LMS GUID, no existing row for either
        /// the customer or this LMS, and a matching customer row in "licenseMaster".
        /// </summary>
        [Route("onprem", Name = "PostLMSRegistrationRoute")]
        public IHttpActionResult Post([FromBody] OnPremLmsRegistrationParams data)
        {
            try
            {
                if (data != null)
                {
                    // Only custid is required. An empty string and a missing value both give
                    // ERROR_INVALID_CUSTOMER_ID.
                    if (string.IsNullOrEmpty(data.custid))
                    {
                        return BadRequest("ERROR_INVALID_CUSTOMER_ID");
                    }
                }
                else
                {
                    Program.EventLogger.WriteToLog("[Parameter Validation]Invalid LMS Registration parameters.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Invalid LMS Registration parameters.");
                    return BadRequest("ERROR_NULL_REG_PARAMS");
                }

                // custid is logged before any further check, so rejected requests still leave this
                // line in the log.
                PrilaRiaLogger.Instance.log.Information("[OnPrem LMS Registration] Received a LMS registration request for Cutomer[{0}]", data.custid);

                // Without an LMS GUID there is no key for the new row, so registration stops with
                // ERROR_LMS_IDENTIFIER_MISSING.
                var lmsGUID = LicenseMgrService.LicenseManagerGUID;
                if (String.IsNullOrWhiteSpace(lmsGUID))
                {
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] LMS identifier missing! Registration process cannot be completed. ");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                var sph = new StorageProviderHandler("lmsMaster", false);
                // Every LMS row is loaded so that the two uniqueness checks below can run in
                // memory against the full list.
                var lmsList = sph.GetAll<LMSMasterEntity>(typeof(LMSMasterEntity).Name);

                // A customer may own only one LMS. If any row already carries this CustomerID, the
                // request fails here, before this LMS's own row is looked at.
                if (lmsList.FirstOrDefault(entry => entry.CustomerID == data.custid) != null)
                {
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Mutiple registration request. The customer [{0}] has already been registered with an LMS. ", data.custid);
                    return BadRequest("ERROR_CUSTOMER_ALREADY_REGISTERED");
                }

                // A row whose RowKey equals this LMS's GUID means this server is already
                // registered to some customer.
                var lms = lmsList.FirstOrDefault(entry => entry.RowKey == lmsGUID);
                if (lms != null)
                {
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Mutiple registration request. The LMS has already been registered for a customer.");
                    return BadRequest("ERROR_LMS_ALREADY_REGISTERED");
                }

                var licenseCache = new StorageProviderHandler("licenseMaster", false);
                // The customer must already exist in "licenseMaster", looked up by custid. Its
                // CustomerName is copied into the new row, so the request body never supplies the
                // name.
                var cacheItem = licenseCache.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, data.custid);
                if (cacheItem == null)
                {
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Customer ID [{0}] is not a valid customer entry.", data.custid);
                    return BadRequest("ERROR_INVALID_CUSTOMER_ID");
                }

                // Dns.GetHostName throws SocketException on failure, and the first catch below
                // turns that into EXCEPTION_SOCKET.
                string hostName = Dns.GetHostName();
                string ipAddress = Utilities.GetIpv4Address(hostName);

                // LicenseType is set to the literal "onprem". The GaldaLor endpoints compare this
                // field against the member names of GaldaLorLicenseModes.
                var entity = new LMSMasterEntity(lmsGUID)
                {
                    CustomerID = data.custid,
                    CustomerName = cacheItem.CustomerName,
                    IPAddress = ipAddress,
                    HostName = hostName,
                    LicenseType = "onprem"
                };

                // This insert is the only write in this action. Every check above fails without
                // touching storage.
                sph.Insert(entity);
                PrilaRiaLogger.Instance.log.Information("[OnPrem Registration] LMS registered successfully for customer - [{0}]", data.custid);
            }
            catch (SocketException sockEx)
            {
                // The socket failure is logged with its message first and then with the full
                // exception, followed by one level of inner exception.
                PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Exception while creating socket.Error message - {0}", sockEx.Message);
                PrilaRiaLogger.Instance.log.Error(sockEx, "Socket Exception:");
                if (sockEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(sockEx.InnerException, "Inner Exception:");
                }

                return BadRequest("EXCEPTION_SOCKET");
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException storageEx)
            {
                // Storage failures can come from the GetAll, GetSingle or Insert calls above. All
                // of them map to EXCEPTION_STORAGE_EXCEPTION.
                PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Exception while connecting to the storage when retrieving LMS information. Error details:\n{0}", storageEx.Message);
                PrilaRiaLogger.Instance.log.Error(storageEx, "Storage Exception:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(storageEx.InnerException, "Inner Exception:");
                }

                return BadRequest("EXCEPTION_STORAGE_EXCEPTION");
            }
            catch (Exception ex)
            {
                // data can be null only if the exception was thrown before the null check
                // returned, so "N.A." is logged in that case.
                PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] Exception registering LMS for customer {0}", ((data != null) ? data.custid : "N.A."));
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                return BadRequest("EXCEPTION_ONPREM_LMS_REGISTRATION");
            }

            // The string "{}" is content-negotiated. With the JSON formatter the client receives
            // the quoted string "{}", not an empty object.
            return Ok("{}");
        }

        /// <summary>
        /// End point to register LMS for cloud license models
        /// </summary>
        /// <param name="regParams"></param>
        /// <returns>200 OK if LMS registration is successfull</returns>
        [Route("galdalor/register", Name = "PostGaldaLorLMSRegistrationRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorRegisterLMS([FromBody]GaldaLorLMSRegInfoParams regParams)
        {
            // If the request body is null or the customer ID is invalid, return bad request with detail error msg
            if (regParams == null)
            {
                // A missing or unbindable body is recorded in the event log as well as the rolling
                // log before returning ERROR_NULL_REG_PARAMS.
                Program.EventLogger.WriteToLog($"[GaldaLor MS Registration] The registration parameters provided for registration is empty.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                PrilaRiaLogger.Instance.log.Error($"[GaldaLor MS Registration] The registration parameters provided for registration is empty.");
                return BadRequest("ERROR_NULL_REG_PARAMS");
            }

            // IsNullOrWhiteSpace rejects values such as "   " as well as empty ones. customerName
            // is never checked and is passed on as received.
            if (String.IsNullOrWhiteSpace(regParams.customerId))
            {
                Program.EventLogger.WriteToLog($"[GaldaLor MS Registration] The customer ID provided for registration is empty.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                PrilaRiaLogger.Instance.log.Error($"[GaldaLor MS Registration] The registration parameters cannot be NULL.");
                return BadRequest("ERROR_INVALID_CUSTOMER_ID");
            }

            // If the request body does not contain the license mode, return bad request with detail error msg
            if (String.IsNullOrWhiteSpace(regParams.mode))
            {
                // The mode is only checked for presence here. Whether its value is acceptable is
                // left to the helper's RegisterLMSWithCustomerID.
                Program.EventLogger.WriteToLog($"[GaldaLor MS Registration] The resource mode provided for registration is empty.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                PrilaRiaLogger.Instance.log.Error($"[GaldaLor MS Registration] The resource mode provided for registration is empty.");
                return BadRequest("ERROR_INVALID_RESOURCE_MODE");
            }

            // The validation above sits outside the try, so only the GUID lookup and the helper
            // call can reach the catch blocks.
            try
            {
                // Log the start of the LMS registration request
                PrilaRiaLogger.Instance.log.Information("[GaldaLor MS Registration] Received LMS registration request for customer [{0}] with mode [{1}]", regParams.customerId, regParams.mode);

                // Get the LMS identifier
                var lmsGUID = LicenseMgrService.LicenseManagerGUID;

                // The GUID must exist before the helper is called. The duplicate and customer
                // checks done inline by the on-prem endpoint happen, if at all, inside the helper.
                if (String.IsNullOrWhiteSpace(lmsGUID))
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor MS Registration] LMS identifier missing! Registration process cannot be completed. ");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                // Perform the registration
                GaldaLorCloudHelperMgr.Instance.RegisterLMSWithCustomerID(regParams.customerId, regParams.customerName, regParams.mode);
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // ClientErrorCustomException messages are returned as the 400 body without being
                // logged here, so the helper chooses the error code the client sees.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                // regParams cannot be null here because of the early return above, so the "N.A."
                // branch is never taken in this action.
                PrilaRiaLogger.Instance.log.Error("GaldaLor MS Registration] Exception registering LMS for customer {0}", ((regParams != null) ? regParams.customerId : "N.A."));
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Any other failure, including storage errors, is reported under this one code.
                // Its details are in the log only.
                return BadRequest("EXCEPTION_GALDALOR_AZ_LMS_REGISTRATION");
            }

            // An empty 200 means the helper returned without throwing.
            return Ok();
        }

        /// <summary>
        /// The end point to register the resource ID with LMS
        /// </summary>
        /// <param name="connectParams"></param>
        /// <returns></returns>
        [Route("galdalor/connectinfo", Name = "PostGaldaLorRegisterResourceIdRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorRegisterConnectionInfo([FromBody]GaldaLorConnectionInfoParams connectParams)
        {
            // Attaches connection information to an LMS that is already registered in one of the
            // GaldaLorLicenseModes. Each prerequisite has its own error code.
            try
            {
                // Make sure LMS is registered
                var lmsGuid = LicenseMgrService.LicenseManagerGUID;
                // Unlike the registration endpoint, this check uses IsNullOrEmpty, so a
                // whitespace-only GUID passes here and fails later at the row lookup.
                if (String.IsNullOrEmpty(lmsGuid))
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Resource Register] LMS identifier missing! Connection information cannot be added.");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                // The row is read through CacheProvider rather than StorageProviderHandler, keyed
                // by the entity type name and this LMS's GUID.
                var licenseCache = new CacheProvider("lmsMaster");
                var lmsEntry = licenseCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, lmsGuid);
                if (lmsEntry == null)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Resource Register] LMS not registered! Connection information cannot be added.");
                    return BadRequest("ERROR_LMS_NOT_REGISTERED");
                }

                // Enum.GetNames gives the member names, and Contains makes an exact,
                // case-sensitive match against them. A LicenseType that differs from a member name
                // only in letter case is therefore rejected with ERROR_LMS_INVALID_MODE.
                if (Enum.GetNames(typeof(GaldaLorLicenseModes)).Contains(lmsEntry.LicenseType) == false)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Resource Register] SPN infromation not supported for LMS mode {0}.", lmsEntry.LicenseType);
                    return BadRequest("ERROR_LMS_INVALID_MODE");
                }

                // If the body is missing, connectParams is null, and reading connectionInfo throws
                // a NullReferenceException. The generic catch turns that into
                // EXCEPTION_GALDALOR_RESOURCE_REGISTER.
                GaldaLorCloudHelperMgr.Instance.RegisterConnectionInfo(connectParams.connectionInfo);
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // The helper's client-error message becomes the response body without being
                // logged.
                return BadRequest(ex.Message);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException azureEx)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Resource Register] Exception occured when persisting resource data.");
                PrilaRiaLogger.Instance.log.Error(azureEx, "Storage Exception:");

                // Storage errors from either the cache lookup or the helper map to
                // ERROR_PERSIST_RESOURCE_ID, and the inner exception is not logged.
                return BadRequest("ERROR_PERSIST_RESOURCE_ID");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Resource Register] Exception occured when registering connection information.");
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Remaining failures, including the null-body case above, map to this code.
                return BadRequest("EXCEPTION_GALDALOR_RESOURCE_REGISTER");
            }

            // An empty 200 means the helper stored the connection information without throwing.
            return Ok();
        }

        /// <summary>
        /// Persist the NSS credentials for the resources
        /// </summary>
        /// <param name="creds"></param>
        /// <returns></returns>
        [Route("galdalor/nsscreds", Name = "PostGaldaLorRegisterNSSCredsRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorRegisterNSSCredentials([FromBody]GaldaLorNSSCredentials creds)
        {
            // Follows the same three prerequisite checks as the connection-info endpoint, then
            // hands the whole credentials object to the helper.
            try
            {
                // Make sure LMS is registered
                var lmsGuid = LicenseMgrService.LicenseManagerGUID;
                // A missing GUID is rejected before any storage access.
                if (String.IsNullOrEmpty(lmsGuid))
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Register NSS ] LMS identifier missing! NSS Credentials cannot be added.");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                var licenseCache = new CacheProvider("lmsMaster");
                // The LMS row must exist, which in practice means one of the registration
                // endpoints has already inserted it.
                var lmsEntry = licenseCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, lmsGuid);
                if (lmsEntry == null)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Register NSS] LMS not registered! NSS Credentials cannot be added.");
                    return BadRequest("ERROR_LMS_NOT_REGISTERED");
                }

                // NSS credentials are accepted only for an LMS whose stored LicenseType exactly
                // matches a GaldaLorLicenseModes member name.
                if (Enum.GetNames(typeof(GaldaLorLicenseModes)).Contains(lmsEntry.LicenseType) == false)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Register NSS] NSS registeration not supported for LMS mode {0}.", lmsEntry.LicenseType);
                    return BadRequest("ERROR_LMS_INVALID_MODE");
                }

                // creds is passed on as received. The helper receives it whether or not the body
                // was bound.
                GaldaLorCloudHelperMgr.Instance.RegisterNSSCredentials(creds);
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // The helper's client-error message is returned as the 400 body.
                return BadRequest(ex.Message);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException azureEx)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Register NSS] Exception occured when persisting NSS credentials.");
                PrilaRiaLogger.Instance.log.Error(azureEx, "Storage Exception:");

                // Storage failures map to ERROR_PERSIST_NSS_CREDS and are logged with the
                // exception but no inner exception.
                return BadRequest("ERROR_PERSIST_NSS_CREDS");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Register NSS] Exception occured when registering NSS credentials.");
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Any other failure maps to EXCEPTION_GALDALOR_NSS_CREDS, with up to one inner
                // exception logged.
                return BadRequest("EXCEPTION_GALDALOR_NSS_CREDS");
            }


            // An empty 200 means the helper returned without throwing.
            return Ok();
        }

        /// <summary>
        /// Persists the Zuora subscription details for the customer
        /// </summary>
        /// <param name="subscription"></param>
        /// <returns></returns>
        [Route("galdalor/zuorasub", Name = "PostGaldaLorRegisterZuoraSubRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorRegisterZuoraSubscription([FromBody] GaldaLorZuoraSubscription subscription)
        {
            // Stores a subscription for the registered LMS after the same GUID, row and mode
            // checks as the other GaldaLor endpoints.
            try
            {
                // subscription is read before anything else. A missing body throws a
                // NullReferenceException here, which the generic catch returns as
                // EXCEPTION_GALDALOR_ZUORA_SUB.
                PrilaRiaLogger.Instance.log.Information("[GaldaLor Zuora Sub] Zuora registration request for subscription [{0}] received.", subscription.subscriptionNumber);

                // Make sure LMS is registered
                var lmsGuid = LicenseMgrService.LicenseManagerGUID;
                // A missing GUID is rejected before storage is touched.
                if (String.IsNullOrEmpty(lmsGuid))
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Zuora Sub] LMS identifier missing! Zuora subscription cannot be added.");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                var licenseCache = new CacheProvider("lmsMaster");
                // The LMS row is looked up by entity type name and GUID.
                var lmsEntry = licenseCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, lmsGuid);
                if (lmsEntry == null)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Zuora Sub] LMS not registered! Zuora Subscription cannot be added.");
                    return BadRequest("ERROR_LMS_NOT_REGISTERED");
                }

                // Only LicenseType values that exactly match a GaldaLorLicenseModes member name
                // may store a subscription.
                if (Enum.GetNames(typeof(GaldaLorLicenseModes)).Contains(lmsEntry.LicenseType) == false)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor Zuora Sub] Zuora registeration not supported for LMS mode {0}.", lmsEntry.LicenseType);
                    return BadRequest("ERROR_LMS_INVALID_MODE");
                }

                GaldaLorCloudHelperMgr.Instance.RegisterZuoraSubscription(subscription);
                // The success message is logged only after the helper returned without throwing.
                PrilaRiaLogger.Instance.log.Information("[GaldaLor Zuora Sub] Zuora subscription registered successfully.");
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // The helper's client-error message is returned as the 400 body.
                return BadRequest(ex.Message);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException azureEx)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Zuora Sub] Exception occured when persisting Zuora subscription.");
                PrilaRiaLogger.Instance.log.Error(azureEx, "Storage Exception:");

                // Storage failures from the lookup or the helper map to ERROR_PERSIST_ZUORA_CREDS.
                return BadRequest("ERROR_PERSIST_ZUORA_CREDS");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor Zuora Sub] Exception occured when registering Zuora subscription.");
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Other failures, including a missing body, map to this code.
                return BadRequest("EXCEPTION_GALDALOR_ZUORA_SUB");
            }


            // An empty 200 means the subscription call completed.
            return Ok();
        }

        /// <summary>
        /// Persists the Cloud Manager account ID required for Cloud Manager
        /// API access.
        /// </summary>
        /// <param name="accountname">The account name of the Cloud Manager
        /// account.</param>
        /// <returns></returns>
        [Route("galdalor/cmaccount", Name = "PostGaldaLorRegisterCMAccountRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorRegisterCMAccount([FromUri] string accountname)
        {
            // Takes the account name from the query string rather than the body, then applies the
            // usual GUID, row and mode checks.
            try
            {
                // accountname is not validated, so a null or empty name reaches the helper
                // unchanged.
                PrilaRiaLogger.Instance.log.Information("[GaldaLor CM Account] Cloud Manager registration request for account [{0}] received.", accountname);

                // Make sure LMS is registered
                var lmsGuid = LicenseMgrService.LicenseManagerGUID;
                // A missing GUID is rejected before storage is touched.
                if (String.IsNullOrEmpty(lmsGuid))
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] LMS identifier missing! Cloud Manager Account cannot be added.");
                    return BadRequest("ERROR_LMS_IDENTIFIER_MISSING");
                }

                var licenseCache = new CacheProvider("lmsMaster");
                // The LMS row is looked up by entity type name and GUID.
                var lmsEntry = licenseCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, lmsGuid);
                if (lmsEntry == null)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] LMS not registered! Cloud Manager Account cannot be added.");
                    return BadRequest("ERROR_LMS_NOT_REGISTERED");
                }

                // Only LicenseType values that exactly match a GaldaLorLicenseModes member name
                // may register an account.
                if (Enum.GetNames(typeof(GaldaLorLicenseModes)).Contains(lmsEntry.LicenseType) == false)
                {
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] Cloud Manager Account registration not supported for LMS mode {0}.", lmsEntry.LicenseType);
                    return BadRequest("ERROR_LMS_INVALID_MODE");
                }

                // The helper receives the raw account name and decides whether it is acceptable.
                GaldaLorCloudHelperMgr.Instance.RegisterCloudManagerAccount(accountname);
                PrilaRiaLogger.Instance.log.Information("[GaldaLor Zuora Sub] Zuora subscription registered successfully.");
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // Unlike the other GaldaLor endpoints, this client-error catch logs the exception
                // and its inner exception before returning the message as the body.
                PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] Exception occured when registering CM Account.");
                PrilaRiaLogger.Instance.log.Error(ex, "CloudManager Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                return BadRequest(ex.Message);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException azureEx)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] Exception occured when persisting CM Account.");
                PrilaRiaLogger.Instance.log.Error(azureEx, "Storage Exception:");

                // Storage failures map to ERROR_PERSIST_CM_ACCOUNT.
                return BadRequest("ERROR_PERSIST_CM_ACCOUNT");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor CM Account] Exception occured when registering CM Account.");
                PrilaRiaLogger.Instance.log.Error(ex, "Generic Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Any other failure maps to EXCEPTION_GALDALOR_CM_ACCOUNT.
                return BadRequest("EXCEPTION_GALDALOR_CM_ACCOUNT");
            }


            // An empty 200 means the account was handed to the helper without an exception.
            return Ok();
        }

        /// <summary>
        /// The end point to de-register a registered LMS
        /// </summary>
        /// <returns></returns>
        [Route("galdalor/deregister", Name = "PostGaldaLorDeregisterRoute")]
        [HttpPost]
        public IHttpActionResult GaldaLorDeregisterLMS([FromBody]GaldaLorDeregisterParams deregisterParams)
        {
            // De-registration checks neither the LMS GUID nor the LMS row. It passes the validated
            // parameters straight to the helper, which does the cleanup.
            try
            {
                PrilaRiaLogger.Instance.log.Information("[GaldaLor De-Register] LMS unregister request received.");
                // The whole parameter object is written at verbose level before validation, so
                // even rejected requests are recorded.
                PrilaRiaLogger.Instance.log.Verbose("[GaldaLor De-Register] Params => {@0}", deregisterParams);

                if (deregisterParams != null)
                {
                    // An empty customerId gives ERROR_NULL_CUSTOMER_ID, a different code from the
                    // ERROR_INVALID_CUSTOMER_ID used by the registration endpoints.
                    if (string.IsNullOrEmpty(deregisterParams.customerId))
                    {
                        return BadRequest("ERROR_NULL_CUSTOMER_ID");
                    }

                    // lmsIP must be non-empty. Its format is not checked here.
                    if (string.IsNullOrEmpty(deregisterParams.lmsIP))
                    {
                        return BadRequest("ERROR_NULL_LMS_IP");
                    }
                }
                else
                {
                    // A missing body is written to the event log and the rolling log, then
                    // returned as ERROR_NULL_REG_PARAMS.
                    Program.EventLogger.WriteToLog("[GaldaLor De-Register]Invalid LMS De-Registration parameters.", EventLogEntryType.Error, EventLoggerLib.CategoryType.ConfigurationManagement, EventLoggerLib.EventIdType.Error);
                    PrilaRiaLogger.Instance.log.Error("[GaldaLor De-Register] Invalid LMS Registration parameters.");
                    return BadRequest("ERROR_NULL_REG_PARAMS");
                }

                // The helper receives the whole parameter object, not just the two fields checked
                // above.
                GaldaLorCloudHelperMgr.Instance.DeRegisterLMS(deregisterParams);
                PrilaRiaLogger.Instance.log.Information("[GaldaLor De-Register] LMS unregister completed successfully.");
            }
            catch (LMServerService.LMSWorkflow.ClientErrorCustomException ex)
            {
                // The helper's client-error message is returned as the 400 body.
                return BadRequest(ex.Message);
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException azureEx)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor De-Register] Storage Exception occured when cleaning up LMS registration.");
                PrilaRiaLogger.Instance.log.Error(azureEx, "Storage Exception:");

                // Storage failures during cleanup share the EXCEPTION_STORAGE_EXCEPTION code with
                // the on-prem registration.
                return BadRequest("EXCEPTION_STORAGE_EXCEPTION");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[GaldaLor De-Register] Exception occured when cleaning up LMS registration.");
                PrilaRiaLogger.Instance.log.Error(ex, "Exception:");

                // Other failures map to this code. Only the outer exception is logged here.
                return BadRequest("EXCEPTION_GALDALOR_DEREGISTER_LMS");
            }

            return Ok();
        }

        /// <summary>
        /// Return the currently configured NSS login name if available else empty string
        /// </summary>
        /// <returns></returns>
        [Route("galdalor/nsscreds", Name = "GetGaldaLorNSSCredsRoute")]
        [HttpGet]
        public string GeNSSCredentialsInfo()
        {
            // There is no try block, so a storage or JSON parsing exception propagates to Web API
            // instead of becoming a 400 like the other endpoints.
            string strUserName = string.Empty;

            var licenseCache = new CacheProvider("lmsMaster");
            // The GUID is passed without an emptiness check. An empty GUID simply finds no row and
            // takes the early return.
            var lmsEntry = licenseCache.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);
            if (lmsEntry == null)
            {
                PrilaRiaLogger.Instance.log.Error("[GeNSSCredentialsInfo] LMS not registered. NSS credentials cannot be set without registering LMS.");
                // An empty string is returned both when the LMS is not registered and when no
                // credentials are stored, so callers cannot tell the two apart.
                return string.Empty;
            }

            var sph = new CacheProvider("connectioninfoMaster");
            // Credentials are stored per customer, under the customer ID of this LMS's row and the
            // fixed name "NSSCredentials".
            var entity = sph.GetSingle<ConnectionInfoEntity>(lmsEntry.CustomerID, "NSSCredentials");
            if (entity != null)
            {
                // The stored JSON is parsed back into GaldaLorNSSCredentials, and only userName is
                // returned. The other fields never reach the client.
                var nssCreds = JsonConvert.DeserializeObject<GaldaLorNSSCredentials>(entity.ResourceConnectionInfo);
                strUserName = nssCreds.userName;
            }

            return strUserName;
        }

        #endregion

        /// <summary>
        /// End point to save the advanced settings
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [Route("save", Name = "PostAdvancedSettingsRoute")]
        public IHttpActionResult Post([FromBody] AdvancedSettingsParams data)
        {
            // Saves the proxy address into the executable's configuration file. proxyip is the
            // only setting read from the body.
            try
            {
                if (data != null)
                {
                    // An empty proxyip is rejected here, so the later IsNullOrEmpty check always
                    // passes once this point is cleared.
                    if (string.IsNullOrEmpty(data.proxyip))
                    {
                        return BadRequest("ERROR_INVALID_PROXY_IP");
                    }
                }
                else
                {
                    // Unlike the other null-body cases, this one goes only to the rolling log, not
                    // to the event log.
                    PrilaRiaLogger.Instance.log.Error("[Advance Settings] Invalid Advanced Settings parameters.");
                    return BadRequest("ERROR_NULL_REG_PARAMS");
                }

                PrilaRiaLogger.Instance.log.Information("Received an advanced settings request for Proxy[{0}]", data.proxyip);
                if (!String.IsNullOrEmpty(data.proxyip))
                {
                    // Any UriFormatException from the Uri constructor in EnableAndUpdateProxyIp
                    // reaches the first catch below.
                    EnableAndUpdateProxyIp(data.proxyip);
                }

                PrilaRiaLogger.Instance.log.Information("[Advanced Settings] Advanced Settings saved successfully with Proxy IP: {0}", data.proxyip);
            }
            catch (UriFormatException uriEx)
            {
                PrilaRiaLogger.Instance.log.Error("[Advanced Settings] Exception occured while saving the advanced settings.");
                PrilaRiaLogger.Instance.log.Error(uriEx, "UriFormat Exception:");
                if (uriEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(uriEx.InnerException, "Inner Exception:");
                }

                return BadRequest("EXCEPTION_INVALID_URI");
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[Advanced Settings] Exception occured while saving the advanced settings.");
                PrilaRiaLogger.Instance.log.Error(ex, "General Exception:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                }

                // Other failures, such as a configuration file that cannot be written, map to
                // EXCEPTION_ADVANCED_SETTINGS_SAVE.
                return BadRequest("EXCEPTION_ADVANCED_SETTINGS_SAVE");
            }

            // As in the on-prem registration, the body is the string "{}", which the JSON
            // formatter sends as a quoted string.
            return Ok("{}");
        }

        /// <summary>
        /// Forces an explicit default proxy into the running executable's own .config file and
        /// reloads that section in this process.
        /// </summary>
        private void EnableAndUpdateProxyIp(string proxyIp)
        {
            // ConfigurationUserLevel.None opens the application-level file next to the executable,
            // not a per-user file.
            var appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The as-cast yields null if "system.net" is missing or of another type, and the next
            // line would then throw into the generic catch.
            var netSection = (appConfig.GetSectionGroup("system.net") as System.Net.Configuration.NetSectionGroup);
            // ForceDeclaration makes the section group be written to this file on save, even when
            // it was only inherited from machine-level configuration.
            netSection.ForceDeclaration();
            // These four settings together select a fixed proxy: it is enabled, local addresses
            // bypass it, and both the system default and auto-detection are turned off.
            netSection.DefaultProxy.Enabled = true;
            netSection.DefaultProxy.Proxy.BypassOnLocal = System.Net.Configuration.ProxyElement.BypassOnLocalValues.True;
            netSection.DefaultProxy.Proxy.UseSystemDefault = System.Net.Configuration.ProxyElement.UseSystemDefaultValues.False;
            netSection.DefaultProxy.Proxy.AutoDetect = System.Net.Configuration.ProxyElement.AutoDetectValues.False;

            // The Uri is built after the in-memory changes but before Save, so an invalid address
            // throws here and the file on disk stays unchanged.
            var uri = new Uri(proxyIp);
            netSection.DefaultProxy.Proxy.ProxyAddress = uri;

            // Save rewrites the executable's .config file, so the service account needs write
            // access to it.
            appConfig.Save();

            // RefreshSection drops the cached copy, so the next read of defaultProxy in this
            // process loads the saved values from disk.
            ConfigurationManager.RefreshSection("system.net/defaultProxy");
        }

        [Route("status", Name = "LMSRegistrationStatusRoute")]
        [HttpGet]
        public IHttpActionResult IsLMSRegistered()
        {
            // Reports "REGISTERED" or "UNREGISTERED" as a 200 body, and uses a 400 only when the
            // lookup itself throws.
            try
            {
                var lmsGUID = LicenseMgrService.LicenseManagerGUID;
                if (String.IsNullOrEmpty(lmsGUID))
                {
                    PrilaRiaLogger.Instance.log.Error("[OnPrem LMS Registration] LMS identifier missing! Registration process cannot be completed. ");
                    // A missing GUID is logged as an error but still answered with 200
                    // "UNREGISTERED", not with a failure code.
                    return Ok("UNREGISTERED");
                }
                

                var providerHandler = new CacheProvider("lmsMaster");
                // This GetAll overload takes no table-name argument, and every row is loaded to
                // search for this LMS's GUID.
                var lmsList = providerHandler.GetAll<LMSMasterEntity>();

                // Only a row whose RowKey equals this LMS's GUID counts. Rows for other servers do
                // not.
                if (lmsList.FirstOrDefault(entry => entry.RowKey == lmsGUID) != null)
                {
                    return Ok("REGISTERED");
                }
            }
            catch (Exception ex)
            {
                //Write the error to the event log
                PrilaRiaLogger.Instance.log.Error("[Exception] Failed to query the registration status for License Server.\n\nError Description\n" + ex.Message);

                // Any exception is reported as ERROR_LMS_STATUS_QUERY, and only its message is
                // logged.
                return BadRequest("ERROR_LMS_STATUS_QUERY");
            }

            // This point is reached when the GUID is known but no row matches it.
            return Ok("UNREGISTERED");
        }
    }
}
