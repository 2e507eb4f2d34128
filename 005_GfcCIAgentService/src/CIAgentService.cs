using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace GfcCIAgentService
{
    /// <summary>
    /// The GfcCIAgentSvc service: every cycle it runs each collector once and uploads what they
    /// collected to Cloud Insights, metrics under their lake category and event-log entries as logs.
    /// </summary>
    public class CIAgentService : ServiceBase
    {
        /// <summary>At most the 10-minute window WinUpdatesDataCollector looks back over.</summary>
        private static readonly TimeSpan CycleInterval = TimeSpan.FromMinutes(10);

        private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);

        public CIAgentService()
        {
            this.ServiceName = "GfcCIAgentSvc";
        }

        protected override void OnStart(string[] args)
        {
            Initialize();
            // The first cycle runs at once; the next starts one interval after the previous ended.
            stopSignal.Reset();
            new Thread(() => { do { RunCycle(); } while (!stopSignal.WaitOne(CycleInterval)); }) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            stopSignal.Set();
            PrilaRiaLogger.Instance.log.Information("[CIAgentService.OnStop] Service stopped.");
        }

        /// <summary>
        /// Logger, settings and global tags; SetServerRole must come before GlobalTags.Initialize.
        /// </summary>
        public void Initialize()
        {
            PrilaRiaLogger.Instance.Init();
            Globals.Load();
            GlobalTags.SetServerRole(CommonHelpers.IsLMSConfigured());
            GlobalTags.Initialize();
            PrilaRiaLogger.Instance.log.Information("[CIAgentService.Initialize] Service started. CI base URL : " + Globals.BaseUrl + ", role : " + Globals.GFCRole);
        }

        /// <summary>
        /// One collection cycle. A collector that fails is logged and skipped; the others still run.
        /// When the event-log entries read are not accepted, the saved index is set back, so the
        /// next cycle sends them again.
        /// </summary>
        public void RunCycle()
        {
            string role = Globals.GFCRole.ToLower();
            string roleCategory = role.Contains("core") ? GFCLakeCategory.CORE : role.Contains("edge") ? GFCLakeCategory.EDGE : GFCLakeCategory.GFCNode;

            UploadMetrics(GFCLakeCategory.AGENT, Collect(new SystemPerformanceDataCollector(new List<InfluxDataFormat>())));
            UploadMetrics(GFCLakeCategory.AGENT, Collect(new WinUpdatesDataCollector(new List<InfluxDataFormat>())));
            UploadMetrics(roleCategory, Collect(new GFCPerformanceDataCollector(new List<InfluxDataFormat>())));
            int lastFileTransferLogIndex = Globals.LastFileTransferLogIndex;
            if (!UploadMetrics(roleCategory, Collect(new FileTransfersDetailsDC(new List<InfluxDataFormat>()))))
                Globals.LastFileTransferLogIndex = lastFileTransferLogIndex;
            UploadMetrics(GFCLakeCategory.LMS, Collect(new MgtServerInfoDataCollector(new List<InfluxDataFormat>())));

            int lastEventLogIndex = Globals.LastEventLogIndex;
            List<object> logs = Collect(new EventLogDataCollector(new List<object>()));
            if (logs.Count > 0 && !CloudInsightsAPIManager.IngestLogs(logs))
                Globals.LastEventLogIndex = lastEventLogIndex;
        }

        private static List<object> Collect<T>(IDataCollectorHelper<T> collector)
        {
            try
            {
                return collector.Collect().Cast<object>().ToList();
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error("[CIAgentService.RunCycle] " + collector.GetType().Name + " failed, nothing of it is sent this cycle: " + ex.Message);
                return new List<object>();
            }
        }

        /// <summary>
        /// Adds the global tags each record lacks and posts the batch, if there is one. False when
        /// the batch was not accepted.
        /// </summary>
        private static bool UploadMetrics(string lakeCategory, List<object> metrics)
        {
            if (metrics.Count == 0)
                return true;
            foreach (InfluxDataFormat record in metrics)
            {
                foreach (KeyValuePair<string, string> tag in GlobalTags.TagCollection)
                {
                    if (!record.tags.ContainsKey(tag.Key))
                        record.tags.Add(tag.Key, tag.Value);
                }
            }
            return CloudInsightsAPIManager.IngestMetadata(lakeCategory, metrics);
        }
    }
}
