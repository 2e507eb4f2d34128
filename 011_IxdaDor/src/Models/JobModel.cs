namespace IxdaDor.Models
{
    /// <summary>
    /// One fetch into the cache: a folder with the filters of its pre-population job, or one file sent by another edge.
    /// </summary>
    public class JobModel
    {
        public string UNCPath { get; set; }
        public int Recursive { get; set; }
        public int MetaDataOnly { get; set; }
        public ExtensionType ExtensionFlag { get; set; }
        public string Extensions { get; set; }
        public ulong LastModifiedTime { get; set; }
    }
}
