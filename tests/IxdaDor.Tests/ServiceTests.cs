using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace IxdaDor.Tests
{
    /// <summary>
    /// The service's own start (TappScheduler.Start, which IxdaDorService.OnStart calls) and what it sets going.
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
            edge.WriteJobs(Edge.Job("DUE1", "*All*", "0", "", "", DateTime.Now.AddSeconds(20), "1", ".txt"),
                           Edge.Job("OLD1", "*All*", "0", "", "", DateTime.Now.AddDays(-2)));

            // The licence server's DELETE route, on another port with the licence server's certificate.
            string certDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            File.Copy(Path.Combine(certDir, "443.cer"), Path.Combine(certDir, "8443.cer"), true);
            File.Copy(Path.Combine(certDir, "443.pvk"), Path.Combine(certDir, "8443.pvk"), true);
            Edge.SetRegistry(@"Software\Briririo\LicenseClient", "LicenseServer", "127.0.0.1:8443");
            var requests = new BlockingCollection<string>();
            using (var lms = new HttpListener())
            {
                lms.Prefixes.Add("https://127.0.0.1:8443/lms/");
                lms.Start();
                Task.Run(() =>
                {
                    HttpListenerContext context = lms.GetContext();
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    context.Response.Close();
                });

                var scheduler = new TappScheduler();
                Assert.True(scheduler.Start());
                try
                {
                    Assert.True(requests.TryTake(out string request, 15000));
                    Assert.Equal("DELETE /lms/api/v1/pplmsjob/OLD1", request);
                    Assert.True(Edge.FileLogContains("Job ID : DUE1 fetched 2 file(s)", 40));
                }
                finally
                {
                    scheduler.Stop();
                    File.Delete(Path.Combine(certDir, "8443.cer"));
                    File.Delete(Path.Combine(certDir, "8443.pvk"));
                }
            }
        }

        [Fact]
        public void Start_OnAMachineThatIsNoEdge_SchedulesNothing()
        {
            new Edge(isClient: "No");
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
            var other = new HubConnection("http://127.0.0.1:6688/");
            try
            {
                // A second edge joins the hub.
                var received = new BlockingCollection<string>();
                IHubProxy hub = other.CreateHubProxy("IxdaDorHub");
                hub.On<string>("RecieveBroadcastMessage", received.Add);
                other.Start().Wait(10000);
                Assert.Equal("127.0.0.1", Edge.Registry(@"Briririo\Tum\Client\Sysid", "ClientsConnected"));

                // A transfer finished by SYSTEM is not shared; one finished by a user is sent to the other edge.
                if (!EventLog.SourceExists("TUM"))
                {
                    EventLog.CreateEventSource("TUM", "Briririo");
                }
                using (var log = new EventLog("Briririo") { Source = "TUM" })
                {
                    log.WriteEvent(new EventInstance(1073742104, 0), "Result=SUCCESS:Filename=" + file + ".system:SID=S-1-5-18\n");
                    log.WriteEvent(new EventInstance(1073742104, 0), "Result=SUCCESS:Filename=" + file + ":SID=S-1-5-21-1-1001\n");
                }
                Assert.True(received.TryTake(out string path, 15000));
                Assert.Equal(file, path);

                // A transfer sent by the other edge makes this edge fetch the file.
                hub.Invoke("Send", file).Wait(10000);
                Assert.True(Edge.FileLogContains("Fetched \\\\?\\" + file, 15));
            }
            finally
            {
                other.Stop();
                scheduler.Stop();
            }
        }
    }
}
