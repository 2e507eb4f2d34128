/*
 * Removes one pre-population job by its numeric ID through the scheduler, after a ShouldProcess
 * confirmation. The cmdlet is nested in the partial PrepopulationJobManager class alongside the
 * job-listing cmdlet.
 */
using PSModules;
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    public partial class PrepopulationJobManager
    {
        [Cmdlet(VerbsCommon.Remove, "TALVETRACorePrePopulationJob", SupportsShouldProcess = true)]
        public class DeleteTALVETRAPrePopulationJob : PSCmdlet
        {
            IScheduler m_scheduler;
            private int _jobID;

            public DeleteTALVETRAPrePopulationJob()
            {
                m_scheduler = new Scheduler();
            }

            [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter pre-population job ID to delete")]
            [Alias("Job ID")]
            public int JobID
            {
                get { return _jobID; }
                set { _jobID = value; }
            }

            protected override void ProcessRecord()
            {
                try
                {
                    // An ID of zero or less skips everything, so the cmdlet ends with no prompt,
                    // output or error.
                    if (JobID > 0)
                    {
                        // With -WhatIf this returns false and nothing is deleted; with -Confirm
                        // the user is prompted using these strings.
                        if (ShouldProcess(String.Format("Deleting Pre-Population Job {0}", JobID), "Are you sure you want to delete the pre-population job?", "Delete Job"))
                        {
                            // Only a return value of exactly 2 counts as success; any other value
                            // becomes an error.
                            if (m_scheduler.delete_node_entry(String.Empty, JobID) == 2)
                            {
                                WriteObject("Pre-population job deleted successfully.");
                            }
                            else
                            {
                                throw new Exception("Error occurred while deleting the pre-population job.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
