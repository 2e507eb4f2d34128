/*
 * Lists the scheduler's pre-population jobs, converting each raw Scheduler.node into a PrePopJob
 * object and writing the objects to the pipeline one at a time. get_node_entries fills the nodes
 * array and the count through ref parameters. A nonzero return code raises an error instead.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using System.Linq;

namespace PSModules
{
    public partial class PrepopulationJobManager
    {
        [Cmdlet(VerbsCommon.Get, "TALVETRACorePrePopulationJobs")]
        public class GetTALVETRACorePrePopulationJobs : PSCmdlet
        {
            IScheduler m_scheduler;
            /// <summary>
            /// Filled by get_node_entries through ref, and read only after a zero return code.
            /// </summary>
            Scheduler.node[] nodes;
            long lCount;
            public GetTALVETRACorePrePopulationJobs ()
            {
                m_scheduler = new Scheduler();
            }

            protected override void ProcessRecord()
            {
                try
                {
                    ulong ulReturnValue = 0;
                    string strServerName = string.Empty;

                    ulReturnValue = m_scheduler.get_node_entries(strServerName, ref nodes, ref lCount);
                    if (ulReturnValue == 0)
                    {
                        // A zero count writes a notice but does not return, so the loop below
                        // still runs over nodes.
                        if (lCount == 0)
                        {
                            WriteObject("No pre-population jobs found on server.");
                        }
                        foreach (Scheduler.node node in nodes)
                        {
                            PrePopJob psPrepopjob = new PrePopJob();

                            psPrepopjob.JobId = Convert.ToInt32(node.id);

                            // A cache of "*" contains no comma, so the array has one slot, which
                            // is set to All. Otherwise the split result replaces the array, so
                            // "a,b" gives two names.
                            string[] strCacheNames = new string[node.cache.Split(',').Count()];
                            if (node.cache.Equals("*"))
                                strCacheNames[0] = "All";
                            else
                                strCacheNames = node.cache.Split(',');

                            psPrepopjob.CacheName = strCacheNames;
                            psPrepopjob.Frequency = Utilities.FrequencyToString(node.frequency);
                            // The raw times are read as Windows file times, which count
                            // 100-nanosecond intervals since 1601 UTC.
                            psPrepopjob.StartTime = DateTime.FromFileTimeUtc((long)node.start_time);
                            psPrepopjob.StopTime = DateTime.FromFileTimeUtc((long)node.stop_time);
                            psPrepopjob.EndTime = DateTime.FromFileTimeUtc((long)node.end_time);
                            psPrepopjob.UNCPath = node.path;
                            psPrepopjob.LastModifiedTime = Utilities.ConvertModifiedTimeToString(node.last_modified_time);
                            // Only the exact string "1" maps to true; anything else, including
                            // "true", maps to false.
                            psPrepopjob.Recursive = node.recursive.Equals("1") ? true : false;
                            psPrepopjob.MetadataOnly = node.metadataonly.Equals("1") ? true : false;
                            psPrepopjob.Extensions = node.file_extns;

                            WriteObject(psPrepopjob);
                        }
                    }
                    else {
                        throw new Exception("Error occured while fetching pre-population jobs.");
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
