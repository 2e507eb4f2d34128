/*
 * Constants used by SubscriberEdge: an event instance ID to match, the extended-length path prefix
 * added to received paths, keys of parsed event fields, and the values compared against.
 */
namespace IxdaDor.Helpers
{
    public sealed class SubConstants
    {
        public const long EVNT_INST_ID = 1073742104;
        public const string FILE_PATH_PREFIX = "\\\\?\\";
        public const string DIC_KEY_RESULT = "Result";
        public const string DIC_KEY_FILE_NAME = "Filename";
        public const string DIC_KEY_SID = "SID";
        /// <summary>
        /// S-1-5-18 is the well-known LocalSystem SID. With the trailing newline, it matches only a
        /// field value that ends in a newline.
        /// </summary>
        public const string DIC_VAL_SID = "S-1-5-18\n";
        public const string SUCCESS_RESULT = "SUCCESS";

    }
}
