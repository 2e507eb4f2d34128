/*
 * Handles the Cloud Manager modes in the aggregator chain. When the cloud helper's mode is one of
 * the three CM modes, it records a Cloud Manager summary reporting zero licenses and leaves the
 * running count unchanged; any other mode is logged and skipped. The context is then forwarded to
 * the next aggregator, even if an exception was logged.
 */
using LMServerService.Logger;
using System;
using System.Collections.Generic;
using System.Linq;

/**
 * Aggregator for Cloudmanager licensing
 * */

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    class CMLicenseAggregator : ILicenseAggregator
    {
        private string[] _validModes = new string[] {
            GaldaLorLicenseModes.azurecm.ToString(),
            GaldaLorLicenseModes.awscm.ToString(),
            GaldaLorLicenseModes.gcpcm.ToString()};

        private bool IsValidMode(string mode)
        {

            // The mode is lowercased before an exact match against the enum names, so "AzureCM"
            // matches; a null mode throws and is caught in Calculate.
            return Array.Exists(_validModes, m => m.Equals(mode.ToLower()));

        }
        public override void Calculate(LicenseContext licContext)
        {
            try
            {
                PrilaRiaLogger.Instance.log.Information("[CMLicenseAggregator] License aggregation request received.");
                if (IsValidMode(GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode))
                {
                    licContext.LicenseCount = licContext.LicenseCount;
                    // The summary's count argument is a fixed 0, not the context's count.
                    licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_CLOUDMANAGER_LICENSES, String.Format("[{0}] licenses allocated from CloudManager", 0));
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Debug("[CMLicenseAggregator] The configured mode {0} is not compatible with the aggregator. Skipping license calculation", GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode);
                }
            }
            catch (Exception cmAggrExecption)
            {
                string exceptionMessage = String.Format("[CMLicenseAggregator] Exception when updating licenses for resources. Error details:\n{0}", cmAggrExecption.Message);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Error(cmAggrExecption, "Stack Trace");
            }

            if (_nextAggregator != null)
            {
                _nextAggregator.Calculate(licContext);
            }
        }
    }
}
