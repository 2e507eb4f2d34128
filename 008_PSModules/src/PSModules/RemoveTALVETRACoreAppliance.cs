/*
 * Removes one registered core appliance. ProcessRecord trims the bound ID and passes it to
 * DeleteServer. It writes a confirmation on success and a warning on any failure.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Remove, "TALVETRACoreAppliance")]
    public class RemoveTALVETRACoreAppliance : PSCmdlet
    {
        // Data member
        IRemote m_remote = null;
        public RemoveTALVETRACoreAppliance()
        {
            this.m_remote = new Remote();
        }

        private string _applianceID;

        [Parameter(Mandatory = true,
           Position = 0,
           HelpMessage = "Enter Appliance ID of core.")]
        [Alias("ServerName", "CoreSytemID")]
        public string ApplianceID
        {
            get { return this._applianceID; }
            set { this._applianceID = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Trim runs before the emptiness check, so a whitespace-only ID is rejected here;
                // a null ID throws on Trim and lands in the same catch.
                if (!string.IsNullOrEmpty(this._applianceID.Trim()))
                {
                    m_remote.DeleteServer(this._applianceID.Trim());
                    WriteObject("Core appliance removed successfully.");
                }
                else
                {
                    // Sends the empty case to the catch so it yields the same warning.
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                WriteWarning("Error occurred while removing core appliance.");
            }
        }
    }
}
