/*
 * Holds the fetched network settings of a device: MAC, IPv4 address, gateway and mask, DHCP state,
 * IPv6 address and prefix, mode, and whether a reply arrived.
 */
namespace Allanor.RecoveryTool.Data.Udap
{
    public class UdapIPAddressFetchingResponse
    {

        public string MACAddress { get; set; }
        public string IPAddress { get; set; }
        public string IPGateway { get; set; }
        public string IPMask { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string IPAddressV6 { get; set; }
        public string Prefixe { get; set; }
        public int Mode { get; set; }
        public bool IsResponseReceived { get; set; }

    }
}
