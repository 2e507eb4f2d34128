/*
 * Contract for pre-population job sources: list the jobs, fetch one by ID, and check XML modified
 * status against a timestamp.
 */
using System.Collections.Generic;
using IxdaDor.Models;

namespace IxdaDor
{
    public interface IPrePopJobDataSource
    {
        List<PrePopulationJob> GetPrePopJobs();

        PrePopulationJob GetJobDetails(int jobId);

        bool GetXMLModifiedStatus(string receivedTS);
    }
}
