/*
 * Enumerates NetApp-related resources across every Azure subscription a service principal can see
 * and produces one GaldaLorResourceProperties per qualifying resource. The abstract base holds the
 * encrypted connection information and builds Azure credentials from the client id, secret and
 * tenant id decrypted from it. Each subclass supplies its own iterator. One subclass scans virtual
 * machines and keeps running ones whose image SKU matches one of four ONTAP SKUs, reporting
 * capacity 0; the other scans NetApp Files accounts in every resource group and reports each
 * account's summed capacity-pool size. Both use yield return, so no Azure call is made until the
 * caller iterates.
 */
using LMServerService.Logger;

using Microsoft.Azure.Management.Compute.Fluent;
using Microsoft.Azure.Management.ResourceManager.Fluent;
using Microsoft.Azure.Management.ResourceManager.Fluent.Authentication;

using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;

namespace LMServerService.LMSWorkflow.GaldaLorCloudHelper.Azure
{
    public abstract class NetAppResourcesBase : IEnumerable<GaldaLorResourceProperties>
    {
        /// <summary>
        /// Holds the encrypted JSON text, which is decrypted again on each parameter lookup rather
        /// than kept in plain form.
        /// </summary>
        private string _secureResourceConnectionInfo;

        public NetAppResourcesBase(string secureResourceConnectionInfo)
        {
            this._secureResourceConnectionInfo = secureResourceConnectionInfo;
        }

        private AzureCredentials _credentials;
        /// <summary>
        /// Credentials are built on first access and cached for the lifetime of this instance, so
        /// the three lookups below run once; all calls target the Azure global cloud.
        /// </summary>
        protected AzureCredentials AzureCredentials
        {
            get
            {
                if (_credentials == null)
                {
                    _credentials = Microsoft.Azure.Management.ResourceManager.Fluent.SdkContext.AzureCredentialsFactory.FromServicePrincipal(this.GetConnectionInfoParam("clientId"),
                                                                                (this.GetConnectionInfoParam("clientSecret")),
                                                                                (this.GetConnectionInfoParam("tenantId")),
                                                                                AzureEnvironment.AzureGlobalCloud);
                }
                return _credentials;
            }
        }

        public abstract IEnumerator<GaldaLorResourceProperties> GetEnumerator();

        /// <summary>
        /// Decrypts and parses the whole JSON object on every call; for a key absent from the JSON
        /// the indexer returns null, so ToString throws.
        /// </summary>
        private string GetConnectionInfoParam(string param)
        {
            JObject _connInfo = JObject.Parse(LicenseManagerCryptoLib.GaldaLorLMSCryptoFunc.Decrypt(this._secureResourceConnectionInfo));
            return _connInfo[param].ToString();
        }

        /// <summary>
        /// Non-generic enumeration forwards to the subclass's generic iterator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    internal class NetAppCVOResources : NetAppResourcesBase
    {
        public NetAppCVOResources(string secureResourceConnectionInfo) : base(secureResourceConnectionInfo)
        {
        }

        /// <summary>
        /// Maps the VM image SKU to a resource type without regard to case, so "ONTAP_Cloud_PGO_HA"
        /// gives ONTAP_CLOUD_PGO_HA; a blank or unrecognized SKU falls through to OTHERS.
        /// </summary>
        private GaldaLorResourceSKU GetResourceType(string vmName, string vmSKU)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(vmSKU))
                {
                    switch (vmSKU.ToLower())
                    {
                        case "ontap_cloud_byol_ha":
                            return GaldaLorResourceSKU.ONTAP_CLOUD_BYOL_HA;
                        case "ontap_cloud_pgo_ha":
                            return GaldaLorResourceSKU.ONTAP_CLOUD_PGO_HA;
                        case "ontap_cloud_byol":
                            return GaldaLorResourceSKU.ONTAP_CLOUD_BYOL;
                        case "ontap_cloud_pgo":
                            return GaldaLorResourceSKU.ONTAP_CLOUD_PGO;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex,
                    "[NetAppCVOResources] Exception occured when getting resource type for {0}", vmName);
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception");
                }
            }
            return GaldaLorResourceSKU.OTHERS;
        }

        /// <summary>
        /// Only the power state PowerState/running, in any letter case, counts as active. Any other
        /// state is logged as a warning and reported inactive, and a null state throws inside the
        /// try and is reported as not found.
        /// </summary>
        private GaldaLorResourceStatus GetResourceStatus(string vmName, string vmState)
        {
            try
            {
                if (vmState.ToLower() == "powerstate/running")
                {
                    return GaldaLorResourceStatus.RESOURCE_ACTIVE;
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Warning(
                        "[NetAppCVOResources] Encountered a resource [{0}] with state [{1}]", vmName, vmState
                        );
                    return GaldaLorResourceStatus.RESOURCE_INACTIVE;

                }
            }
            catch (System.Exception ex)
            {
                PrilaRiaLogger.Instance.log.Error(ex,
                    "[NetAppCVOResources] Exception checking status of resource {0}", vmName);
                return GaldaLorResourceStatus.RESOURCE_NOT_FOUND;
            }
        }

        /// <summary>
        /// OTHERS and ONTAP_CLOUD_ANF are rejected; in this code the ANF type is produced only by
        /// NetAppANFResources.
        /// </summary>
        private bool IsValidResource(GaldaLorResourceSKU type)
        {
            return type != GaldaLorResourceSKU.OTHERS && type != GaldaLorResourceSKU.ONTAP_CLOUD_ANF;
        }

        /// <summary>
        /// Lists subscriptions with a client that is not tied to any subscription, then
        /// authenticates a separate Azure client per subscription to list that subscription's
        /// virtual machines.
        /// </summary>
        public override IEnumerator<GaldaLorResourceProperties> GetEnumerator()
        {
            var subscriptions = ResourceManager.Configure()
                    .Authenticate(AzureCredentials)
                    .Subscriptions;

            // A principal with access to several subscriptions yields results from each in turn;
            // an empty subscription list yields nothing.
            foreach (var subscription in subscriptions.List())
            {
                var azure = Microsoft.Azure.Management.Fluent.Azure.Configure()
                            .Authenticate(AzureCredentials)
                            .WithSubscription(subscription.SubscriptionId);

                foreach (var vm in azure.VirtualMachines.List())
                {
                    PrilaRiaLogger.Instance.log.Debug("[NetAppResourcesBase] Resource Name: {rn} Resource Group: {rg}",
                        vm.Name, vm.ResourceGroupName);

                    // The type is decided before the power state, so VMs with unrelated images are
                    // skipped without reading their state.
                    var type = GetResourceType(vm.Name, vm.StorageProfile.ImageReference.Sku);
                    PrilaRiaLogger.Instance.log.Debug("[NetAppResourcesBase] NetApp resource Type: {rt}",
                        type.ToString());


                    if (IsValidResource(type))
                    {
                        var vstatus = GetResourceStatus(vm.Name, vm.PowerState.Value);
                        PrilaRiaLogger.Instance.log.Debug("[NetAppResourcesBase] NetApp Resource Status: {rstatus}",
                            vstatus.ToString());

                        // VM-based resources are yielded with capacity 0; stopped, deallocated or
                        // unknown-state VMs are dropped.
                        if (vstatus == GaldaLorResourceStatus.RESOURCE_ACTIVE)
                        {
                            var properties = new GaldaLorResourceProperties
                            {
                                ResourceId = vm.Id,
                                ResourceStatus = vstatus,
                                ResourceType = type,
                                ResourceCapacity = 0
                            };

                            yield return properties;
                        }
                    }
                }
            }
        }
    }

    internal class NetAppANFResources : NetAppResourcesBase
    {
        public NetAppANFResources(string resourceConnectionInfo) : base(resourceConnectionInfo)
        {
        }

        /// <summary>
        /// Walks subscription, then resource group, then NetApp account, making one accounts-list
        /// call per resource group and one pools-list call per account.
        /// </summary>
        public override IEnumerator<GaldaLorResourceProperties> GetEnumerator()
        {
            var subscriptions = ResourceManager.Configure()
                    .Authenticate(AzureCredentials)
                    .Subscriptions;

            foreach (var subscription in subscriptions.List())
            {
                PrilaRiaLogger.Instance.log.Debug("[NetAppANFResources] Enumerating subscription [{0}]",
                    subscription.SubscriptionId);

                var resourceManager = ResourceManager.Configure()
                    .Authenticate(AzureCredentials)
                    .WithSubscription(subscription.SubscriptionId);

                // The NetApp Files management client is separate from the fluent resource manager,
                // so it is given the same credentials and pointed at the current subscription
                // explicitly.
                var anfClient =
                    new Microsoft.Azure.Management.NetApp.AzureNetAppFilesManagementClient(
                        AzureCredentials)
                    {
                        SubscriptionId = resourceManager.SubscriptionId
                    };

                foreach (var resourceGroup in resourceManager.ResourceGroups.List())
                {
                    PrilaRiaLogger.Instance.log.Debug("[NetAppANFResources] Enumerating resource group [{0}]",
                        resourceGroup.Name);

                    var naAccounts = anfClient.Accounts.List(resourceGroup.Name);

                    foreach (var acc in naAccounts)
                    {
                        PrilaRiaLogger.Instance.log.Information("[NetAppANFResources] Identified NetApp Account : [{0}]",
                            acc.Name);

                        // Sums the sizes of all capacity pools in the account, in whatever unit
                        // the pool Size property reports; for example, pools of 100 and 250 give
                        // 350.
                        double totalPoolSize = 0;
                        var pools = anfClient.Pools.List(resourceGroup.Name, acc.Name);
                        foreach (var pool in pools)
                        {
                            PrilaRiaLogger.Instance.log.Debug("[NetAppANFResources] Capacity Pool Name: [{0}] Pool Size [{1}]",
                                pool.Name, pool.Size);
                            totalPoolSize += pool.Size;
                        }

                        // Accounts with no pools, or whose pools total zero, are logged and
                        // skipped; the rest are reported active with the summed size as capacity.
                        if (totalPoolSize > 0)
                        {
                            PrilaRiaLogger.Instance.log.Information("[NetAppANFResources] Total Capacity Pool Size : [{0}]",
                                totalPoolSize);

                            var properties = new GaldaLorResourceProperties
                            {
                                ResourceId = acc.Id,
                                ResourceStatus = GaldaLorResourceStatus.RESOURCE_ACTIVE,
                                ResourceType = GaldaLorResourceSKU.ONTAP_CLOUD_ANF,
                                ResourceCapacity = totalPoolSize
                            };

                            yield return properties;
                        }
                        else
                        {
                            PrilaRiaLogger.Instance.log.Information(
                                "[NetAppANFResources] No capacity pools detected.");
                        }
                    }
                }
            }
        }
    }
}
