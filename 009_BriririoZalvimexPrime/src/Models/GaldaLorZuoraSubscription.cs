/*
 * Wraps the subscription number passed to SetGFCLicenseInformation.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class GaldaLorZuoraSubscription
    {
        public string subscriptionNumber { get; set; }
    }
}
