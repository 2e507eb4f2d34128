/*
 * Integration tests that start the edge service inside the test process and watch what it does:
 * requests arriving at an HTTPS listener on the licence server address, lines in the file-process
 * log, and messages over the SignalR hub. OnStart and OnStop are not public, so they are reached
 * by reflection. Each test builds a fresh Edge first, so the registry and folders are in place
 * before the service reads them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace IxdaDor.Tests
{
    /// <summary>
    /// The service's own start (IxdaDorService.OnStart, which runs TappScheduler.Start) and what it sets going.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void Start_LoadsJobFileIntoQuartz_DueJobReadsItsFiles_ExpiredOneTimeJobDeletedOnLms()
        {
            var edge = new Edge();
            File.WriteAllText(Path.Combine(edge.Share, "a.txt"), "a");
            File.WriteAllText(Path.Combine(edge.Share, "sub", "c.txt"), "c");
            File.WriteAllText(Path.Combine(edge.Share, "d.log"), "d");
            // DUE1 is due in 20 seconds and filters on .txt with extension flag 1. So a.txt and
            // sub\c.txt count and d.log does not, giving 2 files. OLD1 started two days ago, and a
            // DELETE for it is expected.
            edge.WriteJobs(Edge.Job("DUE1", "*All*", "0", "", "", DateTime.Now.AddSeconds(20), "1", ".txt"),
                           Edge.Job("OLD1", "*All*", "0", "", "", DateTime.Now.AddDays(-2)));

            // A stand-in for the licence server on another port, which refuses; it serves with the certificate that
            // setup.sh made for the licence server on 443 (Mono's HttpListener loads it once and keeps it).
            Edge.SetRegistry(@"Software\Briririo\LicenseClient", "LicenseServer", "127.0.0.1:8443");
            var requests = new BlockingCollection<string>();
            using (var lms = new HttpListener())
            {
                lms.Prefixes.Add("https://127.0.0.1:8443/lms/");
                typeof(HttpListener).GetMethod("LoadCertificateAndKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lms, new object[] { IPAddress.Loopback, 443 });
                lms.Start();
                // Answers exactly one request, recording its method and path before replying 404.
                Task.Run(() =>
                {
                    HttpListenerContext context = lms.GetContext();
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                });

                var service = new IxdaDorService();
                typeof(IxdaDorService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                try
                {
                    // Waits up to 15 seconds for the DELETE, then up to 40 for DUE1's run, which
                    // first comes due 20 seconds after the jobs were written.
                    Assert.True(requests.TryTake(out string request, 15000));
                    Assert.Equal("DELETE /lms/api/v1/pplmsjob/OLD1", request);
                    Assert.True(Edge.FileLogContains("Job ID : DUE1 fetched 2 file(s)", 40));
                }
                finally
                {
                    // OnStop runs in finally, so the scheduler's work doesn't carry on into later
                    // tests when an assertion fails.
                    typeof(IxdaDorService).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
                }
            }
        }

        [Fact]
        public void Start_OnAMachineThatIsNoEdge_SchedulesNothing()
        {
            new Edge(isClient: "No");
            // With Isclient set to No, Start returns false.
            Assert.False(new TappScheduler().Start());
        }

        [Fact]
        public void Start_OnMasterEdge_HubOn6688SharesFinishedTransfersBetweenEdges()
        {
            var edge = new Edge(isMaster: "Yes");
            string file = Path.Combine(edge.Share, "a.txt");
            File.WriteAllText(file, "a");
            var scheduler = new TappScheduler();
            Assert.True(scheduler.Start());
            // Once Start returns true on a master edge, its hub is expected on port 6688.
            var other = new HubConnection("http://127.0.0.1:6688/");
            try
            {
                // A second edge joins the hub.
                var received = new BlockingCollection<string>();
                IHubProxy hub = other.CreateHubProxy("IxdaDorHub");
                // The client method name must match the one the hub calls, spelling included, or
                // nothing is received.
                hub.On<string>("RecieveBroadcastMessage", received.Add);
                other.Start().Wait(10000);
                // Joining records the client's address in ClientsConnected.
                Assert.Equal("127.0.0.1", Edge.Registry(@"Briririo\Tum\Client\Sysid", "ClientsConnected"));

                // A transfer finished by SYSTEM is not shared; one finished by a user is sent to the other edge.
                if (!EventLog.SourceExists("TUM"))
                {
                    EventLog.CreateEventSource("TUM", "Briririo");
                }
                using (var log = new EventLog("Briririo") { Source = "TUM" })
                {
                    // Both events use the service's instance ID. The first comes from the
                    // LocalSystem SID S-1-5-18 and the second from a user SID. Only the second's
                    // path comes back over the hub, exactly equal to file.
                    log.WriteEvent(new EventInstance(IxdaDor.Helpers.SubConstants.EVNT_INST_ID, 0), "Result=SUCCESS:Filename=" + file + ".system:SID=S-1-5-18\n");
                    log.WriteEvent(new EventInstance(IxdaDor.Helpers.SubConstants.EVNT_INST_ID, 0), "Result=SUCCESS:Filename=" + file + ":SID=S-1-5-21-1-1001\n");
                }
                Assert.True(received.TryTake(out string path, 15000));
                Assert.Equal(file, path);

                // A transfer sent by the other edge makes this edge fetch the file.
                hub.Invoke("Send", file).Wait(10000);
                // The fetch is logged with the \\?\ prefix in front of the path that was sent.
                Assert.True(Edge.FileLogContains("Fetched \\\\?\\" + file, 15));
            }
            finally
            {
                // Both the client and the scheduler are stopped even when an assertion fails.
                other.Stop();
                scheduler.Stop();
            }
        }
    }
}
