/*
 * Calls the route constraints and the XML data sources directly, without HTTP, against the policy
 * file the fixture installed. The constraint helper passes a value under one parameter name and
 * asks for URI resolution. The policy test traces how rule ids are allocated and how the
 * lastUpdated timestamp is compared. The job test shows what a metadata-only update keeps. Each
 * source test deletes all its entries before and after, because the file is shared with the route
 * tests in the same collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LMServerService.Models;
using LMServerService.PolicyConfig;
using LMServerService.PolicyConfig.PolicyException;
using LMServerService.PrepopJobConfig;
using LMServerService.Routing;
using Xunit;

namespace LMServerService.Tests
{
    /// <summary>The rules the routes rest on: route constraints and the policy and job XML data sources.</summary>
    [Collection("server")]
    public class RuleTests
    {
        private readonly ServerFixture _server;

        public RuleTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void Constraints_VersionIgnoresCase_AlphanumAllowsDashAndUnderscoreOnly()
        {
            // Puts the value under the parameter name p and asks the constraint about it, with no
            // request or route.
            bool Match(System.Web.Http.Routing.IHttpRouteConstraint c, object value) =>
                c.Match(null, null, "p", new Dictionary<string, object> { { "p", value } }, System.Web.Http.Routing.HttpRouteDirection.UriResolution);

            var version = new ApiVersionConstraint("v1");
            // v1 matches V1 because case is ignored, but a different version number does not
            // match.
            Assert.True(Match(version, "V1"));
            Assert.False(Match(version, "v2"));

            var alphanum = new AlphanumericConstraint();
            // Letters, digits, dash and underscore pass; a dot fails, and so does a missing value.
            Assert.True(Match(alphanum, "Docs_1-a"));
            Assert.False(Match(alphanum, "docs.1"));
            Assert.False(Match(alphanum, null));
        }

        [Fact]
        public void PolicySource_RuleIdsFollowLastId_AndTimestampDecidesModified()
        {
            var source = new PolicyXMLDataSource();
            source.DeleteAllPolicies();
            source.CreateOrUpdatePolicy("ids", new Policy("ids", "any", "true"));
            // Ids follow the last id used, not the count: after 1 and 2, deleting 2 still gives 3
            // next.
            Assert.Equal(1, source.CreateNewRule("ids", new Rule(0, RuleType.filePath, RuleCondition.contains, "a")));
            Assert.Equal(2, source.CreateNewRule("ids", new Rule(0, RuleType.filePath, RuleCondition.endswith, "b")));
            source.DeleteRule("ids", 2);
            Assert.Equal(3, source.CreateNewRule("ids", new Rule(0, RuleType.filePath, RuleCondition.isequalto, "c")));

            string stamp = XDocument.Load(_server.PolicyFile).Root.Attribute("lastUpdated").Value;
            // The file's own timestamp reports not modified; an older one reports modified and
            // returns the file's timestamp through the out parameter.
            Assert.Equal("SUCCESS_POLICY_NOT_MODIFIED", source.GetPolicyModifiedStatus(stamp, out string sent));
            Assert.Equal("SUCCESS_POLICY_MODIFIED", source.GetPolicyModifiedStatus("2001-01-01T00:00:00", out sent));
            Assert.Equal(stamp, sent);
            source.DeleteAllPolicies();
        }

        [Fact]
        public void PolicySource_MissingFileIsReportedAsNotFound()
        {
            string saved = _server.PolicyFile + ".saved";
            // Moves the file aside instead of deleting it, and restores it in finally so later
            // tests in the collection still find it.
            File.Move(_server.PolicyFile, saved);
            try
            {
                var error = Assert.Throws<PolicyManagementException>(() => new PolicyXMLDataSource().GetPolicies());
                Assert.Equal("ERROR_POLICY_FILE_NOT_FOUND", error.Message);
            }
            finally
            {
                File.Move(saved, _server.PolicyFile);
            }
        }

        [Fact]
        public void JobSource_MetadataOnlyUpdateDropsFilters_AndTimestampDecidesModified()
        {
            IPrePopJobDataSource source = new PpJobXMLDataSource();
            source.DeleteAllPrePopJobs();
            // The update below differs from this only in its third argument, 0 to 1.
            var filters = new PathFilters(@"\\srv\a", "1", "0", "2", ".tmp", "30");
            source.CreatePrePopJob(new PrePopulationJob("j", new[] { "*All*" }, filters, new JobFrequency("1", "1", "00:00"), "s", "e"));

            source.UpdatePrePopJob("j", new PrePopulationJob("j", new[] { "*All*" }, new PathFilters(@"\\srv\a", "1", "1", "2", ".tmp", "30"), new JobFrequency("1", "1", "00:00"), "s", "e"));

            var stored = source.GetPrePopJobDetails("j").Filters;
            // After that update the extension flag, last-modified time and extensions are reset
            // instead of keeping 2, 30 and .tmp.
            Assert.Equal(ExtensionType.NoVal, stored.ExtensionFlag);
            Assert.Equal(0UL, stored.LastModifiedTime);
            Assert.Null(stored.Extensions);

            string stamp = XDocument.Parse(source.GetPrePopJobAsString()).Root.Attribute("lastUpdated").Value;
            // Given the file's current stamp, the status reports no change.
            Assert.False(source.GetJobModifiedStatus(stamp));
            source.DeleteAllPrePopJobs();
        }
    }
}
