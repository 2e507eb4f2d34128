using System;

namespace LMServerService.LMSWorkflow
{
    /// <summary>
    /// Holds one GaldaLor resource's identifier, its status, its SKU type and its capacity as a
    /// double.
    /// </summary>
    public class GaldaLorResourceProperties
    {
        public string ResourceId { get; set; }
        public GaldaLorResourceStatus ResourceStatus { get; set; }
        public GaldaLorResourceSKU ResourceType { get; set; }
        public Double ResourceCapacity { get; set; }
    }
}
