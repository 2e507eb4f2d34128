/*
 * Target of JSON error bodies; HTTPWebHelper reports its Message on failure.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class LMSErrorString
    {
        public string Message { get; set; }
    }
}
