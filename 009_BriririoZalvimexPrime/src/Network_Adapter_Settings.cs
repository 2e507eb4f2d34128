using System;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// One network adapter: its IPv4 addresses, MAC address as "XX:XX:XX:XX:XX:XX", name,
    /// description and operational status. An adapter left undescribed still has an empty address list.
    /// </summary>
    public class Network_Adapter_Settings
    {
        public string[] IPAddress = new string[0];
        public string MACAddress;
        public string Name;
        public string Description;
        public string Status;
    }
}
