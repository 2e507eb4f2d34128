/*
 * Groups the inputs and outcome of a license manager configuration; the class and its setters are
 * internal, so only code in this assembly can create and fill it.
 */
using Briririo.Zalvimex.Prime;


namespace PSModules
{
    class LicenseManagerParams
    {
        public string Ipaddress { get; internal set; }
        public string StorageAccountName { get; internal set; }
        public string StorageAccountPassword { get; internal set; }
        public string SubscriptionId { get; internal set; }
        public string ResourceGroup { get; internal set; }
        public string VmName { get; internal set; }
        public string CustomerId { get; internal set; }
        public bool IsConfigurationSuccess { get; internal set; }
        public string ConfgurationResult { get; internal set; }
    }
}
