/*
 * Writes the YesOrNo argument to the MinimumRequirement value under Software\Briririo through
 * RegistryBackend. Any failure is reported as a warning, not as an error.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using Microsoft.Win32;

namespace PSModules
{
    [Cmdlet("Set", "MinReqRegistryValue")]
    public class SetMinReqRegistryValue : PSCmdlet
    {
        private string _yesOrNo;

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Yes or No.")]
        public string YesOrNo
        {
            get { return _yesOrNo; }
            set { _yesOrNo = value; }
        }

        public SetMinReqRegistryValue()
        {

        }
        protected override void ProcessRecord()
        {            
            string subKey = @"Software\Briririo";
            try
            {
                using (RegistryKey localMachineX64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // The string is stored exactly as given. The value is not checked against Yes
                    // or No.
                    RegistryBackend.SetValue(subKey, "MinimumRequirement", YesOrNo);               
                }
            }
            catch (Exception)
            {
                // Any exception becomes a warning and a normal return, so the caller gets no error
                // record and $? stays true.
                WriteWarning("Registry Updation Failed.");
                return;
            }
        }
    }
}
