/*
 * Mode and customer ID strings exchanged by the LMS registration calls.
 */
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class GaldaLorLMSRegInfoParams
    {
        public string mode { get; set; }
        public string customerId { get; set; }
    }
}
