/*
 * Turns a Y or N answer into 1 or 0 and stores it through the license object's
 * SetAutoConfigRegEntries. Any failure, including invalid input, is reported as a warning rather
 * than as a terminating error.
 */
using PSModules;
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Set, "TALVETRAAutoConfigCoreAppliances")]
    public class SetAutoConfigCoreAppliances : PSCmdlet
    {
        private ILicense m_license;
        private string _coreAutoConfiguration;

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Core Auto Configuration. [Y/N]")]
        [Alias("Core Auto Configuration ")]
        public string CoreAutoConfiguration
        {
            get { return _coreAutoConfiguration; }
            set { _coreAutoConfiguration = value; }
        }

        public SetAutoConfigCoreAppliances()
        {
            m_license = new License();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Only the single letters y, Y, n and N are accepted, so inputs such as yes or "
                // y" with a leading space fail.
                if (CoreAutoConfiguration == "y" || CoreAutoConfiguration == "Y" || CoreAutoConfiguration == "n" || CoreAutoConfiguration == "N")
                {
                    int coreAuto = (CoreAutoConfiguration == "y" || CoreAutoConfiguration == "Y") ? 1 : 0;

                    m_license.SetAutoConfigRegEntries(coreAuto);
                    WriteObject("Auto configuration settings stored successfully!.");
                }
                else
                {
                    throw new ArgumentException("Please provide input as Y/y or N/n only.");
                }
            }
            catch (Exception ex)
            {
                // Concatenating the exception adds its full ToString text, including type and
                // stack trace, to the warning.
                WriteWarning("Error occurred while modifying auto configuration of core settings. " + ex);
            }
        }
    }
}
