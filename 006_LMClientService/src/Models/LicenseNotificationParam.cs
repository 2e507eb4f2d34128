using System.Linq;

namespace LMClientService.Models
{
    /// <summary>
    /// The class containing the notification warnings from the LMS.
    /// </summary>
    public class LicenseNotificationParam
    {
        /// <summary>
        /// Upper-cased and matched against the two warning codes. Any other value means no warning,
        /// and null is swallowed by the caller.
        /// </summary>
        public string ErrorString { get; set; }
        public int ElapsedDuration { get; set; }
        public int TotalDuration { get; set; }
    }
}
