/*
 * Holds the customer id and mode given to the constructor and exposes them read-only.
 * GetResourcePropertiesList always throws NotSupportedException, so callers can use only the two
 * properties.
 */
using LMServerService.Models;
using System;
using System.Collections.Generic;

namespace LMServerService.LMSWorkflow.GaldaLorCloudHelper
{
    internal class AWSCloudProviderHelper : ICloudProviderHelper
    {
        public AWSCloudProviderHelper(string customerId, string mode)
        {
            CustomerId = customerId;
            Mode = mode;
        }
        public IEnumerable<GaldaLorResourceProperties> GetResourcePropertiesList(string secureConnectionInfo)
        {
            throw new NotSupportedException();
        }

        public string CustomerId{get; private set;}
        public string Mode { get; private set;}
    }
}
