/*
 * Username, password and updateCreds flag exchanged by the NSS credential calls.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class GaldaLorNSSCredentials
    {
        public string username { get; set; }
        public string password { get; set; }
        public bool updateCreds { get; set; }
    }
}
