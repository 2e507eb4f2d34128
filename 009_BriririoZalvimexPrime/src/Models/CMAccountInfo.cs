/*
 * Data shape for one account record: string ID, name, serial and user role, plus four boolean
 * flags, with no logic.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    public class CMAccountInfo
    {
        public string accountPublicId { get; set; }
        public string accountName { get; set; }
        public bool isSaas { get; set; }
        public bool isGov { get; set; }
        public bool isPrivatePreviewEnabled { get; set; }
        public bool is3rdPartyServicesEnabled { get; set; }
        public string accountSerial { get; set; }
        public string userRole { get; set; }
    }
}
