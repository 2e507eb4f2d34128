/*
 * Azure client credentials (client ID, secret and tenant), and the single connection-info string
 * exchanged by the LMS connection calls.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class GaldaLorAzureConnectionInfo
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
    }

    public class GaldaLorConnectionInfoParams
    {
        public string connectionInfo { get; set; }
    }
}
