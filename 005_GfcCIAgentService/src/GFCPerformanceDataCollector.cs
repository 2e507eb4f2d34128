/*
 * Gathers health data for this node and appends it, as Influx records, to one list that the caller
 * seeds through the constructor. Collect always adds the tum process counters (when that process
 * runs) and the state of four Windows services, then adds data chosen by Globals.GFCRole. On a
 * core it lists established connections on local port 6618 with their latency. On an edge it
 * matches outbound connections to remote port 6618 against the configured cores and reads SMB
 * share connection counts. Most steps catch their own errors, so one failing source drops only its
 * own records, and two counts are also published through Globals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;

namespace GfcCIAgentService
{
    /// <summary>
    /// This class provide information about GFC Performance data
    /// </summary>
    public class GFCPerformanceDataCollector : IDataCollectorHelper<InfluxDataFormat>
    {

        /// <summary>
        /// Holds the records built so far; every Collect step appends to it, so repeated Collect
        /// calls on one instance keep growing the same list.
        /// </summary>
        public List<InfluxDataFormat> DataCollection { get; private set; }

        public GFCPerformanceDataCollector(IList<InfluxDataFormat> influxDatas)
        {
            // ToList builds a new list, so later appends do not change the caller's list; a null
            // argument throws here.
            this.DataCollection = influxDatas.ToList();
        }

        /// <summary>
        /// Common data is collected first, then the role branches. The two role checks are
        /// independent substring tests on the lower-cased role, so a role text containing both
        /// "core" and "edge" runs both branches, and one containing neither collects only the
        /// common data.
        /// </summary>
        IList<InfluxDataFormat> IDataCollectorHelper<InfluxDataFormat>.Collect()
        {
            try
            {
                this.CollectTUMPerformanceData();
                this.CollectGFCServicesData();

                // Example: "Core" lower-cases to "core" and matches here; "CoreEdge" matches here
                // and also in the edge check below.
                if (Globals.GFCRole.ToLower().Contains("core"))
                {
                    this.CollectActiveConnectedEdgesData();
                }

                if (Globals.GFCRole.ToLower().Contains("edge"))
                {
                    this.CollectConnectedCoreData();
                    // Edge nodes also read the SMB share counters, which set
                    // Globals.ConnectedUsersCount.
                    this.CollectSMBServerSharesPerfCounters();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceDataCollector.Collect] Error occured while sending services details to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                // A null role or any error the steps let escape is logged and rethrown with its
                // original stack trace, so the caller receives no list.
                throw;
            }

            PrilaRiaLogger.Instance.log.Information("[GFCPerformanceDataCollector.Collect] Execution completed successfully.");
            return this.DataCollection;
        }

        #region Private Methods

        /// <summary>
        /// method to get performance counter based process data for TUM service
        /// </summary>
        private void CollectTUMPerformanceData()
        {
            try
            {
                // GetProcessesByName takes the name without an ".exe" extension; the counter
                // record is built only when at least one process named tum is running, and any
                // failure is silently ignored.
                if (Process.GetProcessesByName("tum").Length > 0)
                {
                    InfluxDataFormat influxData = new InfluxDataFormat();
                    influxData = this.GetTUMProcessPerformanceCounters();
                    this.DataCollection.Add(influxData);
                }
            }
            catch
            {
            }
        }
    
        /// <summary>
        /// method to get GFC services data
        /// </summary>
        private void CollectGFCServicesData()
        {
            // One record per entry from GetGFCServices, which returns entries even for services
            // that could not be read; a conversion failure skips only that service.
            foreach (GFCServices gfcServices in this.GetGFCServices())
            {
                try
                {
                    var type = typeof(GFCServices);
                    InfluxDataFormat influxData = new InfluxDataFormat();
                    influxData = DataBuilderHelper.ObjectBasedDataBuilder(type, (object)gfcServices, true);
                    this.DataCollection.Add(influxData);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Connected/Disconnected Edges to Core
        /// </summary>
        private void CollectActiveConnectedEdgesData()
        {
            // The list is kept in a variable so its count can be published after the records are
            // built.
            List<ConnectedEdges> toListResult = EdgesConnectedToCores();
            foreach (ConnectedEdges obj in toListResult)
            {
                try
                {
                    var t = typeof(ConnectedEdges);
                    InfluxDataFormat influxData = new InfluxDataFormat();
                    influxData = DataBuilderHelper.ObjectBasedDataBuilder(t, (object)obj, true);
                    this.DataCollection.Add(influxData);
                }
                catch
                {
                }
            }

            // Counts every edge found, including ones whose record failed to convert above.
            // Example: three established connections with one failing conversion give two records
            // but a count of 3.
            Globals.ConnectedEdgesCount = toListResult.Count;
        }

        /// <summary>
        /// To collect the connection count here this is common for Edge and Core.
        /// </summary>
        private void CollectSMBServerSharesPerfCounters()
        {
            // Created before the try so a record is appended even when the query or the count
            // lookup fails; it then holds whatever the builder filled in before the failure.
            InfluxDataFormat influxData = new InfluxDataFormat();
            try
            {
                // Reads raw SMB share counters for one share selected by name; the backslashes are
                // escaped twice, once for C# and once for the WQL string literal.
                string wmiQuery = "SELECT * FROM Win32_PerfRawData_Counters_SMBServerShares Where Name = '\\\\\\\\*\\\\FASTData'";
                DataBuilderHelper.WMIBasedDataBuilder("smbserver", wmiQuery, ref influxData);
                // TreeConnectCount becomes the published user count; if the field is missing or
                // not numeric, the exception is logged below and the previous Globals value stays.
                Globals.ConnectedUsersCount = Convert.ToInt32(influxData.fields["TreeConnectCount"]);
                PrilaRiaLogger.Instance.log.Information("Number of users Connected : {0}", Globals.ConnectedUsersCount);
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceDataCollector.GetSMBServerSharesPerfCounters] An error occurred while processing SMB server data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }

            this.DataCollection.Add(influxData);
        }

        /// <summary>
        /// To collect the logical connectivity of the connected Cores
        /// </summary>
        private void CollectConnectedCoreData()
        {
            try
            {
                // Configured cores come from CommonHelpers and live connections from
                // CoresConnectedToEdges; only configured cores with a live match are reported.
                List<ConnectedCores> coresConfiguredToEdge = CommonHelpers.GetCoresConfiguredToEdge();
                List<NodeDetails> connectedCore = CoresConnectedToEdges();

                // Every configured core is paired with every live connection and kept when its
                // IPAddress_FQDN equals the resolved host name, ignoring case and surrounding
                // spaces, or equals the connection's IP exactly. Example: configured "CORE-A "
                // matches FQDN "core-a". A core with two matching connections is emitted twice.
                // The query is lazy, so it runs once for the count log and again for the loop, and
                // a null IPAddress_FQDN throws into the outer catch.
                IEnumerable<ConnectedCores> results = coresConfiguredToEdge.SelectMany(obj1 => connectedCore, (obj1, obj2) => new { obj1, obj2 }).Where(t => t.obj1.IPAddress_FQDN.ToLower().Trim() == t.obj2.FQDN.ToLower().Trim() || t.obj1.IPAddress_FQDN == t.obj2.IPAddress).Select(t => t.obj1);
                PrilaRiaLogger.Instance.log.Information("Final ConnectedCore List Count : " + results.Count());
                // Each matched core becomes one record; a conversion failure skips only that core.
                foreach (ConnectedCores cores in results)
                {
                    try
                    {
                        PrilaRiaLogger.Instance.log.Information("Final ConnectedCore List: FabricID : " + cores.FabricID + ", IPAddress_FQDN : " + cores.IPAddress_FQDN);

                        var t = typeof(ConnectedCores);
                        InfluxDataFormat influxData = new InfluxDataFormat();
                        influxData = DataBuilderHelper.ObjectBasedDataBuilder(t, (object)cores, true);
                        this.DataCollection.Add(influxData);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceDataCollector.CollectConnectedCoreData] An error occurred while collecting connected cores to edge data.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
        }

        /// <summary>
        /// To get the all GFC Services details 
        /// </summary>
        /// <returns></returns>
        private List<GFCServices> GetGFCServices()
        {
            // The four service names are fixed, and GetGFCServiceDetails handles its own errors,
            // so this list normally has four entries even when services are missing.
            List<GFCServices> gfcServicesList = new List<GFCServices>();
            try
            {
                gfcServicesList.Add(this.GetGFCServiceDetails("TService"));
                gfcServicesList.Add(this.GetGFCServiceDetails("IxdaDorService"));
                gfcServicesList.Add(this.GetGFCServiceDetails("LMCService"));
                gfcServicesList.Add(this.GetGFCServiceDetails("LMSService"));
            }
            catch
            {
            }
            return gfcServicesList;
        }

        /// <summary>
        /// To get the individual GFC Service Details
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        private GFCServices GetGFCServiceDetails(string ServiceName)
        {
            // Returned even on failure: properties assigned before the failing call keep their
            // values and later ones keep defaults, so a missing service still produces a record.
            GFCServices gfcServices = new GFCServices();
            try
            {
                ServiceController serviceController = new ServiceController(ServiceName);
                gfcServices.ServiceName = serviceController.ServiceName;
                gfcServices.DisplayName = serviceController.DisplayName;
                gfcServices.Status = serviceController.Status.ToString();
                // StatusCode is the numeric ServiceControllerStatus value, e.g. Running gives 4
                // and Stopped gives 1, stored next to the text form.
                gfcServices.StatusCode = (int)serviceController.Status;
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceDataCollector.GetGFCServiceDetails] Error occured while fetching services details for Service : " + ServiceName;
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return gfcServices;
        }

        /// <summary>
        /// To get the TUM Performance Counter from tum process
        /// </summary>
        /// <returns></returns>
        private InfluxDataFormat GetTUMProcessPerformanceCounters()
        {
            InfluxDataFormat influxMsg = new InfluxDataFormat();
            try
            {
                String errorMessage;
                influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder("tum_process", "Process", "tum", out errorMessage);
                influxMsg = DataBuilderHelper.PerformanceCounterDataBuilder("tum_process", "Process", "tum", out errorMessage);
                // The builder reports problems through errorMessage instead of throwing; a
                // non-empty message is only logged at information level and the record is returned
                // anyway.
                if (errorMessage != "")
                {
                    PrilaRiaLogger.Instance.log.Information(errorMessage);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GetTUMProcessPerformanceCounters] An error occurred while processing TUM Process data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
            return influxMsg;
        }

        /// <summary>
        /// To Get the Cores connected to the Edges
        /// </summary>
        /// <returns></returns>
        private static List<NodeDetails> CoresConnectedToEdges()
        {
            List<NodeDetails> coreList = new List<NodeDetails>();
            try
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] activeTcpListeners = ipGlobalProperties.GetActiveTcpListeners();
                // Outbound side: keeps only established connections whose remote port is 6618, one
                // NodeDetails per connection, so two connections to the same core give two
                // entries.
                foreach (TcpConnectionInformation curItem in ipGlobalProperties.GetActiveTcpConnections().Where((TcpConnectionInformation tcpConn) => tcpConn.RemoteEndPoint.Port == 6618 && tcpConn.State == TcpState.Established))
                {
                    try
                    {
                        // Reverse DNS lookup of the remote address; on failure the catch still
                        // records the connection with the placeholder host name, so
                        // CollectConnectedCoreData can still match it by IP.
                        IPHostEntry hostEntry = Dns.GetHostEntry(curItem.RemoteEndPoint.Address);
                        string IpAddress = curItem.RemoteEndPoint.Address.ToString();
                        NodeDetails coreObj = new NodeDetails
                        {
                            FQDN = hostEntry.HostName,
                            IPAddress = IpAddress
                        };
                        PrilaRiaLogger.Instance.log.Information("[GFCPerformanceDataCollector.CoresConnectedToEdges] TCP list Connected Core: FQDN: " + hostEntry.HostName + ", IPAddress = " + IpAddress);
                        coreList.Add(coreObj);
                    }
                    catch (Exception ex)
                    {
                        PrilaRiaLogger.Instance.log.Error("[GFCPerformanceDataCollector.CoresConnectedToEdges] DNS Label not available for the IP address : " + curItem.RemoteEndPoint.Address + ",Error Details : " + ex.Message);
                        string IpAddress = curItem.RemoteEndPoint.Address.ToString();
                        string defaultFQDN = "FQDN not available";
                        NodeDetails coreObj = new NodeDetails
                        {
                            FQDN = defaultFQDN,
                            IPAddress = IpAddress
                        };
                        PrilaRiaLogger.Instance.log.Information("[GFCPerformanceDataCollector.CoresConnectedToEdges] TCP list Connected Core: FQDN: " + defaultFQDN + ", IPAddress = " + IpAddress);
                        coreList.Add(coreObj);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-connection handling ends the scan, and the nodes
                // gathered so far are returned.
                string errorMessage = "[GFCPerformanceDataCollector.CoresConnectedToEdges] Error occured while collecting data for connected cores";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return coreList;
        }

        /// <summary>
        /// To Get the Edges connected to the Cores
        /// </summary>
        /// <returns></returns>
        private static List<ConnectedEdges> EdgesConnectedToCores()
        {
            List<ConnectedEdges> connectedEdgesList = new List<ConnectedEdges>();
            try
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] activeTcpListeners = ipGlobalProperties.GetActiveTcpListeners();
                // Inbound side: keeps established connections whose local port is 6618, meaning
                // peers that connected to this node; each entry also carries the latency from
                // CommonHelpers.GetNetworkConnectionDelay.
                foreach (TcpConnectionInformation curItem in ipGlobalProperties.GetActiveTcpConnections().Where((TcpConnectionInformation tcpConn) => tcpConn.LocalEndPoint.Port == 6618 && tcpConn.State == TcpState.Established))
                {
                    try
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry(curItem.RemoteEndPoint.Address);
                        string IpAddress = curItem.RemoteEndPoint.Address.ToString();
                        int delay = CommonHelpers.GetNetworkConnectionDelay(IpAddress);
                        ConnectedEdges connectedEdges = new ConnectedEdges
                        {
                            FQDN = hostEntry.HostName,
                            IPAddress = IpAddress,
                            ConnectionLatency = delay
                        };
                        PrilaRiaLogger.Instance.log.Information("[GFCPerformanceDataCollector.EdgesConnectedToCores] TCP list Connected Core: FQDN: " + hostEntry.HostName + ", IPAddress = " + IpAddress);
                        connectedEdgesList.Add(connectedEdges);
                    }
                    catch (Exception ex)
                    {
                        // This path runs for any failure in the block above, including one from
                        // the latency call, and calls GetNetworkConnectionDelay again; if that
                        // throws here, the exception reaches the outer catch, which ends the scan
                        // and returns the edges found so far.
                        PrilaRiaLogger.Instance.log.Error("[GFCPerformanceDataCollector.EdgesConnectedToCores] DNS Label not available for the IP address : " + curItem.RemoteEndPoint.Address + ",Error Details : " + ex.Message);
                        string IpAddress = curItem.RemoteEndPoint.Address.ToString();
                        string defaultFQDN = "FQDN not available";
                        int delay = CommonHelpers.GetNetworkConnectionDelay(IpAddress);
                        ConnectedEdges connectedEdges = new ConnectedEdges
                        {
                            FQDN = defaultFQDN,
                            IPAddress = IpAddress,
                            ConnectionLatency = delay
                        };
                        PrilaRiaLogger.Instance.log.Information("[GFCPerformanceDataCollector]EdgesConnectedToCores] TCP list Connected Core: FQDN: " + defaultFQDN + ", IPAddress = " + IpAddress);
                        connectedEdgesList.Add(connectedEdges);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceDataCollector.EdgesConnectedToCores] Error occured while fetching connected edges.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return connectedEdgesList;
        }
        #endregion Private Methods

    }
}
