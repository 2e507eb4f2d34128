/*
 * Runs each cmdlet of the module through the LmsFixture helpers Run and RunWithInput, which return
 * the exit code, standard output and error text, and checks the printed results and the registry.
 * All tests share the "lms" collection fixture, so they do not run in parallel and they share one
 * registry. Each test creates what it needs and removes it afterwards. Ok requires exit code 0
 * plus the expected text. Many refusals appear only as error text or as a warning line while the
 * exit code stays 0, so those cases are checked on Err or Out.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;
using static PSModules.Tests.LmsFixture;

namespace PSModules.Tests
{
    /// <summary>Each job group of the module, run as the host runs it (PSRunner: binding, then the cmdlet).</summary>
    [Collection("lms")]
    public class CmdletTests
    {
        /// <summary>
        /// The collection fixture; only its ConfigDir is used directly, and everything else goes
        /// through the static helpers.
        /// </summary>
        private readonly LmsFixture _lms;

        public CmdletTests(LmsFixture lms)
        {
            _lms = lms;
        }

        /// <summary>
        /// The exit code is checked first, with Err as the failure message, so a failing cmdlet
        /// shows why.
        /// </summary>
        private static void Ok(RunResult result, string expected)
        {
            Assert.True(result.Exit == 0, result.Err);
            Assert.Contains(expected, result.Out);
        }

        [Fact]
        public void LmsConfiguration_RegistersCustomerAndKeepsNssCredentials()
        {
            // Registers the customer CUSTPS; the finally block deregisters it so later tests start
            // unregistered.
            Ok(Run("Set-GaldaLorLMSConfigurationInfo", "-CustomerID", "CUSTPS"), "submitted successfully");
            try
            {
                Assert.Matches(@"CustomerID\s+: CUSTPS", Run("Get-GaldaLorLMSLicenseInfo").Out);
                // The credential takes the user name; the password comes from standard input.
                Ok(RunWithInput("s3cret\n", "Set-GaldaLorNSSCredentialsToLMS", "127.0.0.1", "nssuser"), "NSS credentials configured successfully.");
                // The user name just given is listed back; no password is expected in the output.
                Assert.Contains("nssuser", Run("Get-GaldaLorNSSCredentialsToLMS").Out);
            }
            finally
            {
                Deregister("CUSTPS");
            }
        }

        [Fact]
        public void SiteRegistration_IsRefusedByTheServer_ForRolesNotYetRegistered()
        {
            // Without a siteGUID the cmdlet still exits 0 and prints the failure text.
            Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseKey").DeleteValue("siteGUID", false);
            Ok(Run("Set-TALVETRALicenseConfiguration_v2", "127.0.0.1", "CUSTPS", "edge"), "Unable to retrieve the siteGUID");

            Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseKey").SetValue("siteGUID", Guid.NewGuid().ToString());
            // core is already the intended role, so of "core,edge" only edge is sent for
            // registration.
            SetLicenseClient("IntendedRole", "core");
            RunResult result = Run("Set-TALVETRALicenseConfiguration_v2", "-IPAddress", "127.0.0.1", "-CustomerID", "CUSTPS", "-ServerRole", "core,edge");

            Ok(result, "Site registration failed!");
            // The edge line must carry a non-blank reason, and no line is printed for core.
            Assert.Matches(@"edge - \[Registration Error\] \S", result.Out);
            Assert.DoesNotContain("core - ", result.Out);
            // The refused registration leaves IntendedRole at core.
            Assert.Equal("core", Run("Get-IntendedRole").Out.Trim());
            RunResult info = Run("Get-TALVETRAProductInfo");
            Ok(info, "Software Version    : 4.2.1.7");
            // With no licence registered, the expiry reads Unlicensed.
            Assert.Contains("License Expiry      : Unlicensed", info.Out);
        }

        [Fact]
        public void Policies_AndRules_AreCreatedListedUpdatedAndRemoved()
        {
            // Name and MatchType are given by position. Adding the same name a second time is
            // refused on Err.
            Ok(Run("New-TLNFSPolicy", "docs", "any"), "Policy added successfully.");
            Assert.Contains("Policy with the same name already exists.", Run("New-TLNFSPolicy", "docs", "all").Err);
            // The first rule of a policy gets id 1, which the Update and Get calls below use.
            Ok(Run("New-TLNFSPolicyRule", "docs", "path", "endswith", ".docx"), "with ruleId 1");
            Ok(Run("Update-TLNFSPolicyRule", "-PolicyName", "docs", "-RuleID", "1", "-Condition", "beginswith"), "Rule updated successfully.");
            // The condition has changed and the rule's value is kept.
            Assert.Matches(@"_ruleCondition : beginswith\s+_ruleValue\s+: \.docx", Run("Get-TLNFSPolicyRules", "docs", "1").Out);

            // -Enabled on a policy whose rules are enabled keeps them enabled.
            Ok(Run("Update-TLNFSPolicy", "docs", "-MatchType", "none", "-Enabled"), "Policy details updated successfully.");
            // A change without -Enabled keeps the flag; -Enabled:$false alone clears it.
            Ok(Run("Update-TLNFSPolicy", "docs", "-MatchType", "none"), "Policy details updated successfully.");
            Assert.Matches(@"_matchType\s+: none\s+_isRuleEnabled : True", Run("Get-TLNFSPolicy", "-PolicyName", "docs").Out);
            Ok(Run("Update-TLNFSPolicy", "docs", "-Enabled:$false"), "Policy details updated successfully.");
            Assert.Matches(@"_matchType\s+: none\s+_isRuleEnabled : False", Run("Get-TLNFSPolicy", "-PolicyName", "docs").Out);
            // The fetch interval in hours and the start time are read back below as they were set.
            Ok(Run("Update-TLNFSPolicyDataMovementParams", "docs", "-FetchInterval", "2", "-FetchStartTime", "06:30"), "updated successfully");
            Assert.Matches(@"Fetch Interval\s+IntervalInHrs : 2\s+StartTime\s+: 06:30", Run("Get-TLNFSPolicyDataMovementParams", "docs").Out);

            // -AllRules clears the rules before the policy itself is removed, after which the
            // server lists no policies.
            Ok(Run("Remove-TLNFSPolicyRule", "docs", "-AllRules"), "Policy rules deleted successfully.");
            Ok(Run("Remove-TLNFSPolicy", "docs"), "Policy deleted successfully.");
            Ok(Run("Get-TLNFSPolicy"), "No policies found on policy server.");
        }

        [Fact]
        public void PrePopulationJobs_OnTheServer_AllEdgeJobsReachEveryEdge()
        {
            // The licence client points at the local server with the edge role, so Add sends jobs
            // there and Display shows what this edge receives.
            SetLicenseClient("LicenseServer", "127.0.0.1");
            SetLicenseClient("IntendedRole", "edge");
            // The C# literal becomes the JSON text "\\\\srv\\share", which decodes to the path
            // \\srv\share.
            string filter = "{\"UNCPath\":\"\\\\\\\\srv\\\\share\",\"Recurse\":true,\"ExtensionFlag\":\"Include\",\"Extensions\":\".txt\"}";
            // Named form: -AllEdgeServers, times as MM-dd-yyyy, and a weekly JobType 2 on Monday.
            Ok(Run("Add-TALVETRAPrePopulationJob", "-AllEdgeServers", "-StartTime", "03-15-2027 08:00:00", "-StopTime", "03-15-2028 08:00:00",
                "-Filter", filter, "-Frequency", "{\"JobType\":2,\"Value\":\"Monday\",\"ExecuteAt\":\"10:00:00\"}"), "successfully added on LMS");
            // Positional form for one edge: server name, start time, an empty stop time, the
            // filter, and a JobType 0 frequency.
            Ok(Run("Add-TALVETRAPrePopulationJob", "other-edge", "03-15-2027 08:00:00", "", filter, "{\"JobType\":0}"), "successfully added on LMS");
            // The all-edges job has an empty ServerName and the CacheName {*All*}; its JobID is
            // taken from the listing.
            string allJob = Regex.Match(Run("Get-TALVETRAPrePopulationJob").Out, @"JobID\s+: (\S+)\s+ServerName\s+:\s+CacheName\s+: \{\*All\*\}").Groups[1].Value;

            // An edge sees the job for all edges, not the one for another edge.
            RunResult shown = Run("Get-TALVETRADisplayPrePopulationJob");
            // The other edge's job does not appear here, not even under its upper-cased name.
            Ok(shown, "Every Monday at 10:00:00");
            Assert.DoesNotContain("OTHER-EDGE", shown.Out);

            // JobType 3 with "22nd" is shown as a monthly run, and the new start date is shown as
            // MM/dd/yyyy.
            Ok(Run("Update-TALVETRAPrePopulationJob", allJob, "-StartTime", "04-01-2027 09:00:00", "-Filter", filter,
                "-Frequency", "{\"JobType\":3,\"Value\":\"22nd\",\"ExecuteAt\":\"23:15:00\"}"), "successfully updated on LMS");
            Assert.Matches(@"Every 22nd of the month at 23:15:00[\s\S]*StartTime\s+: 04/01/2027 09:00:00", Run("Get-TALVETRADisplayPrePopulationJob", allJob).Out);
            // A time alone keeps the job's filter and frequency; a date that does not exist is refused.
            Ok(Run("Update-TALVETRAPrePopulationJob", allJob, "-StopTime", "05-01-2028 09:00:00"), "successfully updated on LMS");
            Assert.Matches(@"Every 22nd of the month at 23:15:00[\s\S]*StopTime\s+: 05/01/2028 09:00:00", Run("Get-TALVETRADisplayPrePopulationJob", allJob).Out);
            // Month 13 does not parse as MM-dd-yyyy, so this update is refused.
            Assert.Contains("Incorrect format", Run("Update-TALVETRAPrePopulationJob", allJob, "-StopTime", "13-01-2028 09:00:00").Err);

            Ok(Run("Remove-TALVETRAPrePopulationJob", allJob), "deleted successfully");
            // With no job id, every job is removed; Display then reports that none are left, on
            // Err.
            Ok(Run("Remove-TALVETRAPrePopulationJob"), "Pre-population jobs deleted successfully.");
            Assert.Contains("No Jobs are available.", Run("Get-TALVETRADisplayPrePopulationJob").Err);
        }

        [Fact]
        public void CorePrePopulationJobs_AreListedAndRemovedFromTheLocalPolicyDatabase()
        {
            // Written directly into the local policy database. Frequencies are five-field strings:
            // minute, hour, day of month, month, weekday.
            File.WriteAllText(Path.Combine(_lms.ConfigDir, "FASTShare$", "Scheduler", "policydb.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><policydb>"
                + "<job><id>1</id><cachename>*</cachename><pathname>\\\\srv\\a</pathname><start_time>133000000000000000</start_time><stop_time>0</stop_time><end_time>0</end_time><recursive>1</recursive><metadataonly>0</metadataonly><last_mod_time>7200000</last_mod_time><frequency>30 9 * * 1</frequency><flags>0</flags></job>"
                + "<job><id>2</id><cachename>EDGE1</cachename><pathname>\\\\srv\\b</pathname><start_time>0</start_time><stop_time>0</stop_time><end_time>0</end_time><recursive>0</recursive><metadataonly>1</metadataonly><last_mod_time>0</last_mod_time><frequency>0 22 */3 * *</frequency><flags>0</flags></job>"
                + "<job><id>3</id><cachename>*</cachename><pathname>\\\\srv\\c</pathname><start_time>0</start_time><stop_time>0</stop_time><end_time>0</end_time><recursive>0</recursive><metadataonly>0</metadataonly><last_mod_time>0</last_mod_time><frequency>0 6 1,15 * *</frequency><flags>0</flags></job>"
                + "<job><id>4</id><cachename>*</cachename><pathname>\\\\srv\\d</pathname><start_time>0</start_time><stop_time>0</stop_time><end_time>0</end_time><recursive>0</recursive><metadataonly>0</metadataonly><last_mod_time>0</last_mod_time><frequency>0 8 * 6 1-5</frequency><flags>0</flags></job>"
                + "</policydb>");

            RunResult jobs = Run("Get-TALVETRACorePrePopulationJobs");
            // "30 9 * * 1" reads as "Every Monday at 09 : 30", and the cache name "*" is shown as
            // {All}.
            Ok(jobs, "Every Monday at 09 : 30");
            Assert.Matches(@"CacheName\s+: \{All\}", jobs.Out);
            Assert.Contains("Every 3 days at 22 : 00", jobs.Out);
            Assert.Contains("Every 1,15 of the month at 06 : 00", jobs.Out);
            Assert.Contains("Every Monday-Friday at 08 : 00", jobs.Out);
            // Job 2 is the only one with cache EDGE1. Removing it a second time, by the named
            // -JobID, fails on Err.
            Ok(Run("Remove-TALVETRACorePrePopulationJob", "2"), "Pre-population job deleted successfully.");
            Assert.DoesNotContain("EDGE1", Run("Get-TALVETRACorePrePopulationJobs").Out);
            Assert.Contains("Error occurred while deleting", Run("Remove-TALVETRACorePrePopulationJob", "-JobID", "2").Err);
        }

        [Fact]
        public void BackendServers_AreAddedListedAndRemovedInTheRegistry()
        {
            // The registry part is done; restarting the services needs the Service Control Manager, which is reported.
            Ok(Run("Add-TALVETRABackendServer", "Generic SMB", "[PSModules.GenericSMB]{\"NetBIOS\":\"nas1\",\"Username\":\"u\",\"Password\":\"p\"}"),
                "WARNING: Error occurred while adding backend server.");
            // Type 3 with an iSCSI mount config given by name; its output is not checked, only the
            // listing below.
            Run("Add-TALVETRABackendServer", "-Type", "3", "-Config", "[PSModules.DAS_iSCSIMount]{\"StorageName\":\"das1\",\"LocalPath\":\"/data/das1\"}");
            // The Generic SMB server is stored under NasDB by its NetBIOS name, with Username
            // saved as the UserName value.
            Assert.Equal("u", Registry.LocalMachine.OpenSubKey(@"Briririo\Tum\Server\NasDB\nas1").GetValue("UserName"));

            // The listing shows das1 with its LocalPath, and then nas1.
            Assert.Matches(@"Server\s+: das1\s+LocalPath : /data/das1\s+Server\s+: nas1", Run("Get-TALVETRABackendServerList").Out);
            Ok(Run("Remove-TALVETRABackendServer", "nas1"), "Backend server deleted successfully.");
            // Removing a name that is already gone prints a warning and still exits 0.
            Ok(Run("Remove-TALVETRABackendServer", "nas1"), "WARNING: Backend server with this name not present.");
            Run("Remove-TALVETRABackendServer", "das1");

            // Type 2 is Azure File Storage, as the help text lists it.
            Run("Add-TALVETRABackendServer", "2", "[PSModules.AzureStorage]{\"StorageAcc\":\"acct1\",\"Username\":\"az\",\"Password\":\"k\"}");
            // This server is stored under its StorageAcc name.
            Assert.Equal("az", Registry.LocalMachine.OpenSubKey(@"Briririo\Tum\Server\NasDB\acct1").GetValue("UserName"));
            Run("Remove-TALVETRABackendServer", "acct1");
        }

        [Fact]
        public void CoreAppliances_AreAddedListedAndRemoved()
        {
            // SSL is passed as the text "$true" and is listed as 1.
            Run("Add-TALVETRACoreAppliance", "core1", "10.0.0.5", "$true", "admin", "secret");

            Assert.Matches(@"ApplianceID : core1\s+IPAddress\s+: 10.0.0.5\s+SSL\s+: 1", Run("Get-TALVETRACoreApplianceList").Out);
            Ok(Run("Remove-TALVETRACoreAppliance", "-ServerName", "core1"), "Core appliance removed successfully.");
            Assert.DoesNotContain("core1", Run("Get-TALVETRACoreApplianceList").Out);
        }

        [Fact]
        public void ThrottlingAndCacheCleaner_AreSetAndReadBack()
        {
            // Only the write limits are set, in KB; the unset fetch maximum reads as 0.
            Run("Set-TALVETRAThrottling", "-WriteByteMax", "2048", "-WriteByteRate", "512");
            Assert.Matches(@"QOSWriteByteMaxKB\s+: 2048\s+QOSWriteByteRateKB : 512\s+QOSFetchByteMaxKB\s+: 0", Run("Get-TALVETRAThrottling").Out);
            // 1.5 given by position fails the integer parse, and the .NET message appears on Err.
            Assert.Contains("Input string was not in a correct format.", Run("Set-TALVETRAThrottling", "1.5").Err);
            // N declines the reset; Y writes the defaults.
            Run("Reset-TALVETRAThrottling", "N");
            Assert.Matches(@"QOSWriteByteMaxKB\s+: 2048\s+QOSWriteByteRateKB : 512", Run("Get-TALVETRAThrottling").Out);
            Run("Reset-TALVETRAThrottling", "Y");
            // Answering Y writes the defaults 1048576 and 1024.
            Assert.Matches(@"QOSWriteByteMaxKB\s+: 1048576\s+QOSWriteByteRateKB : 1024", Run("Get-TALVETRAThrottling").Out);

            // Start hour 1, stop hour 5, and disk limits of 80 and 90 percent.
            Ok(Run("Set-TALVETRACacheCleaner", "1", "5", "80", "90"), "Cache cleaner settings modified successfully.");
            // A stop hour of 24 is outside the accepted range.
            Assert.Contains("Please specify correct range", Run("Set-TALVETRACacheCleaner", "1", "24", "80", "90").Err);
            Assert.Matches(@"CleanerStartHour\s+: 1\s+CleanerStopHour\s+: 5\s+DiskMaxPercentage\s+: 80\s+DiskHardMaxPercentage : 90", Run("Get-TALVETRACacheCleaner").Out);
        }

        [Fact]
        public void HostSetup_WritesTheMinimumRequirement_AndReportsTheServiceAccountStep()
        {
            // Writes the MinimumRequirement value under the product's software key.
            Run("Set-MinReqRegistryValue", "Yes");
            Assert.Equal("Yes", Registry.LocalMachine.OpenSubKey(@"Software\Briririo").GetValue("MinimumRequirement"));

            // The service account step fails on this host, and this is reported as a warning line
            // on Out.
            Assert.Contains("WARNING: Service account configuration failed.", Run("Set-TALVETRAServiceUser", "CORP", "svc", "Pa55").Out);
        }

        [Fact]
        public void Binding_RejectsMissingMandatoryAndInvalidValues_AndAcceptsWhatIfOnlyWithShouldProcess()
        {
            // Name is given but MatchType is missing.
            Assert.Contains("missing mandatory parameters: MatchType.", Run("New-TLNFSPolicy", "-Name", "p1").Err);
            // MatchType accepts only all, any or none.
            Assert.Contains("does not belong to the set \"all,any,none\"", Run("New-TLNFSPolicy", "p1", "some").Err);
            // New-TLNFSPolicy has no ShouldProcess support, so -WhatIf is an unknown parameter.
            Assert.Contains("cannot be found that matches parameter name 'WhatIf'", Run("New-TLNFSPolicy", "p1", "any", "-WhatIf").Err);

            Ok(Run("New-TLNFSPolicy", "p1", "any"), "Policy added successfully.");
            // Update accepts -WhatIf, and the success text is still printed.
            Ok(Run("Update-TLNFSPolicy", "p1", "-MatchType", "all", "-WhatIf"), "Policy details updated successfully.");
            // Remove accepts -Confirm and still deletes the policy.
            Ok(Run("Remove-TLNFSPolicy", "p1", "-Confirm"), "Policy deleted successfully.");
        }
    }
}
