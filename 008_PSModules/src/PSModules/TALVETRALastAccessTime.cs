/*
 * Runs License.RunSync once and reports the outcome as a plain output string, not as an error
 * record.
 */
using System;
using System.Management.Automation;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet("Set", "TALVETRALastAccessTime")]
    public class TALVETRALastAccessTime: PSCmdlet
    {
        private ILicense mlicense;

        public TALVETRALastAccessTime()
        {
            // A new License object is created for each cmdlet instance.
            mlicense = new License();           
        }

        protected override void ProcessRecord()
        {
            try
            {
                // A false result still produces ordinary output, so scripts must inspect the text
                // to detect the failure.
                if (mlicense.RunSync())
                {
                    WriteObject("Synchronization of license database completed successfully.");
                }
                else
                {
                    WriteObject("Synchronization of license database Failed.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
