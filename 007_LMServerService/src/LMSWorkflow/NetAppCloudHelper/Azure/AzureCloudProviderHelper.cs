/*
 * Chooses how Azure NetApp resources are discovered, based on the mode given at construction, and
 * returns the discovered resources as a list. The mode is compared without case and selects either
 * the VM-based enumerator or the NetApp Files account enumerator; the encrypted connection
 * information is handed to it unchanged.
 */
using LMServerService.Logger;

namespace LMServerService.LMSWorkflow.GaldaLorCloudHelper.Azure
{
    internal class AzureCloudProviderHelper : ICloudProviderHelper
    {
        public AzureCloudProviderHelper(
            string customerId,
            string mode)
        {
            this.CustomerId = customerId;
            this.Mode = mode;
        }

        public string CustomerId { get; private set; }
        public string Mode { get; private set; }

        private NetAppResourcesBase _resource;

        private NetAppResourcesBase GetNetAppResource(string secureResourceConnectionInfo)
        {
            NetAppResourcesBase resource = null;

            // Mode must be non-null. For example, "AzureANF" selects the NetApp Files enumerator,
            // and any value other than the two cases below throws NotSupportedException.
            switch (this.Mode.ToLower())
            {
                case "azurecvo":
                    resource = new NetAppCVOResources(secureResourceConnectionInfo);
                    break;
                case "azureanf":
                    resource = new NetAppANFResources(secureResourceConnectionInfo);
                    break;
                default:
                    throw new System.NotSupportedException("Invaid resource mode [" +
                            this.Mode + "] encountered.");
            }
            return resource;
        }

        public System.Collections.Generic.IEnumerable<GaldaLorResourceProperties> GetResourcePropertiesList(string secureRescourceConnectionInfo)
        {
            PrilaRiaLogger.Instance.log.Information("[Azure Provider] Request to get azure resource properties");

            if (string.IsNullOrWhiteSpace(secureRescourceConnectionInfo))
            {
                throw new System.ArgumentNullException("[Azure Provider] Connection information not available.");
            }
            this._resource = this.GetNetAppResource(secureRescourceConnectionInfo);

            var resouceList = new System.Collections.Generic.List<GaldaLorResourceProperties>();
            // The enumerators are lazy, so all Azure calls, and any exceptions they raise, happen
            // inside this loop; copying into a list gives callers a finished result.
            foreach (GaldaLorResourceProperties _prop in this._resource)
            {
                resouceList.Add(_prop);
            }

            return resouceList;
        }
    }
}
