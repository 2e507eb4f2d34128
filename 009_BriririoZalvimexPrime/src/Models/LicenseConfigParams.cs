/*
 * SKU, storage account, resource group and VM name: the values AddLicenseServerInfo takes as
 * separate strings.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    using System.ServiceModel;

  
    public class LicenseConfigParams
    {
        public string SKU { get; set; }
        public string StorageAccountName { get; set; }
        public string ResourceGroupName { get; set; }
        public string VmName { get; set; }

    }
}
