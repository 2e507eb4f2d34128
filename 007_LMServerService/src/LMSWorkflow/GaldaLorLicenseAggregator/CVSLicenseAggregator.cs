/*
 * Adds capacity-based licenses to the shared LicenseContext when the cloud helper runs in an ANF
 * or CVS mode. Calculate reads the customer's connection records from the cache and drops
 * credential-style rows. For each remaining record it sums the capacity of every resource the
 * cloud helper reports. Each record with a positive total is turned into licenses by
 * GetLicensesFromCapacityPool, added to the running count and recorded under the ANF source key.
 * The context is then forwarded to the next aggregator, even after a logged exception.
 */
using LMServerService.LMSCacher;
using LMServerService.Logger;
using LMServerService.Models;
using System;
using System.Collections.Generic;
using System.Linq;

/**
 * CVSLicense aggregator for usage based licensing
 * 
 * CVS Non-Performance : 1 license per 2TB
 * CVS Performance : not supported
 * ANF : 1 license per 2TB
 * */

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    class CVSLicenseAggregator : ILicenseAggregator
    {
        //List of valid modes for the license method
        private string[] _validModes = new string[] {
            GaldaLorLicenseModes.azureanf.ToString(),
            GaldaLorLicenseModes.awscvs.ToString(),
            GaldaLorLicenseModes.gcpcvs.ToString()};

        private bool IsValidMode(string mode)
        {

            return Array.Exists(_validModes, m => m.Equals(mode.ToLower()));

        }

        /// <summary>
        /// Treats the pool size as bytes: it floors to whole TiB (1024^4 bytes), halves with
        /// integer division and never returns less than 10. For example, 4 TiB gives 2, which is
        /// raised to 10; 21 TiB gives 10; 30 TiB gives 15.
        /// </summary>
        private int GetLicensesFromCapacityPool(double capacityPoolSize)
        {

            int computedLicense = Convert.ToInt32(Math.Floor(capacityPoolSize / Math.Pow(1024, 4)));

            // A half of exactly 10 also takes this branch and returns the same 10, so the result
            // equals max(10, TiB / 2).
            if (computedLicense / 2 <= 10)
            {
                return 10;
            }
            else
            {
                return computedLicense / 2;
            }

        }

        /// <summary>
        /// Same predicate as in the CVO aggregator: the NSSCredentials row and ZOURA- rows are
        /// removed before resources are read.
        /// </summary>
        private static bool FilterSpecialEntries(ConnectionInfoEntity entity)
        {
            return entity.RowKey.Equals("NSSCredentials") || entity.RowKey.StartsWith("ZOURA-");
        }

        public override void Calculate(LicenseContext licContext)
        {
            try
            {
                double capacityPoolSizeContribution = 0;
                string licenseResourceSummary = string.Empty;

                PrilaRiaLogger.Instance.log.Information("[CVSLicenseAggregator] Received request to update licenses from configured CVS/ANF resources.");

                if (IsValidMode(GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode))
                {

                    CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");

                    List<ConnectionInfoEntity> connectionInfoList = connectionInfoCache.GetAll<ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId);

                    if (connectionInfoList.Count > 0)
                    {
                        PrilaRiaLogger.Instance.log.Debug("[CVSLicenseAggregator] Found {0} configured connection info records.", connectionInfoList.Count);
                        connectionInfoList.RemoveAll(FilterSpecialEntries);

                        foreach (ConnectionInfoEntity connectionInfo in connectionInfoList)
                        {
                            IEnumerable<GaldaLorResourceProperties> resourcePropList = GaldaLorCloudHelperMgr.Instance.CloudHelper.GetResourcePropertiesList(connectionInfo.ResourceConnectionInfo);

                            // Reset for each connection, so each record is licensed separately and
                            // gets its own minimum. Two records of 4 TiB each add 20 licenses,
                            // while one record of 8 TiB adds 10.
                            capacityPoolSizeContribution = 0;

                            foreach (GaldaLorResourceProperties cvsProps in resourcePropList)
                            {
                                PrilaRiaLogger.Instance.log.Information("[CVSLicenseAggregator] Resource => [{0}] Pool Size => [{1}]", cvsProps.ResourceId, cvsProps.ResourceCapacity);
                                capacityPoolSizeContribution += cvsProps.ResourceCapacity;
                            }

                            // Records whose resources total 0, or that have no resources, add
                            // nothing and write no summary.
                            if (capacityPoolSizeContribution > 0)
                            {
                                int providerLicenseAllocationCount = GetLicensesFromCapacityPool(capacityPoolSizeContribution);
                                licenseResourceSummary = string.Format("CVS => Capacity Pool Size : [{0}] License Allocated : [{1}]", capacityPoolSizeContribution, providerLicenseAllocationCount);
                                // Adds to whatever earlier aggregators placed in the count rather
                                // than replacing it; an exception on a later connection keeps the
                                // additions already made.
                                licContext.LicenseCount += providerLicenseAllocationCount;
                                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_ANF_LICENSES, licenseResourceSummary);
                                PrilaRiaLogger.Instance.log.Information("[CVSLicenseAggregator] CVS License Allocated [{0}]", providerLicenseAllocationCount);
                            }
                        }
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Information("[CVSLicenseAggregator] No connection information configured for license evaluation.");
                    }

                }
                else
                {
                    PrilaRiaLogger.Instance.log.Debug("[CVSLicenseAggregator] The configured mode {0} is not compatible with the aggregator. Skipping license canculation", GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode);
                }
            }
            catch (Exception licAggrException)
            {
                string exceptionMessage = String.Format("[CVSLicenseAggregator] Exception when updating licenses for resources. Error details:\n{0}", licAggrException.Message);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Error(licAggrException, "Stack Trace");
            }

            // Runs whatever the mode and after any caught error, so the chain continues.
            if (_nextAggregator != null)
            {
                _nextAggregator.Calculate(licContext);
            }
        }
    }
}
