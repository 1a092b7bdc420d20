using System.Net;
using System.Net.Sockets;

namespace Allanor.RecoveryTool.Tools
{
    public static class IPAddressValidityChecker
    {
        /// <summary>
        /// Checks if the given string is a valid IP address.
        /// </summary>
        /// <param name="ipv4Address">The string to check.</param>
        /// <returns>Returns True if the string is a valid IP address, otherwise False.</returns>
        public static bool IsIPAddressValid(string ipv4Address)
        {
            // TryParse accepts both IPv4 and IPv6 text, so this is true for either family. Null or
            // empty gives false.
            return !string.IsNullOrEmpty(ipv4Address) &&  IPAddress.TryParse(ipv4Address, out _);
        }
        /// <summary>
        /// Checks if the given string is valid IPv4 address.
        /// </summary>
        /// <param name="ipv4Address">The string to check.</param>
        /// <returns>>Returns True if the string is valid IPv4 address , otherwise False.</returns>
        public static bool IsIPv4AddressValid(string ipv4Address)
        {
            // IPAddress.TryParse also takes shortened forms such as "10.77.0" (read as 10.77.0.0),
            // so the four dotted parts are required too.
            return !string.IsNullOrEmpty(ipv4Address) && ipv4Address.Split('.').Length == 4 && IPAddress.TryParse(ipv4Address, out var address) && address.AddressFamily == AddressFamily.InterNetwork;

        }
        /// <summary>
        /// Checks if the given string is valid IPv6 address.
        /// </summary>
        /// <param name="ipv6Address">The string to check.</param>
        /// <returns>>Returns True if the string is valid IPv6 address, otherwise False.</returns>
        public static bool IsIPv6AddressValid(string ipv6Address)
        {
            return !string.IsNullOrEmpty(ipv6Address) &&  IPAddress.TryParse(ipv6Address, out var address) && address.AddressFamily == AddressFamily.InterNetworkV6;

        }
    }

}
