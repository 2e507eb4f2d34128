/*
 * Samples operating-system performance data and appends it, as Influx records, to a list copied
 * from the caller's. Collect runs six readers in a fixed order: processor, system, memory and
 * physical disk counters, then logical disks and per-interface network rates from WMI. Each reader
 * catches and logs its own failures, so a failing source adds no record and the remaining readers
 * still run. The counter readers treat a non-empty errorMessage from the builder as a failure and
 * discard that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;


namespace GfcCIAgentService
{
    /// <summary>
    /// This class provide information about System performance data for GFC asset managementS
    /// </summary>
    public class SystemPerformanceDataCollector : IDataCollectorHelper<InfluxDataFormat>
    {
        #region Properties
        /// <summary>
        /// Starts as a new copy of the caller's list, so appends do not touch the caller's list;
        /// repeated Collect calls on one instance keep adding to it.
        /// </summary>
        public List<InfluxDataFormat> DataCollection { get; private set; }

        public SystemPerformanceDataCollector(IList<InfluxDataFormat> influxDatas)
        {
            this.DataCollection = influxDatas.ToList();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The readers catch their own exceptions, so the outer catch sees only what escapes them;
        /// it logs and rethrows with the original stack trace.
        /// </summary>
        IList<InfluxDataFormat> IDataCollectorHelper<InfluxDataFormat>.Collect()
        {
            try
            {

                this.GetProcessorPerformanceCounters();
                this.GetSystemPerformanceCounters();
                this.GetMemoryPerformanceCounters();
                this.GetPhysicalDiskPerformanceCounters();
                this.GetSystemLogicalDisks();
                this.GetNetworkInterfacePerformanceCounters();
            }
            catch (Exception ex)
            {
                var errorMessage = "[SystemPerformanceDataCollector.Collect] Error occured while sending instance monitoring to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw;
            }
            PrilaRiaLogger.Instance.log.Information("[SystemPerformanceDataCollector.Collect] Execution completed successfully.");
            return this.DataCollection;
        }
        #endregion

        #region Private Methods     
        /// <summary>
        /// method to get CPU performance counter data
        /// </summary>
        private void GetProcessorPerformanceCounters()
        {
            try
            {
                String errorMessage;
                // "_Total" is the aggregate instance across all processors, so this yields one
                // record.
                InfluxDataFormat influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder(
                    "win_cpu", "Processor", "_Total", out errorMessage);
                // An empty errorMessage means the builder succeeded; any other value is turned
                // into an exception, so the record is dropped and the message reaches the error
                // log below.
                if (errorMessage == "")
                    this.DataCollection.Add(influxMsg);
                else
                    throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetProcessorPerformanceCounters] An error occurred while processing Processor data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// method to get systemperformance counter data
        /// </summary>
        private void GetSystemPerformanceCounters()
        {
            try
            {
                String errorMessage;
                // The System category has a single instance, so no instance name is passed; the
                // memory reader below does the same.
                InfluxDataFormat influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder(
                    "win_system", "System", null, out errorMessage);
                if (errorMessage == "")
                    this.DataCollection.Add(influxMsg);
                else
                    throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetProcessorPerformanceCounters] An error occurred while processing Processor data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// method to get memory performance counter data
        /// </summary>
        private void GetMemoryPerformanceCounters()
        {
            try
            {
                String errorMessage;
                InfluxDataFormat influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder(
                    "win_mem", "memory", null, out errorMessage);
                if (errorMessage == "")
                    this.DataCollection.Add(influxMsg);
                else
                    throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetMemoryPerformanceCounters] An error occurred while processing memory performancedata counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// method to get physcical disk performance counter data
        /// </summary>
        private void GetPhysicalDiskPerformanceCounters()
        {
            try
            {
                String errorMessage;
                // "_Total" combines all physical disks into one record.
                InfluxDataFormat influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder(
                    "win_diskio", "PhysicalDisk", "_Total", out errorMessage);
                if (errorMessage == "")
                    this.DataCollection.Add(influxMsg);
                else
                    throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetPhysicalDiskPerformanceCounters] An error occurred while processing Physical disk data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// method to get logical device data
        /// </summary>
        private void GetSystemLogicalDisks()
        {
            try
            {
                InfluxDataFormat influxMsg = new InfluxDataFormat();
                // Only the listed Win32_LogicalDisk columns are read; the builder fills the record
                // through ref, and if it throws, nothing is appended.
                string wmiQuery = "Select SystemName, Caption, Name, FileSystem, size, FreeSpace, Compressed, SupportsDiskQuotas, SupportsFileBasedCompression, VolumeDirty from Win32_LogicalDisk";
                DataBuilderHelper.WMIBasedDataBuilder("win_disk", wmiQuery, ref influxMsg);
                this.DataCollection.Add(influxMsg);
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetSystemLogicalDisks] An error occurred while Logical Disk data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// method to get network interface performance counter data
        /// </summary>
        private void GetNetworkInterfacePerformanceCounters()
        {
            try
            {
                string wmiQuery = "SELECT * FROM Win32_PerfFormattedData_Tcpip_NetworkInterface";

                // Formatted-data classes in root\CIMV2 return already-computed per-second rates,
                // so one query is enough; each result row is one network interface and becomes one
                // record.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", wmiQuery);
                foreach (ManagementObject wmiObj in searcher.Get())
                {
                    // Only BytesTotalPerSec is converted to Int64. The other values use
                    // Convert.ToInt32, which throws for a value above Int32.MaxValue. That
                    // exception reaches the catch below and ends the loop, so later interfaces add
                    // no record.
                    win_net win_network = new win_net
                    {
                        Bytes_received_persec = Convert.ToInt32(wmiObj["BytesReceivedPerSec"]),
                        Bytes_sent_persec = Convert.ToInt32(wmiObj["BytesSentPerSec"]),
                        Bytes_total_persec = Convert.ToInt64(wmiObj["BytesTotalPerSec"]),
                        Packets_received_persec = Convert.ToInt32(wmiObj["PacketsReceivedPerSec"]),
                        Packets_sent_persec = Convert.ToInt32(wmiObj["PacketsSentPerSec"]),
                        Packets_received_discarded = Convert.ToInt32(wmiObj["PacketsReceivedDiscarded"]),
                        Packets_outbound_discarded = Convert.ToInt32(wmiObj["PacketsOutboundDiscarded"]),
                        Packets_received_errors = Convert.ToInt32(wmiObj["PacketsReceivedErrors"]),
                        Packets_outbound_errors = Convert.ToInt32(wmiObj["PacketsOutboundErrors"])
                    };
                    var type = typeof(win_net);
                    InfluxDataFormat influxData = new InfluxDataFormat();
                    influxData = DataBuilderHelper.ObjectBasedDataBuilder(type, win_network, true);
                    this.DataCollection.Add(influxData);   
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[SystemPerformanceDataCollector.GetNetworkInterfacePerformanceCounters] An error occurred while processing network performance data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }
        #endregion
    }
}
