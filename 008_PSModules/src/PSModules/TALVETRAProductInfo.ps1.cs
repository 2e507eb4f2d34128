/*
 * Collects the install version, the non-empty IP addresses, the uptime, the license expiry state
 * and the system id into a ProductInfo. It writes them as a single multi-line string with aligned
 * labels.
 */
using System;
using System.Linq;
using System.Text;
using System.Management.Automation;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet("Get", "TALVETRAProductInfo")]
    public class GetTALVETRAProductInfo : PSCmdlet
    {
        private ISystem m_system;
        private ILicense m_license;

        public GetTALVETRAProductInfo()
        {
            m_system = new PrimeSystem();
            m_license = new License();
        }
        protected override void ProcessRecord()
        {

            ProductInfo PI = new ProductInfo();

            PI.Version = m_system.GetInstallVersion();

            Network_Adapter_Settings[] network_Adapter_Settings = m_system.GetNetworkInterfaceInfo();
            string IPAdd = string.Empty;


            foreach (Network_Adapter_Settings x in network_Adapter_Settings)
            {
                foreach (string s in x.IPAddress)
                {
                    if (s != null && s != string.Empty && !s.StartsWith("169"))
                    {
                        IPAdd = IPAdd + s + ", ";
                    }
                }

            }
            // Strips the trailing separator. If no address qualified, the string stays empty.
            if (IPAdd.EndsWith(", "))
            {
                IPAdd = IPAdd.Substring(0, IPAdd.Length - 2);
            }

            PI.IPAddress = IPAdd;
            TimeSpan up = this.UpTime;
            // %d is the whole number of days and the backslashes escape literal characters. For
            // example, 3 days 4 hours 5 minutes renders as "3 Day(s) 04 Hour(s) 05 Minute(s)".
            PI.UpTime = up.ToString(@"%d\ \D\a\y\(\s\)\ hh\ \H\o\u\r\(\s\)\ mm\ \M\i\n\u\t\e\(\s\)");

            DateTime expiry = m_license.GetLicenseExpiry();

            string ExpiryDate = string.Empty;

            // Under the LMS license model the local expiry date is ignored and a fixed message is
            // shown instead.
            if(m_license.IsLMSLicenseModel())
            {
                ExpiryDate = "Activated through License Server.";
            }
            else
            {
                // The code treats year 1001 as "Unlicensed" and year 9999 as "Never". Any other
                // date is shown as an abbreviated month, an unpadded day and a four-digit year.
                if (expiry.Year == 1001)
                {
                    ExpiryDate = "Unlicensed";
                }
                else if (expiry.Year == 9999)
                {
                    ExpiryDate = "Never";
                }
                else
                {
                    ExpiryDate = expiry.ToString("MMM d, yyyy");
                }
            }
            PI.ExpriryDate = ExpiryDate;

            PI.SystemID = GetSysIdInformation();

            StringBuilder sb = new StringBuilder();
            sb.Append("Software Version    : " + PI.Version);
            sb.Append("\nIP Address          : " + PI.IPAddress);
            sb.Append("\nUP Time             : " + PI.UpTime);
            sb.Append("\nLicense Expiry      : " + PI.ExpriryDate);
            sb.Append("\nSystem ID           : " + PI.SystemID);

            WriteObject(sb.ToString());

        }
        public TimeSpan UpTime
        {
            get
            {
                // Converts the raw Stopwatch timestamp into seconds by dividing by the ticks per
                // second.
                return TimeSpan.FromSeconds((double)Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency);
            }
        }
        /// <summary>
        /// Returns the Sysid registry value as soon as a read completes without throwing, even if
        /// that value is null. The machine name is used only when both reads throw.
        /// </summary>
        private string GetSysIdInformation()
        {
            String registryContent = "";

            try
            {
                registryContent = (string)RegistryBackend.GetValue(@"Briririo\Tum\Server\Sysid", "Sysid");
                return registryContent;
            }
            catch (Exception)
            {
            }

            try
            {
                registryContent = (string)RegistryBackend.GetValue(@"Briririo\Tum\Server\Sysid", "Sysid");
                return registryContent;
            }
            catch (Exception)
            {
            }

            if (String.IsNullOrEmpty(registryContent))
            {
                registryContent =System.Environment.MachineName;
            }

            return registryContent;
        }
    }
}
