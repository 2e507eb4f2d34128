/*
 * Adds CVO licenses to the shared LicenseContext when the cloud helper runs in one of the three
 * CVO modes. Calculate reads the customer's connection records from the connection-info cache and
 * drops credential-style rows through FilterSpecialEntries. It then asks the cloud helper to
 * expand each remaining record into resource properties. It scans those resources in order until
 * it finds a PGO or PGO-HA resource, adds the fixed allocation, records a summary and stops. In
 * every case, including a logged exception, the context then goes to the next aggregator.
 */
using LMServerService.LMSCacher;
using LMServerService.Logger;
using LMServerService.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    class CVOLicenseAggregator : ILicenseAggregator
    {
        //List of valid modes for the license method
        private string[] _validModes = new string[] {
            GaldaLorLicenseModes.azurecvo.ToString(),
            GaldaLorLicenseModes.awscvo.ToString(),
            GaldaLorLicenseModes.gcpcvo.ToString() };

        /// <summary>
        /// Lowercases the configured mode and matches it exactly against the CVO mode names; a null
        /// mode throws, and Calculate's catch absorbs it.
        /// </summary>
        private bool IsValidMode(string mode)
        {

            return Array.Exists(_validModes, m => m.Equals(mode.ToLower()));

        }

        /// <summary>
        /// Predicate for RemoveAll that is true for the NSSCredentials row and for any row whose
        /// key starts with ZOURA-, so those rows are never passed to GetResourcePropertiesList.
        /// </summary>
        private static bool FilterSpecialEntries(ConnectionInfoEntity entity)
        {
            return entity.RowKey.Equals("NSSCredentials") || entity.RowKey.StartsWith("ZOURA-");
        }

        /// <summary>
        /// Adds a fixed 10 licenses once in total, taken from the first ONTAP_CLOUD_PGO or
        /// ONTAP_CLOUD_PGO_HA resource found across all connections; other resource types add
        /// nothing.
        /// </summary>
        public override void Calculate(LicenseContext licContext)
        {
            try
            {
                // Not reset between connections; once it becomes nonzero the outer loop exits, so
                // it is only ever 0 or 10.
                int providerLicenseAllocationCount = 0;
                string resourceId = string.Empty;
                
                PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] Received request to update licenses from CVO resources");

                if (IsValidMode(GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode))
                {

                    CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");

                    // CVO/CVO-HA connection info might not be available if the call comes from a Non CVO-CM setup. Making an attempt to find the info from the cache. NON-CM CVO environments will not have them in the cache.
                    List<ConnectionInfoEntity> connectionInfoList = connectionInfoCache.GetAll<ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId);

                    // The count is checked before filtering, so a list holding only special rows
                    // passes here, loops over nothing and adds no licenses.
                    if (connectionInfoList.Count > 0)
                    {
                        PrilaRiaLogger.Instance.log.Debug("[CVOLicenseAggregator] Found {0} conection info records", connectionInfoList.Count);
                        connectionInfoList.RemoveAll(FilterSpecialEntries);

                        foreach (ConnectionInfoEntity connectionInfo in connectionInfoList)
                        {

                            // The cloud helper parses each connection's ResourceConnectionInfo; a
                            // failure there throws to the catch and skips the remaining
                            // connections.
                            IEnumerable<GaldaLorResourceProperties> resourcePropList = GaldaLorCloudHelperMgr.Instance.CloudHelper.GetResourcePropertiesList(connectionInfo.ResourceConnectionInfo);
                            if (resourcePropList.Count() > 0)
                            {
                                foreach (GaldaLorResourceProperties ccvoProps in resourcePropList)
                                {
                                    PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] Evaluating resource [{0}] for license", ccvoProps.ResourceId);

                                    // Only these two SKUs carry an entitlement; every other
                                    // resource type is logged with 0 and scanning continues.
                                    if (ccvoProps.ResourceType == GaldaLorResourceSKU.ONTAP_CLOUD_PGO || ccvoProps.ResourceType == GaldaLorResourceSKU.ONTAP_CLOUD_PGO_HA)
                                    {

                                        PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] [{0}] resource type identified. Updating license count to [{1}]", ccvoProps.ResourceType.ToString(), 10);

                                        providerLicenseAllocationCount = 10;
                                        resourceId = ccvoProps.ResourceId;
                                        // Leaves the resource loop at the first match, so later
                                        // resources in the same connection are not evaluated.
                                        break;

                                    }
                                    else
                                    {
                                        PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] Resource Type: {0}, Entitlement: 0", ccvoProps.ResourceType.ToString());
                                    }

                                }
                                if(providerLicenseAllocationCount > 0)
                                {
                                    licContext.LicenseCount += providerLicenseAllocationCount;
                                    licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_CVO_LICENSES, String.Format("CVO => [{0}] licenses allocated from resource [{1}]", providerLicenseAllocationCount, resourceId));
                                    // Leaves the connection loop as well. With connection A (no
                                    // PGO resources) and connection B (a PGO-HA resource), the
                                    // count rises by 10 once, and a later connection C with
                                    // another PGO resource adds nothing.
                                    break; //1 CvO license per CVO Edition,
                                }
                                else
                                {
                                    PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] CVO resources identified do not have licenses associated. 0 licenses will be added");
                                }
                            }
                            else
                            {
                                PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] No active CVO/CVOHA resources identified. 0 licenses will be added.");
                            }

                        }
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Information("[CVOLicenseAggregator] No connection information configured for license evaluation.");
                    }

                }
                else
                {
                    PrilaRiaLogger.Instance.log.Debug("[CVOLicenseAggregator] The configured mode {0} is not compatible with the aggregator. Skipping license canculation", GaldaLorCloudHelperMgr.Instance.CloudHelper.Mode);
                }
            }
            catch (Exception cvoAggrExecption)
            {
                string exceptionMessage = String.Format("[CVOLicenseAggregator] Exception when updating licenses for resources. Error details:\n{0}", cvoAggrExecption.Message);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Error(cvoAggrExecption, "Stack Trace");
            }

            // Forwarding happens after a success, a skip or a caught error alike, so the chain
            // continues.
            if (_nextAggregator != null)
            {
                _nextAggregator.Calculate(licContext);
            }
        }
    }
}
