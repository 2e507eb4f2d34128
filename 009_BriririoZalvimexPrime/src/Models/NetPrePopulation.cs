/*
 * PrePopulationJob holds a numeric job ID, cache names, a frequency string, PathFilters, and
 * start, end and stop times as ulong values. PathFilters selects files by UNC path, recursion,
 * metadata-only, extension flag and list, and last-modified time.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    public class PrePopulationJob
    {
        public int JobId { get; set; }
        public string[] CacheName { get; set; }
        public string Frequency { get; set; }
        public PathFilters Filters { get; set; }
        public ulong StartTime { get; set; }
        public ulong EndTime { get; set; }
        public ulong StopTime { get; set; }
    }

    public class PathFilters
    {
        public string UNCPath { get; set; }
        public bool Recursive { get; set; }
        public bool MetadataOnly { get; set; }
        public uint ExtensionFlag { get; set; }
        public string Extensions { get; set; }
        public ulong LastModifiedTime { get; set; }
    }
}
