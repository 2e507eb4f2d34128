/*
 * Holds the same job fields as PrePopJob except ServerName. JobId is typed object, so readers must
 * know the concrete ID type that was stored, and only EndTime may be null.
 */
using System;

namespace PSModules
{
    public class PrePopJobLMS
    {
        #region Data Member
        public object JobId { get; set; }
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
