
/*
 * Enumerations for license modes, resource SKUs, license sources and resource statuses. Also a
 * helper contract that exposes a customer id and mode and turns connection info into resource
 * properties.
 */
using System.Collections.Generic;

namespace LMServerService.LMSWorkflow
{
    public enum GaldaLorLicenseModes
    {
        azurecvo,
        azureanf,
        awscvo,
        awscvs,
        gcpcvo,
        gcpcvs,
        azurecm,
        awscm,
        gcpcm
    }
    public enum GaldaLorResourceSKU
    {
        ONTAP_CLOUD_BYOL_HA,
        ONTAP_CLOUD_PGO_HA,
        ONTAP_CLOUD_BYOL,
        ONTAP_CLOUD_PGO,
        ONTAP_CLOUD_ANF,
        /// <summary>
        /// OTHERS is pinned to -1. The other SKUs take 0 to 4 by declaration order, so reordering
        /// them changes their values.
        /// </summary>
        OTHERS = -1
    };

    public enum GaldaLorLicenseSources
    {
        GALDALOR_CVO_LICENSES,
        GALDALOR_IPA_LICENSES,
        GALDALOR_ANF_LICENSES,
        GALDALOR_CLOUDMANAGER_LICENSES,
        GALDALOR_ZUORA_LICENSES,
        GALDALOR_CM_CAPACITY_LICENSES
    };

    public enum GaldaLorResourceStatus
    {
        RESOURCE_ACTIVE,
        RESOURCE_INACTIVE,
        RESOURCE_NOT_FOUND
    }

    public interface ICloudProviderHelper
    {
        string CustomerId { get; }
        string Mode { get; }
        IEnumerable<GaldaLorResourceProperties> GetResourcePropertiesList(string connectionInfo);
    }
}
