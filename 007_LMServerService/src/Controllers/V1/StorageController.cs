/*
 * Accepts a storage configuration, checks that its URL, user name and key are all present, and
 * stores them in the local machine registry. It then stops the configured service if it is running
 * and starts it again. Credentials go under a NasDB subkey named after the storage URL. A Sysid
 * key holding the server role, ports and host name is written only when it does not exist yet. The
 * service name comes from the BriririoCoreServiceName app setting, falling back to a constant.
 * Every failure is logged to Program.EventLogger and answered with a 400 whose text names the step
 * that failed.
 */
using EventLoggerLib;
using LMServerService.Models;
using LMServerService.Routing;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace LMServerService.Controllers.V1
{
    /// <summary>
    /// NAS configuration Handler
    /// </summary>
    [ApiVersion1RoutePrefixAttribute("storage")]
    public class StorageController : ApiController
    {
        /// <summary>
        /// Fallback service name, used when the app setting is missing or blank.
        /// </summary>
        private const string RemoteFASTServiceName = "TService";

       /// <summary>
       /// Configures StorageNAS
       /// </summary>
       /// <param name="storageConfig"></param>
       /// <returns></returns>
        [Route("", Name = "ConfigCoreStorageRoute")]
        public IHttpActionResult Post([FromBody] StorageConfigParams storageConfig)
        {
            // Bound to POST by the method name, since no verb attribute is set. Checks run in the
            // order body, URL, user name, key, and the first failure ends the request. For
            // example, a body missing both URL and key reports only the URL.
            if (storageConfig == null)
            {
                Program.EventLogger.WriteToLog("Invalid\\Empty storage configuration received in request. ", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                return BadRequest("Argument NULL : Storage Configuration");                
            }

            if (String.IsNullOrWhiteSpace(storageConfig.StorageAccountURL))
            {
                Program.EventLogger.WriteToLog("Invalid\\Empty StorageAccountURL send in the config request. ", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                return BadRequest("Argument NULL : StorageAccountURL");
            }

            if (String.IsNullOrWhiteSpace(storageConfig.StorageAccountUserName))
            {
                Program.EventLogger.WriteToLog("Invalid\\Empty StorageAccountUserName send in the config request. ", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                return BadRequest("Argument NULL : StorageAccountUserName");
            }
            if (String.IsNullOrWhiteSpace(storageConfig.StorageAccountKey))
            {
                Program.EventLogger.WriteToLog("Invalid\\Empty StorageAccountKey send in the config request. ", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                return BadRequest("Argument NULL : StorageAccountKey");
            }

            try
            {
                string regIsconfigurationPath = @"Briririo\tum\Server\NasDB";
                // CreateSubKey opens the key if it exists or creates it, writable either way. The
                // URL text becomes part of the key path, so a backslash inside it would split it
                // into nested subkeys.
                var configKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regIsconfigurationPath + @"\" + storageConfig.StorageAccountURL);
                if (configKey != null)
                {
                    // Existing UserName and Password values under this URL are overwritten; the
                    // request's key is stored in the Password value.
                    configKey.SetValue("UserName", storageConfig.StorageAccountUserName);
                    configKey.SetValue("Password", storageConfig.StorageAccountKey);
                    configKey.Close();

                    regIsconfigurationPath = @"Briririo\tum\Server";
                    // OpenSubKey opens read-only and returns null when the key is absent. An
                    // existing Sysid key is closed without changes, so its values are never
                    // refreshed by this call.
                    var sysIdkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regIsconfigurationPath + @"\" + "Sysid");
                    if (sysIdkey == null)
                    {
                        sysIdkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regIsconfigurationPath + @"\" + "Sysid");
                        if (sysIdkey != null)
                        {
                            sysIdkey.SetValue("Isclient", "No");
                            sysIdkey.SetValue("Isserver", "Yes");
                            // The ports are written as DWORD numbers and the other values as
                            // strings.
                            sysIdkey.SetValue("Port", 6621, Microsoft.Win32.RegistryValueKind.DWord);
                            sysIdkey.SetValue("SSLPort", 6622, Microsoft.Win32.RegistryValueKind.DWord);
                            // Sysid records this machine's DNS host name as it is at first
                            // configuration.
                            sysIdkey.SetValue("Sysid", Dns.GetHostName());
                            sysIdkey.Close();
                        }
                        else
                        {
                            Program.EventLogger.WriteToLog("Failed create the storage configuration [SysId] on the server.", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                            return BadRequest("Failed create the storage configuration [SysId] on the server.");                            
                        }
                    }
                    else {
                        sysIdkey.Close();
                    }
                    // Step 3& 4: Check for the TService service status and restart it.
                    string briririoServiceName = System.Configuration.ConfigurationManager.AppSettings["BriririoCoreServiceName"];
                    if (String.IsNullOrWhiteSpace(briririoServiceName))
                    {
                        briririoServiceName = RemoteFASTServiceName;
                    }
                    // The service is stopped only if it reports running, then started in either
                    // case, so a stopped service is also brought up. The registry values are
                    // already written by this point. If the restart throws, the catch below
                    // returns 400 but the new configuration stays in place.
                    if (LMClientService.ServiceManagerExecutor.IsServiceRunning(briririoServiceName))
                    {
                        LMClientService.ServiceManagerExecutor.StopService(briririoServiceName);
                    }
                    LMClientService.ServiceManagerExecutor.StartService(briririoServiceName);
                }
                else {
                    Program.EventLogger.WriteToLog("Failed create the storage configuration [NasDB Entry] on the server.", EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                    return BadRequest("Failed create the storage configuration [NasDB Entry] on the server. Configure key not found!");
                }               
            }            
            catch(Exception ex)
            {
                // Any exception ends here, including lack of rights to write under
                // HKEY_LOCAL_MACHINE. The client gets a fixed message and the detail goes only to
                // the event log.
                string errorMessage = string.Format("Failed to perform storage configuration. System error:\n {0}", ex.Message);
                Program.EventLogger.WriteToLog(errorMessage, EventLogEntryType.Error, CategoryType.LicServer_Controllers, EventIdType.Error_Write_Registry);
                return BadRequest("Failed to perform storage configuration due to system exception.");
            }     
            return Ok();
        }
    }
}
