/*
 * Network helpers: a lock-guarded port reservation table, byte-to-hex formatting, IPv4 address
 * arithmetic, and picking a free loopback TCP port. GetFreePort and UnassignPort share
 * AssignedPorts, so a port handed out stays reserved until it is released, even if nothing listens
 * on it yet.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace Allanor.RecoveryTool.Tools
{


    public static class NetworkTools
    {
        public static List<int> AssignedPorts = new List<int>();
        /// <summary>
        /// Guards AssignedPorts; both GetFreePort and UnassignPort take it before touching the
        /// list.
        /// </summary>
        static object FreePortLock = new object();
        public static int GetFreePort(int startingPort)
        {
            lock(FreePortLock)
            {
                int portStartIndex = startingPort;
                // The loop stops before portEndIndex, so 999 ports are tried: a startingPort of
                // 5000 scans 5000 to 5998.
                int portEndIndex = startingPort + 999;
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpEndPoints = properties.GetActiveTcpListeners();
                // Only active TCP listeners count as used; UDP ports and outgoing connections are
                // not checked.
                List<int> usedPorts = tcpEndPoints.Select(p => p.Port).ToList<int>();
                int unusedPort = 0;
                for (int port = portStartIndex; port < portEndIndex; port++)
                {
                    if (!usedPorts.Contains(port) && !AssignedPorts.Contains(port))
                    {
                        unusedPort = port;
                        break;
                    }
                }
                // If every port in the range is taken, 0 is returned and is also added to
                // AssignedPorts.
                AssignedPorts.Add(unusedPort);
                return unusedPort;
            }
        }
        public static void UnassignPort(int unusedPort)
        {
            lock(FreePortLock)
            {
                AssignedPorts.Remove(unusedPort);
            }
        }
        /// <summary>
        /// Each byte becomes two uppercase hex digits with no separator, for example {0x0A, 0xFF}
        /// gives "0AFF"; an empty array gives "".
        /// </summary>
        public static string ByteArrayToHex(ref byte[] ByteArray)
        {
            int i;
            string ByteArrayToHex;

            var LB = ByteArray.GetLowerBound(0);
            var UB = ByteArray.GetUpperBound(0);

            int charCount = ((UB - LB) + 1) * 2;

            ByteArrayToHex = new string(' ', charCount); // Create a buffer of all spaces.
            int idx = 1;
            for (i = LB; i <= UB; i++)
            {
                var Hex = ByteArray[i].ToString("X");
                if (Hex.Length == 1)
                    Hex = "0" + Hex;

                // Both branches write the same two characters; the index advance is skipped only
                // after the last byte.
                if (i != UB)
                {
                    Mid(ref ByteArrayToHex, idx, 2, Hex);
                    idx += 2;
                }
                else
                {
                    Mid(ref ByteArrayToHex, idx, 2, Hex);
                }
            }
            return ByteArrayToHex;
        }
        /// <summary>
        /// index is 1-based; at most nbchar characters of newString overwrite a copy of the
        /// characters, and that copy then replaces input.
        /// </summary>
        static void Mid(ref string input, int index, int nbchar, string newString)
        {
            char[] chars = input.ToCharArray();
            char[] newValue = newString.ToCharArray();
            for (int i = 0; i < Math.Min(nbchar, newValue.Length); i++)
            {
                chars[index - 1 + i] = newValue[i];
            }

            input = new String(chars);
        }
        public static IPAddress GetNextIPAddress(IPAddress baseAdr, int value)
        {
            void swap(byte[] tab, int i, int j)
            {
                var tmp = tab[i];
                tab[i] = tab[j];
                tab[j] = tmp;
            }
            byte[] addressBytes = baseAdr.GetAddressBytes();
            swap(addressBytes, 0, 3);
            swap(addressBytes, 1, 2);
            addressBytes = BitConverter.GetBytes(BitConverter.ToInt32(addressBytes, 0) + value);
            swap(addressBytes, 0, 3);
            swap(addressBytes, 1, 2);
            return new IPAddress(addressBytes);
        }
        public static int GetFreeHttpPort()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped so that
            // the caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0); // 0 = n'importe quel port libre
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
