/*
 * Collects the state of the node on each run and uploads it as metric points to the core or edge
 * lake category chosen by Globals.GFCRole. Start first sends Windows service statuses on their
 * own. It then builds a second batch with TUM process counters, the same statuses, and
 * role-specific data: live TCP links on port 6618 for connected edges or matching configured
 * cores, plus SMB share counters on an edge. All sources are read fresh on each call.
 * IngestMetadata results are not read here, so upload failures appear only in its log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GfcCIAgentService;

namespace GfcCIAgentService
{
    public class GFCPerformanceMonitor : IMonitor
    {
        List<Object> metricsList;
        public GFCPerformanceMonitor()
        {
            metricsList = new List<object>();
        }
        /// <summary>
        /// The role test uses a case-sensitive Contains, so a value holding both "core" and "edge"
        /// runs both branches. In that case the edge upload resends everything already in the
        /// shared list, including the core data. A failure to read TUM counters aborts the run
        /// after the first service upload has already gone out, and is logged and rethrown.
        /// </summary>
        public void Start()
        {
            PrilaRiaLogger.Instance.log.Information("^^^^^[GFCPerformanceMonitor.Start()] Execution started.");
            List<Object> dataPointList = new List<object>();
            try
            {
                SendGFCServicesPerformanceData();

                //Add TUM performance counters
                InfluxDataFormat influxdata = new InfluxDataFormat();
                influxdata = GetTUMProcessPerformanceCounters();
                dataPointList.Add(influxdata);

                foreach (var item in GetGFCServices())
                {
                    // A data point that fails to build is dropped without logging, and the loop
                    // goes on.
                    try
                    {
                        Type GFCType = typeof(GFCServices);
                        influxdata = new InfluxDataFormat();
                        influxdata = DataBuilderHelper.ObjectBasedDataBuilder(GFCType, item, true);
                        dataPointList.Add(influxdata);
                    }
                    catch
                    {
                    }
                }

                if (Globals.GFCRole.Contains("core"))
                {
                    // Each established inbound connection gives one ConnectedEdges point, so an
                    // edge with two open connections appears twice.
                    foreach (var item in EdgesConnectedToCores())
                    {
                        try
                        {
                            Type GFCType = typeof(ConnectedEdges);
                            InfluxDataFormat data = new InfluxDataFormat();
                            data = DataBuilderHelper.ObjectBasedDataBuilder(GFCType, item, true);
                            dataPointList.Add(data);
                        }
                        catch
                        {
                        }
                    }
                    CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.CORE, dataPointList);
                }

                if (Globals.GFCRole.Contains("edge"))
                {
                    var connectedCore = CommonHelpers.GetCoresConfiguredToEdge();
                    var rslt = CoresConnectedToEdges();

                    // Cross-joins every configured core with every live link. A configured core is
                    // kept when its IPAddress_FQDN equals the resolved host name, ignoring case
                    // and outer spaces, or exactly equals the remote IP. A core matched by two
                    // links is kept twice, and a core with no live link is dropped.
                    var unionRslt = connectedCore.SelectMany(obj1 => rslt, (obj1, obj2) => new
                    {
                        obj1 = obj1,
                        obj2 = obj2
                    })
                                              .Where(e => (e.obj1.IPAddress_FQDN.ToLower().Trim() == e.obj2.FQDN.ToLower().Trim()) ||
                                                           e.obj1.IPAddress_FQDN == e.obj2.IPAddress)
                                              .Select(e => (e.obj1));
                    PrilaRiaLogger.Instance.log.Information("Final ConnectedCore List Count : " + unionRslt.Count().ToString());
                    foreach (var item in unionRslt)

                    {
                        try
                        {
                            PrilaRiaLogger.Instance.log.Information("Final ConnectedCore List: FabricID : " + item.FabricID + ", IPAddress_FQDN : " + item.IPAddress_FQDN);
                            Type GFCType = typeof(ConnectedCores);
                            InfluxDataFormat data = new InfluxDataFormat();
                            data = DataBuilderHelper.ObjectBasedDataBuilder(GFCType, item, true);
                            dataPointList.Add(data);
                        }
                        catch
                        {
                        }
                    }

                    InfluxDataFormat influxSMBCounter = new InfluxDataFormat();
                    influxSMBCounter = GetSMBServerSharesPerfCounters();
                    dataPointList.Add(influxSMBCounter);

                    CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.EDGE, dataPointList);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCPerformanceMonitor.Start] Error occured while sending services details to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw;
            }
            PrilaRiaLogger.Instance.log.Information("[GFCPerformanceMonitor.Start] Execution completed successfully.");
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Sends only the service statuses as a separate batch, to CORE and/or EDGE by the same
        /// Contains test, before Start builds its larger batch. Any exception is logged and
        /// swallowed, so Start continues even if this step fails.
        /// </summary>
        private void SendGFCServicesPerformanceData()
        {
            List<Object> dataPointList = new List<object>();
            try
            {
                //Get GFC Services performance Data
                foreach (var item in GetGFCServices())
                {
                    try
                    {
                        Type GFCType = typeof(GFCServices);
                        InfluxDataFormat influxdata = new InfluxDataFormat();
                        influxdata = DataBuilderHelper.ObjectBasedDataBuilder(GFCType, item, true);
                        dataPointList.Add(influxdata);
                    }
                    catch
                    {
                    }
                }

                if (Globals.GFCRole.Contains("core"))
                {
                    CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.CORE, dataPointList);
                }

                if (Globals.GFCRole.Contains("edge"))
                {
                    CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.EDGE, dataPointList);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[SendGFCServicesPerformanceData] Error occured while sending services details to CI.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }

        #region GetData

        /// <summary>
        /// Queries four services in a fixed order. The first one that cannot be read throws, and
        /// the catch returns the list as built so far. For example, if LMCService is not installed,
        /// the list holds TService and IxdaDorService only, and LMSService is never queried.
        /// </summary>
        private List<GFCServices> GetGFCServices()
        {
            List<GFCServices> ServicesList = null;
            ServicesList = new List<GFCServices>();
            try
            {
                ServicesList.Add(GetGFCServiceDetails("TService"));
                ServicesList.Add(GetGFCServiceDetails("IxdaDorService"));
                ServicesList.Add(GetGFCServiceDetails("LMCService"));
                ServicesList.Add(GetGFCServiceDetails("LMSService"));
            }
            catch
            {
            }

            return ServicesList;
        }

        /// <summary>
        /// Reads the service's name, display name and status from the service controller.
        /// StatusCode is the numeric ServiceControllerStatus, such as 1 for Stopped and 4 for
        /// Running. Errors are logged and rethrown to GetGFCServices.
        /// </summary>
        private GFCServices GetGFCServiceDetails(string ServiceName)
        {
            GFCServices services = new GFCServices();
            try
            {
                var svc = new ServiceController(ServiceName);

                services.ServiceName = svc.ServiceName;
                services.DisplayName = svc.DisplayName;
                services.Status = svc.Status.ToString();
                services.StatusCode = (int)svc.Status;
            }
            catch (Exception ex)
            {
                string errorMessage = "[GFCServicesMonitor.GetGFCServiceDetails] Error occured while fetching services details for Service : " + ServiceName;
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw;
            }
            return services;
        }

        /// <summary>
        /// Asks PerformanceCounterDataBuilder for the tum_process point. The builder reports
        /// problems through its out message, and a non-empty message is turned into an exception.
        /// That exception is logged by message only and rethrown, ending Start.
        /// </summary>
        private InfluxDataFormat GetTUMProcessPerformanceCounters()
        {
            InfluxDataFormat influxdata = new InfluxDataFormat();
            try
            {
                var msg = "";
                influxdata = DataBuilderHelper.PerformanceCounterDataBuilder("tum_process", "Process", "tum", out msg);
                if (msg != "")
                {
                    throw new Exception(msg);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GetTUMProcessPerformanceCounters] An error occurred while processing TUM Process data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
                throw;
            }
            return influxdata;
        }


        /// <summary>
        /// Only SocketException is caught, so any other lookup error reaches the caller and stops
        /// the enumeration of connections.
        /// </summary>
        private static IPHostEntry GetHostEntryOrAddress(IPAddress address)
        {
            try
            {
                return Dns.GetHostEntry(address);
            }
            catch (SocketException)
            {
                return new IPHostEntry { HostName = address.ToString() };
            }
        }

        /// <summary>
        /// Outgoing established connections to remote port 6618 are taken as core links.
        /// A failed reverse lookup falls back to the remote IP address as the host name.
        /// </summary>
        private static List<NodeDetails> CoresConnectedToEdges()
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] endPoints = properties.GetActiveTcpListeners();
            var tcpConnections = properties.GetActiveTcpConnections()
                                 .Where(tcpConn => tcpConn.RemoteEndPoint.Port == 6618
                                                    && tcpConn.State == TcpState.Established);

            List<NodeDetails> retList = new List<NodeDetails>();

            foreach (var tcpConn in tcpConnections)
            {
                IPHostEntry host = GetHostEntryOrAddress(tcpConn.RemoteEndPoint.Address);
                string ipAddress = tcpConn.RemoteEndPoint.Address.ToString();
                var nodeDetails = new NodeDetails { FQDN = host.HostName, IPAddress = ipAddress };
                PrilaRiaLogger.Instance.log.Information("[CoresConnectedToEdges()] TCP list Connected Core: FQDN: " + host.HostName + ", IPAddress = " + ipAddress);
                retList.Add(nodeDetails);
            }


            return retList;
        }


        /// <summary>
        /// Counterpart of CoresConnectedToEdges for a core: it takes established connections whose
        /// local port is 6618, that is, links other hosts opened to this node. For each it records
        /// the remote host name, or the IP when reverse lookup fails, together with the remote IP.
        /// </summary>
        private static List<ConnectedEdges> EdgesConnectedToCores()
        {
            List<ConnectedEdges> retList = new List<ConnectedEdges>();

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] endPoints = properties.GetActiveTcpListeners();
            var tcpConnections = properties.GetActiveTcpConnections()
                                 .Where(tcpConn => tcpConn.LocalEndPoint.Port == 6618
                                                    && tcpConn.State == TcpState.Established);

            foreach (var tcpConn in tcpConnections)
            {
                IPHostEntry host = GetHostEntryOrAddress(tcpConn.RemoteEndPoint.Address);
                string ipAddress = tcpConn.RemoteEndPoint.Address.ToString();
                var nodeDetails = new ConnectedEdges { FQDN = host.HostName, IPAddress = ipAddress };
                retList.Add(nodeDetails);
            }

            return retList;
        }

        #endregion

        #region Other Methods
        /// <summary>
        /// Fills the smbserver point through WMIBasedDataBuilder, which takes the format by
        /// reference. WQL string literals write a backslash doubled, so the query's four and two
        /// backslashes reach WMI as two and one.
        /// </summary>
        private InfluxDataFormat GetSMBServerSharesPerfCounters()
        {
            InfluxDataFormat influxdata = new InfluxDataFormat();
            try
            {
                // Matches the counter instance of the FASTData share, which Windows names "\\*\FASTData".
                // Failures are logged, and an empty InfluxDataFormat is still returned and added.
                string query = @"SELECT * FROM Win32_PerfRawData_Counters_SMBServerShares Where Name = '\\\\*\\FASTData'";
                DataBuilderHelper.WMIBasedDataBuilder("smbserver", query, ref influxdata);
            }
            catch (Exception ex)
            {
                string errorMessage = "[GetSMBServerSharesPerfCounters] An error occurred while processing Processor data counters.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.Message);
            }
            return influxdata;
        }


        #endregion
    }
}
