// Stand-in for the Cloud Insights ingest API that 005 (GfcCIAgentService) uploads to. It serves
// POST /rest/v1/lake/ingest/influxdb ({"metrics":[...]}, header X-CloudInsights-Lake-Category) and
// POST /rest/v1/logs/ingest (a JSON array) on a loopback prefix, refuses a request without the right
// X-CloudInsights-ApiKey header (401), and keeps each accepted body: in memory and, when a folder
// is given, as <n>_<lake category|logs>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CloudInsightsIngest
{
    public class IngestRequest
    {
        public string Path { get; set; }
        public string LakeCategory { get; set; }
        public string Body { get; set; }
    }

    public class IngestServer : IDisposable
    {
        private const string METRICS_PATH = "/rest/v1/lake/ingest/influxdb";
        private const string LOGS_PATH = "/rest/v1/logs/ingest";

        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey;
        private readonly string outputDir;

        /// <summary>Accepted bodies in the order they came.</summary>
        public List<IngestRequest> Received { get; } = new List<IngestRequest>();

        public IngestServer(string prefix, string apiKey, string outputDir)
        {
            this.apiKey = apiKey;
            this.outputDir = outputDir;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            if (outputDir != null)
                Directory.CreateDirectory(outputDir);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // listener stopped
            }
            int status;
            string reply;
            try
            {
                status = Handle(context.Request, out reply);
            }
            catch (Exception ex)
            {
                status = 400;
                reply = "{\"error\":\"" + ex.Message.Replace("\"", "'") + "\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Handle(HttpListenerRequest request, out string reply)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod != "POST" || (path != METRICS_PATH && path != LOGS_PATH))
            {
                reply = "{\"error\":\"not found\"}";
                return 404;
            }
            if (request.Headers["X-CloudInsights-ApiKey"] != apiKey)
            {
                reply = "{\"error\":\"invalid API key\"}";
                return 401;
            }
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string category = request.Headers["X-CloudInsights-Lake-Category"];
            lock (Received)
            {
                Received.Add(new IngestRequest { Path = path, LakeCategory = category, Body = body });
                if (outputDir != null)
                    File.WriteAllText(Path.Combine(outputDir, Received.Count.ToString("D4") + "_" + (path == METRICS_PATH ? category : "logs") + ".json"), body);
            }
            reply = "{}";
            return 200;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
