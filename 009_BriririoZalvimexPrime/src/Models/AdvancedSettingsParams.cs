/*
 * Holds the proxy address passed to EnableAndUpdatetProxyIP.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class AdvancedSettingsParams
    {
        public string proxyip { get; set; }
    }
}
