/*
 * Implements the cloud provider helper interface without supporting any member. The constructor
 * discards its arguments, and reading CustomerId or Mode, or requesting resource properties,
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace LMServerService.LMSWorkflow.GaldaLorCloudHelper
{
    internal class GCPCloudProviderHelper : ICloudProviderHelper
    {
        public GCPCloudProviderHelper(string customerId, string mode) { }
        public string CustomerId { get => throw new NotSupportedException(); }
        public string Mode { get => throw new NotSupportedException(); }

        public IEnumerable<GaldaLorResourceProperties> GetResourcePropertiesList(string connectionInfo)
        {
            throw new NotSupportedException();
        }
    }
}
