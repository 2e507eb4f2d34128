/*
 * Holds the lake category names sent as the X-CloudInsights-Lake-Category header when uploading
 * metrics.
 */
namespace GfcCIAgentService
{
    public static class GFCLakeCategory
    {
        public static string AGENT = "agent";
        public static string CORE = "globalfilecache_core";
        public static string EDGE = "globalfilecache_edge";
        public static string LMS = "globalfilecache_lms";
        public static string GFCNode = "globalfilecache";

    }
}
