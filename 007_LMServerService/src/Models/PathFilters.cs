using System;
using Newtonsoft.Json;

namespace LMServerService.Models
{
    /// <summary>
    /// Path filters of a pre-population job: the UNC path to walk and how to walk it.
    /// Read from and written to the PathFilters element of prepopjobs.xml, and bound from the
    /// Filters object of a pplmsjob request.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class PathFilters
    {
        public string UNCPath { get; set; }
        public uint Recursive { get; set; }
        public uint MetadataOnly { get; set; }
        public ExtensionType ExtensionFlag { get; set; }
        public string Extensions { get; set; }
        public ulong LastModifiedTime { get; set; }

        public PathFilters()
        {
        }

        public PathFilters(string uncPath, string recursive, string metadataOnly, string extensionFlag, string lastModifiedTime)
        {
            this.UNCPath = uncPath;
            this.Recursive = Convert.ToUInt32(recursive);
            this.MetadataOnly = Convert.ToUInt32(metadataOnly);
            this.ExtensionFlag = (ExtensionType)Convert.ToInt32(extensionFlag);
            this.LastModifiedTime = Convert.ToUInt64(lastModifiedTime);
        }

        public PathFilters(string uncPath, string recursive, string metadataOnly, string extensionFlag, string extensions, string lastModifiedTime)
            : this(uncPath, recursive, metadataOnly, extensionFlag, lastModifiedTime)
        {
            this.Extensions = extensions;
        }
    }
}
