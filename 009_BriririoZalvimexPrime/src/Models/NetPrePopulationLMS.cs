/*
 * The pre-population job in its LMS shape: a string job ID plus a server name, string start and
 * stop times, and a structured JobFrequency in place of a frequency string.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    using System.ServiceModel;

    public class PrePopulationLMSJob
    {
        public string JobID { get; set; }
        public string ServerName { get; set; }
        public string[] CacheName { get; set; }
        public JobFilters Filters { get; set; }
        public JobFrequency Frequency { get; set; }
        public string StartTime { get; set; }
        public string StopTime { get; set; }
    }

    public class JobFilters
    {
        public string UNCPath { get; set; }
        /// <summary>
        /// Recursive and MetadataOnly are uint here, unlike the bool flags in PathFilters, so
        /// converting between the two shapes needs an explicit mapping.
        /// </summary>
        public uint Recursive { get; set; }
        public uint MetadataOnly { get; set; }
        public ExtensionType ExtensionFlag { get; set; }
        public string Extensions { get; set; }
        public ulong LastModifiedTime { get; set; }
    }

    public class JobFrequency
    {
        public uint JobType { get; set; }
        public string Value { get; set; }
        public string ExecuteAt { get; set; }
    }
}
