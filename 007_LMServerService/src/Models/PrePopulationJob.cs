/*
 * Describes a pre-population job for JSON exchange: an ID, the target cache names, path filters, a
 * frequency, and start and stop times kept as strings. One constructor sets every member, one
 * leaves Frequency out, and JobFrequency parses its type from text.
 */
using System;
using Newtonsoft.Json;

namespace LMServerService.Models
{
    [Serializable]
    [JsonObject]
    public class PrePopulationJob
    {
        public string JobID { get; set; }
        public string[] CacheName { get; set; }
        public PathFilters Filters { get; set; }
        public JobFrequency Frequency { get; set; }

        public string StartTime { get; set; }
        public string StopTime { get; set; }
        public PrePopulationJob()
        {
        }
        public PrePopulationJob(string jobid, string[] cacheName, PathFilters filters, JobFrequency frequency, string startTime, string stopTime)
        {
            this.JobID = jobid;
            this.CacheName = cacheName;
            this.Filters = filters;
            this.Frequency = frequency;
            this.StartTime = startTime;
            this.StopTime = stopTime;
        }
        /// <summary>
        /// This overload leaves Frequency null.
        /// </summary>
        public PrePopulationJob(string jobid, string[] cacheName, PathFilters filters, string startTime, string stopTime)
        {
            this.JobID = jobid;
            this.CacheName = cacheName;
            this.Filters = filters;
            this.StartTime = startTime;
            this.StopTime = stopTime;
        }
    }

    public class JobFrequency
    {
        public uint JobType { get; set; }
        public string Value { get; set; }
        public string ExecuteAt { get; set; }

        public JobFrequency()
        {
        }

        public JobFrequency(string type, string value, string executeAt)
        {
            // The type text is parsed as UInt16 and then widened, so values above 65535 throw
            // OverflowException and null gives 0.
            this.JobType = Convert.ToUInt16(type);
            this.Value = value;
            this.ExecuteAt = executeAt;
        }
    }
}
