/*
 * Describes one pre-population job: target server and caches, schedule, path filters and times.
 * EndTime may be null, while StartTime and StopTime, being plain DateTime, hold DateTime.MinValue
 * when never set.
 */
using System;

namespace PSModules
{
    public class PrePopJob
    {
        #region Data Member
        public object JobId { get; set; }
        public string ServerName { get; set; }
        public string[] CacheName { get; set; }

        public string Frequency { get; set; }
        public string UNCPath { get; set; }
        public bool Recursive { get; set; }
        public bool MetadataOnly { get; set; }
        public string ExtensionFlag { get; set; }
        public string Extensions { get; set; }
        public string LastModifiedTime { get; set; }

        public DateTime StartTime { get; set; }
        public Nullable<DateTime> EndTime { get; set; }
        public DateTime StopTime { get; set; }
        #endregion
    }
}
