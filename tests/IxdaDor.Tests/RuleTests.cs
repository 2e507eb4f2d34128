/*
 * Tests the pre-population job code. QuartzManager turns each JobFrequency into a Quartz cron
 * trigger for every share path that exists. PpJobXMLDataSource reads the jobs file and keeps the
 * jobs meant for this host. JobManager.FetchFiles counts the files that pass a job's filters. Each
 * test first builds an Edge helper, whose Share directory and WriteJobs calls supply the files
 * this code reads. The scheduler test checks triggers through the default Quartz scheduler, where
 * QuartzManager's triggers are expected to appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using IxdaDor.Helpers;
using IxdaDor.Models;
using LMServerService.Models;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;

namespace IxdaDor.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AddJobToScheduler_TurnsEachFrequencyIntoItsCronString_AndSkipsJobsWithoutAPath()
        {
            var edge = new Edge();
            // A second server id with the same share: the job is scheduled once per path.
            Edge.SetRegistry(@"Briririo\tum\Client\Serverdb\srv2", "", "");
            // The second server's share directory must exist, because a job is not scheduled for a
            // path that does not exist. Its path is the first share with srv1 swapped for srv2.
            Directory.CreateDirectory(edge.Share.Replace("srv1", "srv2"));
            var quartz = new QuartzManager();
            // From 2031-03-15 14:30:05, the ONCE cron is "5 30 14 15 3 ? 2031": seconds, minutes,
            // hours, day of month, month, no weekday, and year.
            DateTime start = new DateTime(2031, 3, 15, 14, 30, 5);
            var cases = new[]
            {
                new { Id = "ONCE", Frequency = new JobFrequency("0", "", ""), Cron = "5 30 14 15 3 ? 2031" },
                new { Id = "DAILY", Frequency = new JobFrequency("1", "two days", "01:02:03"), Cron = "03 02 01 */2 * ?" },
                new { Id = "WEEKLY", Frequency = new JobFrequency("2", "Friday", "23:00:00"), Cron = "00 00 23 ? * 6" },
                new { Id = "MONTHLY", Frequency = new JobFrequency("3", "15th", "06:30:00"), Cron = "00 30 06 15 * ?" },
            };
            // StdSchedulerFactory returns the default scheduler, and the triggers are read from
            // there instead of through QuartzManager.
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().Result;
            foreach (var c in cases)
            {
                // Start and stop are given as MMddyyyyHHmmss. The last PathFilters value,
                // 5000000000, comes back as LastModifiedTime and does not fit in 32 bits.
                var job = new PrePopulationJob(c.Id, new[] { "*All*" }, new PathFilters("share\\docs", "1", "0", "0", "5000000000"), c.Frequency,
                    start.ToString("MMddyyyyHHmmss"), start.AddDays(60).ToString("MMddyyyyHHmmss"));
                Assert.True(quartz.AddJobToScheduler(job));
                // Triggers are found by the job id; the first match is the one checked.
                TriggerKey key = scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup()).Result.First(k => k.Name == c.Id);
                Assert.Equal(c.Cron, ((ICronTrigger)scheduler.GetTrigger(key).Result).CronExpressionString);
            }
            var scheduled = quartz.GetJobSchedulerList();
            // Four jobs times two server paths gives eight scheduled entries.
            Assert.Equal(8, scheduled.Count);
            Assert.Equal(5000000000UL, scheduled[0].Filters.LastModifiedTime);
            // Removing a job removes it under each path it was scheduled for.
            quartz.RemoveJobFromScheduler(scheduled.First(j => j.JobID == "ONCE"));
            // ONCE is removed under both paths: 8 − 2 = 6.
            Assert.Equal(6, quartz.GetJobSchedulerList().Count);
            var missing = new PrePopulationJob("NOPATH", new[] { "*All*" }, new PathFilters("no\\such", "1", "0", "0", "0"), cases[1].Frequency,
                start.ToString("MMddyyyyHHmmss"), start.AddDays(60).ToString("MMddyyyyHHmmss"));
            // The path no\such exists under no share, so nothing is scheduled and the call returns
            // false.
            Assert.False(quartz.AddJobToScheduler(missing));
            // Passing null removes every job.
            quartz.RemoveAllJobsFromScheduler(null);
            Assert.Empty(quartz.GetJobSchedulerList());
        }

        [Fact]
        public void GetPrePopJobs_KeepsJobsForAllEdgesAndThisHost_AndReportsMissingOrBrokenFiles()
        {
            var edge = new Edge();
            var source = new PpJobXMLDataSource();
            // Before WriteJobs there is no job file, and the exception message names that case.
            Assert.Equal("ERROR_PREPOP_JOB_FILE_NOT_FOUND", Assert.Throws<PrepopJobManagementException>(() => source.GetPrePopJobs()).Message);

            DateTime start = new DateTime(2031, 3, 15, 14, 30, 5);
            // J1 targets all edges, J2 this host's name in upper case, and J3 another host. Only
            // J1 and J2 come back, in file order.
            edge.WriteJobs(Edge.Job("J1", "*All*", "2", "monday", "10:00:00", start, "2", ".tmp,.bak"),
                           Edge.Job("J2", Dns.GetHostName().ToUpper(), "1", "day", "01:00:00", start),
                           Edge.Job("J3", "OTHERHOST", "1", "day", "01:00:00", start));
            var jobs = source.GetPrePopJobs();
            Assert.Equal(new[] { "J1", "J2" }, jobs.Select(j => j.JobID));
            // J1 has weekly type 2 with "monday" and an exclusion list taken over unchanged;
            // Recursive reads as 1.
            Assert.Equal(ExtensionType.Exclude, jobs[0].Filters.ExtensionFlag);
            Assert.Equal(".tmp,.bak", jobs[0].Filters.Extensions);
            Assert.Equal(1u, jobs[0].Filters.Recursive);
            Assert.Equal(2u, jobs[0].Frequency.JobType);
            Assert.Equal("monday", jobs[0].Frequency.Value);
            // StartTime comes back as MMddyyyyHHmmss: 2031-03-15 14:30:05 gives "03152031143005".
            Assert.Equal("03152031143005", jobs[0].StartTime);
            // J2 was given no extension list and reads as null, not as an empty string.
            Assert.Null(jobs[1].Filters.Extensions);

            // A job holding only its id lacks the other elements, so reading it fails with the XML
            // operation error.
            edge.WriteJobs("<Job id=\"J4\"><JobID>J4</JobID></Job>");
            Assert.Equal("ERROR_INVALID_XML_OPERATION", Assert.Throws<PrepopJobManagementException>(() => source.GetPrePopJobs()).Message);
        }

        [Fact]
        public void FetchFiles_AppliesRecursiveExtensionAndLastModifiedFilters()
        {
            var edge = new Edge();
            foreach (string name in new[] { "a.txt", "b.doc", "sub/c.txt", "old.txt" })
            {
                // sub/c.txt lies in a subfolder, so only recursive runs count it.
                File.WriteAllText(Path.Combine(edge.Share, name), name);
            }
            // old.txt is dated two days back so the last-modified filter below can drop it.
            File.SetLastWriteTime(Path.Combine(edge.Share, "old.txt"), DateTime.Now.AddDays(-2));

            // Recursive, excluding .doc: a.txt, sub/c.txt and old.txt, which makes 3.
            Assert.Equal(3, JobManager.FetchFiles(new JobModel { UNCPath = edge.Share, Recursive = 1, ExtensionFlag = ExtensionType.Exclude, Extensions = ".doc" }));
            // The include list has a space after its comma and still matches b.doc; only the top
            // level is searched, which makes 1.
            Assert.Equal(1, JobManager.FetchFiles(new JobModel { UNCPath = edge.Share, ExtensionFlag = ExtensionType.Include, Extensions = ".doc, .bak" }));
            // One day in milliseconds keeps files written within the last day: a.txt and b.doc.
            // old.txt is too old and sub is not searched, which makes 2.
            Assert.Equal(2, JobManager.FetchFiles(new JobModel { UNCPath = edge.Share, LastModifiedTime = 24 * 3600 * 1000, MetaDataOnly = 1 }));
            // A path to a single file counts as one file; a path that does not exist counts as
            // zero.
            Assert.Equal(1, JobManager.FetchFiles(new JobModel { UNCPath = Path.Combine(edge.Share, "b.doc") }));
            Assert.Equal(0, JobManager.FetchFiles(new JobModel { UNCPath = Path.Combine(edge.Share, "none") }));
        }
    }
}
