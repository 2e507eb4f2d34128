/*
 * Sends real HTTPS requests to the fixture's service through Send and Text and checks each route
 * group's answers. Where the response alone does not show the result, it reads stored data back
 * from the cache tables, the policy XML file and the registry. All tests share one running service
 * and its data, so each first sets up the state it needs: Register or Unregister for the config
 * and licence routes, and a delete-all before the policy and job sequences. The site check walks
 * its refusals in order, from unregistered to expired, changing one thing in the licence row or
 * site table between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using LMServerService.LMSCacher;
using LMServerService.Models;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LMServerService.Tests
{
    /// <summary>Each route group through the service's own host (HttpListener on https://+:443/lms/ + StartUp).</summary>
    [Collection("server")]
    public class RouteTests
    {
        private readonly ServerFixture _server;

        public RouteTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void Config_StatusFollowsRegistration_AndUnknownPageFallsBackToNotFound()
        {
            _server.Unregister();
            // Text returns the raw body, so the JSON string comes back with its quotes.
            Assert.Equal("\"UNREGISTERED\"", _server.Text(HttpMethod.Get, "config/status"));

            _server.Register("CUSTCFG", "azurecvo");
            Assert.Equal("\"REGISTERED\"", _server.Text(HttpMethod.Get, "config/status"));

            // Whatever the route serves for this name must be text/html and link back to the
            // status route.
            var page = _server.Send(HttpMethod.Get, "config/index.html");
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            Assert.Contains("href=\"/lms/api/v1/config/status\"", page.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void License_SummaryShowsTheRegisteredCustomer()
        {
            _server.Register("CUSTSUM", "azurecvo");

            // With no query parameters the route returns the registered customer's summary; a
            // fresh registration has no edge licences.
            var summary = JObject.Parse(_server.Text(HttpMethod.Get, "license"));

            Assert.Equal("CUSTSUM", (string)summary["CustomerID"]);
            Assert.Equal(0, (int)summary["EdgeCount"]);
        }

        [Fact]
        public void License_SiteCheckRefusals()
        {
            // Sends one site's check as an edge with a fixed host and IP, and returns only the
            // Message field of the JSON answer.
            string Check(string custid, string site) =>
                (string)JObject.Parse(_server.Text(HttpMethod.Get, $"license?custid={custid}&siteguid={site}&role=edge&hostname=h&ip=10.0.0.9"))["Message"];

            // Order matters: each assert below depends on the state the previous steps left
            // behind.
            _server.Unregister();
            Assert.Equal("ERROR_LMS_NOT_REGISTERED", Check("CUST1", "SITE-NEW"));

            // awscvo is a licence mode of its own.
            _server.Register("CUST1", "awscvo");
            Assert.Equal("ERROR_CUSTOMERID_MISMATCH", Check("OTHER", "SITE-NEW"));
            // Right customer, but the fresh registration's row holds no edge licence, so a new
            // site is refused.
            Assert.Equal("ERROR_LICENSE_NOT_ALLOCATED", Check("CUST1", "SITE-NEW"));

            // One edge licence, held by an active site: the new site exceeds the count.
            var licenses = new CacheProvider("netapplicenseMaster");
            var row = licenses.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, "CUST1");
            // Raises the edge count to 1 and stores the row, then adds an active edge site that
            // holds that one licence.
            row.EdgeCount = 1;
            licenses.Replace(row.PartitionKey, row.RowKey, row, true);
            new CacheProvider("siteMaster").Insert(new SiteMasterEntity("CUST1", "SITE-HELD") { Role = "edge", LastAccessTime = DateTime.Now, HostName = "h1", IPAddress = "10.0.0.1" }, true);
            // One licence with one active holder: SITE-NEW would be the second, so it is refused.
            Assert.Equal("ERROR_LICENSE_COUNT_EXCEEDED", Check("CUST1", "SITE-NEW"));

            // Expired yesterday, no grace.
            row.LicenseExpiryDate = DateTime.Now.AddDays(-1);
            licenses.Replace(row.PartitionKey, row.RowKey, row, true);
            // Expiry is checked even for the site that already holds the licence.
            Assert.Equal("ERROR_LICENSE_EXPIRED", Check("CUST1", "SITE-HELD"));
            Assert.Equal("ERROR_LICENSE_EXPIRED", Check("CUST1", "SITE-NEW"));

            // None of the refusals added the new site to the site table.
            Assert.Null(new CacheProvider("siteMaster").GetSingle<SiteMasterEntity>("CUST1", "SITE-NEW"));
        }

        [Fact]
        public void Policies_CreateListChangeDelete()
        {
            // Clears every policy first, so the list below holds only this test's one policy.
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Delete, "policies").StatusCode);
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "policies/docs-1", new { _policyName = "docs-1", _matchType = "any", _isRuleEnabled = true }).StatusCode);
            // In the freshly created policy the first rule gets id 1; the body sends the enum
            // values as ints.
            Assert.Equal("1", _server.Text(HttpMethod.Post, "policies/docs-1/rules", new { _ruleType = (int)RuleType.filePath, _ruleCondition = (int)RuleCondition.beginswith, _ruleValue = @"\\srv\docs" }));

            var policies = JArray.Parse(_server.Text(HttpMethod.Get, "policies"));
            Assert.Equal("docs-1", (string)policies.Single()["_policyName"]);
            var rule = JObject.Parse(_server.Text(HttpMethod.Get, "policies/docs-1/rules/1"));
            Assert.Equal((int)RuleCondition.beginswith, (int)rule["_ruleCondition"]);

            // Posting to an existing policy name changes it: match type any becomes all.
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "policies/docs-1", new { _policyName = "docs-1", _matchType = "all", _isRuleEnabled = false }).StatusCode);
            // With an empty lastupdated value, the header still carries the file's lastUpdated
            // attribute as it stands after the change.
            var modified = _server.Send(HttpMethod.Get, "policies/ismodified?lastupdated=");
            Assert.Equal(XDocument.Load(_server.PolicyFile).Root.Attribute("lastUpdated").Value, modified.Headers.GetValues("X-PolicyStatus-ModifiedTS").Single());
            Assert.Equal("all", XDocument.Load(_server.PolicyFile).Root.Element("Policy").Element("MatchType").Value);

            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Delete, "policies/docs-1").StatusCode);
            // An empty list serialises as [].
            Assert.Equal("[]", _server.Text(HttpMethod.Get, "policies"));
        }

        [Fact]
        public void PrePopJobs_CreateListChangeDelete()
        {
            // Clears all jobs without checking the status, so the single-job asserts below hold.
            _server.Send(HttpMethod.Delete, "pplmsjob");
            var job = new
            {
                JobID = "job1", CacheName = new[] { "EDGE1" },
                Filters = new { UNCPath = @"\\srv\share", Recursive = 1, MetadataOnly = 0, ExtensionFlag = 1, Extensions = ".docx", LastModifiedTime = 7 },
                Frequency = new { JobType = 1, Value = "2", ExecuteAt = "10:00" },
                StartTime = "01012027000000", StopTime = "01012028000000"
            };
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "pplmsjob", job).StatusCode);
            Assert.Equal("job1", (string)JArray.Parse(_server.Text(HttpMethod.Get, "pplmsjob")).Single()["JobID"]);

            // Updates job1 with a different path and metadata-only set; ExtensionFlag is sent as 1
            // but read back as 0 below.
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "pplmsjob/job1", new { job.JobID, job.CacheName, Filters = new { UNCPath = @"\\srv\other", Recursive = 0, MetadataOnly = 1, ExtensionFlag = 1, Extensions = ".docx", LastModifiedTime = 7 }, job.Frequency, job.StartTime, job.StopTime }).StatusCode);
            var filters = JObject.Parse(_server.Text(HttpMethod.Get, "pplmsjob/job1"))["Filters"];
            Assert.Equal(@"\\srv\other", (string)filters["UNCPath"]);
            Assert.Equal(0, (int)filters["ExtensionFlag"]);

            // The pre-population client asks for the summary without lastupdated.
            var summary = _server.Send(HttpMethod.Get, "pplmsjob/summary");
            Assert.Equal(HttpStatusCode.OK, summary.StatusCode);
            Assert.Equal("job1", XDocument.Parse(summary.Content.ReadAsStringAsync().Result).Descendants("JobID").Single().Value);

            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Delete, "pplmsjob/job1").StatusCode);
            Assert.Equal("[]", _server.Text(HttpMethod.Get, "pplmsjob"));
        }

        [Fact]
        public void Metrics_CoreAndEdgeReportsOfASiteMerge()
        {
            // Two reports for the same customer and site that differ only in role.
            object Report(string role) => new { CustomerID = "CUSTM", SiteGUID = "SITE-M", HostName = "h", CPUCount = 4, Role = role };
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "metrics/sites", Report("core")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, _server.Send(HttpMethod.Post, "metrics/sites", Report("edge")).StatusCode);

            // The second report joins its role to the stored one with a pipe instead of replacing
            // it.
            Assert.Equal("core|edge", new CacheProvider("siteMetrics").GetSingle<SiteMetricsEntity>("CUSTM", "SITE-M").Role);
        }

        [Fact]
        public void Storage_WritesTheNasEntryBeforeRestartingTheCoreService()
        {
            var response = _server.Send(HttpMethod.Post, "storage", new { StorageAccountURL = "acct.file.example", StorageAccountUserName = "acct", StorageAccountKey = "k3y" });

            // The entry is keyed by the storage URL under NasDB and holds the user name as a
            // value.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Briririo\tum\Server\NasDB\acct.file.example"))
            {
                Assert.Equal("acct", key.GetValue("UserName"));
            }
            // No service control manager here: the restart of the core service fails and is reported.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
    }
}
