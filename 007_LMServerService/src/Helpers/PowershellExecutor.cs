/*
 * Runs PowerShell scripts in process and returns their output as a string. The two Azure
 * operations load a .ps1 template from the folder the assembly runs from and replace its
 * angle-bracketed placeholders with the caller's account, subscription, resource group and VM
 * values. They then pass the resulting text to ExecutePowershellScript. Every failure is written
 * to the event log and turned into an empty string, so callers cannot tell an error apart from a
 * script that printed nothing.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Text;

namespace LMServerService.Helpers
{
    public class PowershellExecutor
    {
        /// <summary>
        /// Returns the string form of the last object the script outputs, because each record
        /// overwrites the previous one in the loop; a script with no output yields an empty string.
        /// </summary>
        public string ExecutePowershellScript(string psScript)
        {
            string retVal = string.Empty;

            // Create powershell instance
            try
            {
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    // Add Powershell script
                    PowerShellInstance.AddScript(psScript);

                    // Get the output
                    var PSOutput = PowerShellInstance.Invoke();

                    foreach (var record in PSOutput)
                    {
                        retVal = record.BaseObject.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("Failed to execute powershell script. Error:\n {0}",
                                                ex.Message);
                Program.EventLogger.WriteToLog(errMessage,
                    System.Diagnostics.EventLogEntryType.Error,
                EventLoggerLib.CategoryType.LMS, EventLoggerLib.EventIdType.ApplicationWarning);

                retVal = string.Empty;
            }
            return retVal;
        }


        /// <summary>
        /// CodeBase is a file URI with escaped characters, so its path is unescaped to turn, for
        /// example, %20 back into a space. GetDirectoryName then drops the assembly file name and
        /// leaves its folder.
        /// </summary>
        public static string AssemblyDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        public string FetchSku(string StorageAccountName, string StorageAccountPassword, string SubscriptionId, string ResourceGroup, string VmName, string CustomerId)
        {
            string retVal = string.Empty;
            try
            {
                string azureSkuPath = AssemblyDirectory();
                // The directory from AssemblyDirectory has no trailing separator, so the leading
                // backslash is needed to join it with the script name.
                string azureSkuName = "\\GetSkuFromAzure.ps1";

                // Encoding.Default is the system's default code page, so the template is read with
                // that encoding rather than as UTF-8.
                string psScript = File.ReadAllText((azureSkuPath + azureSkuName), Encoding.Default);


                // Each Replace swaps every occurrence of its placeholder in the template; a
                // placeholder the template lacks is left alone without error.
                psScript = psScript.Replace("<uname>", StorageAccountName);
                psScript = psScript.Replace("<password>", StorageAccountPassword);
                psScript = psScript.Replace("<subscriptionId>", SubscriptionId);
                psScript = psScript.Replace("<rgname>", ResourceGroup);
                psScript = psScript.Replace("<vmname>", VmName);

                retVal = ExecutePowershellScript(psScript);
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("Failed to retrive SKU from Azure. Error:\n {0}",
                                                ex.Message);
                Program.EventLogger.WriteToLog(errMessage,
                    System.Diagnostics.EventLogEntryType.Error,
                EventLoggerLib.CategoryType.LMS, EventLoggerLib.EventIdType.ApplicationWarning);

                retVal = string.Empty;
            }
            return retVal;
        }



        public string CreateAzureStorage(string storageAccountName, string storageAccountPassword, string subscriptionId, string resourceGroup, string vmName, string customerId)
        {
            string retVal = string.Empty;
            try
            {
                string azureStorageAccountPath = AssemblyDirectory();
                string azureStorageAccountName = "\\StorageAccount.ps1";

                string psScript = File.ReadAllText((azureStorageAccountPath + azureStorageAccountName), Encoding.Default);

                psScript = psScript.Replace("<uname>", storageAccountName);
                psScript = psScript.Replace("<password>", storageAccountPassword);
                psScript = psScript.Replace("<subscriptionId>", subscriptionId);
                psScript = psScript.Replace("<rgname>", resourceGroup);
                psScript = psScript.Replace("<vmname>", vmName);
                // Unlike FetchSku, this template also receives the customer id through the
                // <cstname> placeholder.
                psScript = psScript.Replace("<cstname>", customerId);

                retVal = ExecutePowershellScript(psScript);
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("Failed to create azure storage account for briririo. Error:\n {0}",
                                                ex.Message);
                Program.EventLogger.WriteToLog(errMessage,
                    System.Diagnostics.EventLogEntryType.Error,
                EventLoggerLib.CategoryType.LMS, EventLoggerLib.EventIdType.ApplicationWarning);

                retVal = string.Empty;
            }
            return retVal;
        }
    }
}
