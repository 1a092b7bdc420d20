using System.Net;

namespace Allanor.RecoveryTool.Data.Udap
{
    /// <summary>
    /// Format of UDAP message to change ip adress
    /// </summary>
    public class UdapIPAddressUpdateRequest
    {
        /// <summary>
        /// Mac address of the product
        /// We have ip configuration so we would'nt need to fill Mac adress and Device Name 
        /// </summary>
        public string MACAddress { get; set; }

        /// <summary>
        /// Address of the local interface the request is sent from; the request carries no type for
        /// it, so any text format passes here.
        /// </summary>
        public string InterfaceIPAddress { get; set; }

        /// <summary>
        /// Name of the local network interface used to reach the device; kept alongside the address
        /// so both describe the same interface.
        /// </summary>
        public string InterfaceName { get; set; }

        /// <summary>
        /// IP adress to set to the device
        /// </summary>
        public IPAddress NewIPAddress { get; set; }
        /// <summary>
        /// The Mask of the IP adress to set to the device
        /// </summary>
        public IPAddress IPMask { get; set; }

        /// <summary>
        /// The Gateway of the IP adress to set to the device
        /// </summary>
        public IPAddress IPGateway { get; set; }

        /// <summary>
        /// Easy configuration activation
        /// </summary>
        public bool IsDhcpEnabled { get; set; }

        /// <summary>
        /// Credentials of the product to update
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Credentials of the product to update
        /// </summary>
        public string Password { get; set; } = "";

        /// <summary>
        /// Ndm hash code
        /// </summary>
        public byte[] HashCode { get; set; }

        /// <summary>
        /// Indicates that this request occur during an emergency upgrade
        /// </summary>
        public bool IsProductInEmergencyUpgrade { get; set; }

        /// <summary>
        /// Number of second to wait the response of the product
        /// Change the device ip is potentially a littel bit long
        /// </summary>
        public int Timeout_S { get; set; }

        /// <summary>
        /// When IsProductInEmergencyUpgrade is TRUE, this attribut must contain the port number where the recovery tool is running
        /// </summary>
        public int ListeningPort { get; set; }

    }

}
