/*
 * Storage contract for pre-population jobs keyed by a string job id: list, fetch, create, update
 * and delete, plus a string dump and a change check.
 */
using System.Collections.Generic;
using LMServerService.Models;

namespace LMServerService.PrepopJobConfig
{
    public interface IPrePopJobDataSource
    {
        List<PrePopulationJob> GetPrePopJobs();
        PrePopulationJob GetPrePopJobDetails(string jobId);
        bool GetJobModifiedStatus(string receivedTS);
        string GetPrePopJobAsString();

        void CreatePrePopJob(PrePopulationJob jobParams);
        void UpdatePrePopJob(string jobId, PrePopulationJob jobParams);

        void DeleteAllPrePopJobs();
        void DeletePrePopJobDetails(string jobId);
    }
}
