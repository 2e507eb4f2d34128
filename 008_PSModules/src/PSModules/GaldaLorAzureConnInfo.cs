/*
 * Carries a client ID, client secret and tenant ID as plain strings.
 */
namespace PSModules
{
    public class GaldaLorAzureConnInfo
    {
        public string clientId { get; set; }
        public string clientSecret { get; set; }
        public string tenantId { get; set; }
    }
}
