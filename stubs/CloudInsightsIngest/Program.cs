// Stand-in for the Cloud Insights ingest API (see IngestServer.cs): runs it until killed.
// Usage: CloudInsightsIngest.exe <prefix, e.g. http://127.0.0.1:8088/> <api key> <folder for bodies>
using System;
using System.Threading;

namespace CloudInsightsIngest
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CloudInsightsIngest.exe <prefix> <api key> <folder>");
                return 2;
            }
            IngestServer server = new IngestServer(args[0], args[1], args[2]);
            server.Start();
            Console.WriteLine("Cloud Insights ingest stand-in listening on " + args[0] + ", bodies kept in " + args[2]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
