/*
 * Finds products on the local network over UDAP broadcast, reads back their IP settings and can
 * change them. GetLocalDiscoveredItems runs one discover exchange per up IPv4 interface in
 * parallel: it builds a discover frame, broadcasts it from a socket tied to that interface and
 * parses each reply into an item. Items whose reply carried no IP address get a second,
 * MAC-addressed GET_IP query. The items are then matched to the interface whose subnet holds their
 * address and deduplicated. SendSetIPAddressRequest builds a SET_IP frame, appends the new
 * settings and credentials, broadcasts it and reads the product's error code and hash code.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;


namespace Allanor.RecoveryTool.Data.Udap
{
    /// <summary>
    /// Stateless apart from its public static fields. Each exchange opens its own socket, sends one
    /// broadcast frame to UdapEngine.UDAP_DEFAULT_PORT and closes the socket in a finally block.
    /// Callers choose the listening port, and in discovery it is taken from
    /// Tools.NetworkTools.GetFreePort.
    /// </summary>
    public static class LocalRequestHandler
    {

        /// <summary>
        /// A public static list that no method shown here reads or writes.
        /// </summary>
        public static List<int> AssignedPorts = new List<int>();
        /// <summary>
        /// Linux option level and option name passed to SetRawSocketOption, so that on Linux a
        /// socket sends and receives only through the named device.
        /// </summary>
        public static int SOL_SOCKET = 1;   
        public static int SO_BINDTODEVICE = 25;  
        /// <summary>
        /// Replies whose UDAP destination equals this address are accepted alongside replies
        /// addressed to the listening interface's own IP, in each of the three receive loops.
        /// </summary>
        private static string EmergencyUpgrageProductUdapDistination = "127.0.1.1";
        /// <summary>
        /// Copied into the BrokerPort of each item built from a discover reply that carries
        /// arguments.
        /// </summary>
        public static int BrokerPort = 443;
        #region Local Request Handling
        /// <summary>
        /// Returns products found within discoveryTimeout_S seconds per round, in two rounds: a
        /// discover broadcast, then an IP query for items without an address. Any exception is
        /// logged and whatever has been collected so far is returned, possibly an empty list. Items
        /// whose address is still null after both rounds are left out of the result.
        /// </summary>
        public async static Task<List<LocalDiscoveredItem>> GetLocalDiscoveredItems(ILogger logger, int discoveryTimeout_S)
        {
            // Filled by concurrent per-interface tasks, hence a thread-safe bag; it holds every
            // reply, including duplicates seen on several interfaces.
            ConcurrentBag<LocalDiscoveredItem> localDiscoveredItems = new ConcurrentBag<LocalDiscoveredItem>();
            ConcurrentBag<LocalDiscoveredItem> filteredDiscoveredItems = new ConcurrentBag<LocalDiscoveredItem>();
            // Only touched after the tasks finish, so a plain HashSet is enough; keys are
            // "IP-MAC".
            HashSet<string> addedItems = new HashSet<string>(); // HashSet for fast duplicate detection
            try
            {
                // A lazy iterator: each foreach over it enumerates the system's interfaces again,
                // so this method queries the OS once here and again in the matching loop.
                var upInterfaces = GetCurrentUpInterfaces();
                List<Task> discoveryTasks = new List<Task>();

                ConcurrentBag<int> usedPorts = new ConcurrentBag<int>();

                // One task per interface address; an interface with two IPv4 addresses gets two
                // tasks and two broadcasts.
                foreach (var upInterface in upInterfaces)
                {
                    discoveryTasks.Add(Task.Run(() =>
                    {
                        // An interface without an address or mask cannot be bound to or matched by
                        // subnet, so it is skipped.
                        if (string.IsNullOrWhiteSpace(upInterface.InterfaceIPAddress) ||
                            string.IsNullOrWhiteSpace(upInterface.InterfaceIPMask))
                        {
                            logger.LogWarning("Skipping interface " + upInterface.InterfaceName + " due to null or empty IP address or subnet mask.");
                            return;
                        }
                        var udapDiscoveryRequest = new LocalDiscoveryRequest()
                        {
                            Timeout_S = discoveryTimeout_S,
                            ListeningInterfaceName = upInterface.InterfaceName,
                            ListeningInterfaceIPAddress = upInterface.InterfaceIPAddress,
                            ListeningPort = Tools.NetworkTools.GetFreePort(UdapEngine.ListenPort)
                        };
                        // Each port taken from GetFreePort is recorded so it can be handed back
                        // with UnassignPort once both rounds are over.
                        usedPorts.Add(udapDiscoveryRequest.ListeningPort);
                        // Blocks this task for at least the receive timeout, since the receive
                        // loop only ends on a socket error or timeout.
                        var udapDiscoveryResponse = GetUdapDiscoveredItems(logger, udapDiscoveryRequest);
                        if (udapDiscoveryResponse.IsResponseReceived)
                        {
                            udapDiscoveryResponse.LocalDiscoveredItems.ForEach(udapLocalDiscoveredItem =>
                            {
                                localDiscoveredItems.Add(udapLocalDiscoveredItem);
                            });
                        }
                    }));
                }
                // Wait for all tasks to complete
                Task.WaitAll(discoveryTasks.ToArray());

                // Async IP fetching with Task.WhenAll
                List<Task> ipFetchTasks = new List<Task>();
                // Every item is a separate object, so each task below writes only to its own item.
                foreach (var udapLocalDiscoveredItem in localDiscoveredItems)
                {
                    // IPAddress stays null when the discover reply had no IP argument or had no
                    // arguments at all.
                    if (udapLocalDiscoveredItem.IPAddress == null)
                    {
                        ipFetchTasks.Add(Task.Run(() =>
                        {
                            // The query goes out from the same interface and address that heard
                            // the product, and is aimed at its MAC.
                            var udapIPAddressFetchingRequest = new LocalDiscoveryRequest()
                            {
                                Timeout_S = discoveryTimeout_S,
                                ListeningInterfaceName = udapLocalDiscoveredItem.ListeningInterfaceName,
                                ListeningInterfaceIPAddress = udapLocalDiscoveredItem.ListeningInterfaceIPAddress,
                                ListeningPort = Tools.NetworkTools.GetFreePort(UdapEngine.ListenPort),
                                MACAddress = udapLocalDiscoveredItem.MACAddress
                            };
                            usedPorts.Add(udapIPAddressFetchingRequest.ListeningPort);
                            // Returns as soon as a matching reply arrives, or after the timeout
                            // with IsResponseReceived still false.
                            var udapIPAddressFetchingResponse = GetIPAddress(logger, udapIPAddressFetchingRequest);
                            if (udapIPAddressFetchingResponse.IsResponseReceived)
                            {
                                udapLocalDiscoveredItem.IPAddress = udapIPAddressFetchingResponse.IPAddress;
                                udapLocalDiscoveredItem.IPGateway = udapIPAddressFetchingResponse.IPGateway;
                                udapLocalDiscoveredItem.IPMask = udapIPAddressFetchingResponse.IPMask;
                                udapLocalDiscoveredItem.IsDhcpEnabled = udapIPAddressFetchingResponse.IsDhcpEnabled;
                            }
                            else
                            {
                                logger.LogWarning("No IP address received for MAC " + udapLocalDiscoveredItem.MACAddress);
                            }
                        }));
                    }
                }
                // All IP fields are filled in before interface matching starts.
                await Task.WhenAll(ipFetchTasks);

                foreach (var upInterface in upInterfaces)
                {
                    // A product belongs to the interface whose subnet, by the interface's mask,
                    // holds its address.
                    var listeningInterfaceNetwork = GetNetworkAddress(upInterface.InterfaceIPAddress, upInterface.InterfaceIPMask);
                    // The same items are walked once per interface; a later interface whose subnet
                    // also matches overwrites the listening fields set by an earlier one.
                    foreach (var item in localDiscoveredItems)
                    {
                        if (item.IPAddress != null)
                        {
                            var itemNetwork = GetNetworkAddress(item.IPAddress, upInterface.InterfaceIPMask);
                            if (listeningInterfaceNetwork != null && listeningInterfaceNetwork == itemNetwork)
                            {
                                item.ListeningInterfaceIPAddress = upInterface.InterfaceIPAddress;
                                item.ListeningInterfaceName = upInterface.InterfaceName;
                            }
                            // Two replies from the same product, for example one per interface,
                            // share this key. Only the first instance reaches the result, but it
                            // still receives any listening fields set on later passes.
                            string uniqueKey = item.IPAddress + "-" + item.MACAddress;
                            if (addedItems.Add(uniqueKey)) // Check if already exists
                            {
                                filteredDiscoveredItems.Add(item); // Add only if not a duplicate
                            }
                        }
                    }
                }
                // Reached only when no exception was thrown above.
                foreach (var port in usedPorts)
                {
                    Tools.NetworkTools.UnassignPort(port);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error during discovering local products, error: " + ex.Message);
            }

            // ToList on the bag does not keep the order in which items were added.
            return filteredDiscoveredItems.ToList();
        }

        /// <summary>
        /// Yields one tuple per IPv4 unicast address of each interface that is up, supports IPv4
        /// and is not a loopback. Address and mask are returned in dotted text form.
        /// </summary>
        private static IEnumerable<(string InterfaceName, string InterfaceIPAddress, string InterfaceIPMask)> GetCurrentUpInterfaces()
        {
            var Interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in Interfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                {
                    var ipProperties = networkInterface.GetIPProperties();
                    IPv4InterfaceProperties ipv4Props = ipProperties.GetIPv4Properties();
                    // An interface without IPv4 properties is skipped even when its status is up.
                    if (ipv4Props != null)
                    {
                        // Get the IP addresses associated with the network interface
                        UnicastIPAddressInformationCollection unicastIpAddresses = ipProperties.UnicastAddresses;

                        foreach (UnicastIPAddressInformation ipAddressInfo in unicastIpAddresses)
                        {
                            // Check if it's an IPv4 address (not IPv6) on a non-loopback interface
                            if (ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            {
                                yield return (InterfaceName: networkInterface.Name,
                                              InterfaceIPAddress: ipAddressInfo.Address.ToString(),
                                              InterfaceIPMask: ipAddressInfo.IPv4Mask.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts one discover frame and collects every valid reply until a receive times out
        /// or fails. IsResponseReceived becomes true once at least one reply parses into an item.
        /// Socket setup errors are logged and leave an empty, not-received response, and the socket
        /// is always closed.
        /// </summary>
        public static LocalDiscoveryResponse GetUdapDiscoveredItems(ILogger logger, LocalDiscoveryRequest udapDiscoveryRequest)
        {
            LocalDiscoveryResponse udapDiscoveryResponse = new LocalDiscoveryResponse();
            udapDiscoveryResponse.IsResponseReceived = false;
            Socket? s = null;
            try
            {
                s = GetUdapBroadcastBindedSocket(udapDiscoveryRequest.ListeningInterfaceIPAddress, udapDiscoveryRequest.ListeningInterfaceName, udapDiscoveryRequest.ListeningPort, udapDiscoveryRequest.Timeout_S);
                var len = 0;
                byte[] rcv;

                // The frame carries the listening address and port as its UDAP source, so products
                // know where to reply.
                var macDiscoveryFrame = GetMACDiscoveryFrame(logger, udapDiscoveryRequest.ListeningInterfaceIPAddress, udapDiscoveryRequest.ListeningPort);
                try
                {
                    // A failed send is only logged and the receive loop still runs, ending at the
                    // timeout with no items.
                    s.SendTo(macDiscoveryFrame, new IPEndPoint(IPAddress.Broadcast, UdapEngine.UDAP_DEFAULT_PORT));
                }
                catch (SocketException ex)
                {
                    logger.LogError(ex.ToString());
                }

                // Large enough for one full Ethernet payload of 1500 bytes plus one spare byte; a
                // longer datagram would not fit.
                rcv = new byte[1501];
                // The socket is never set to null inside the loop, so it exits only through the
                // break in the catch below.
                while (s != null)
                {
                    try
                    {
                        len = s.Receive(rcv);
                        if (len > 0)
                        {
                            // Only the bytes actually received are handed to the parser, not the
                            // leftovers of earlier, longer datagrams in rcv.
                            var receivedData = new byte[len];
                            Array.Copy(rcv, receivedData, len);
                            // Returns null for frames that are not discover replies addressed to
                            // this interface, including any other traffic on the port.
                            var udapDiscoveredItem = GetLocalDiscoveredItemFromUdapResponse(logger, udapDiscoveryRequest.ListeningInterfaceIPAddress, udapDiscoveryRequest.ListeningInterfaceName, receivedData);

                            if (udapDiscoveredItem != null)
                            {
                                udapDiscoveryResponse.IsResponseReceived = true;
                                udapDiscoveryResponse.LocalDiscoveredItems.Add(udapDiscoveredItem);
                            }

                        }
                    }
                    catch (SocketException ex)
                    {
                        // These two error codes are logged at debug level as the normal end of the
                        // listening window; any other code is logged as an error. Both break the
                        // loop.
                        if (ex.ErrorCode == 10060 || ex.ErrorCode == 110)
                        {
                            logger.LogDebug($"SocketException after discovery timeout, error: {ex.Message} Error code : {ex.ErrorCode}");
                        }
                        else
                        {
                            logger.LogError($"SocketException during discovery process, error: {ex.Message} Error code : {ex.ErrorCode}");
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                    s.Dispose();
                    s = null;
                }
            }
            return udapDiscoveryResponse;
        }

        /// <summary>
        /// Builds the broadcast discover request: a RAW destination with an empty address and port
        /// 0, a UDP source of the given address and port, sequence number 0, UCP type, flags 1
        /// (Convert.ToByte(true)), class UAP_CLASS and method DISCOVER. The result is the bytes
        /// returned by UdapEngine.getBytes.
        /// </summary>
        public static byte[] GetMACDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort)
        {
            var udapEngine = new UdapEngine(logger);
            udapEngine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.RAW, "", 0, true);
            udapEngine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            udapEngine.UdapDatagram.setSequenceNumber(0);
            udapEngine.UdapDatagram.setType(UdapEngine.UDAP_TYPE_UCP);
            udapEngine.UcpDatagram.Flags = Convert.ToByte(true);
            udapEngine.UcpDatagram.InterfaceClassNumber = UcpDatagram.UAP_CLASS;
            udapEngine.UcpDatagram.MethodeNumber = UdapEngine.UCP_METHOD_DISCOVER;
            return udapEngine.getBytes();
        }

        /// <summary>
        /// Keeps a frame only if its method is DISCOVER, its UDAP destination is the listening
        /// interface's address or the fixed alternative address, and both source MAC and device
        /// name are non-empty. Anything else returns null, and the caller drops it.
        /// </summary>
        public static LocalDiscoveredItem? GetLocalDiscoveredItemFromUdapResponse(ILogger logger, string localInterfaceIPAddress, string localInterfaceName, byte[] receivedData)
        {
            LocalDiscoveredItem? discoveredItem = null;
            var udapEngine = new UdapEngine(logger);
            udapEngine.setBytes(receivedData);
            if (udapEngine.UcpDatagram.MethodeNumber == UdapEngine.UCP_METHOD_DISCOVER)
            {
                // Destination and interface addresses are compared as exact strings.
                if (udapEngine.UdapDatagram.AdresseDestination == localInterfaceIPAddress
                || udapEngine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                {
                    if ((udapEngine.UdapDatagram.MACAdresseSource != "") &&
                        (udapEngine.UcpDatagram.getDeviceName() != ""))
                    {
                        discoveredItem = new LocalDiscoveredItem();
                        // The Id is the MAC with colons and spaces removed; for example
                        // "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
                        discoveredItem.Id = udapEngine.UdapDatagram.MACAdresseSource.Replace(":", "").Replace(" ", "");
                        discoveredItem.MACAddress = udapEngine.UdapDatagram.MACAdresseSource;
                        // The UCP device name is used for Description, not the DEVICE_NAME
                        // argument parsed below.
                        discoveredItem.Description = udapEngine.UcpDatagram.getDeviceName();
                        var infoUdaDiscoveredItem = GetLocalDiscoveredItemFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                        // Null only when the frame has no argument list. The item then keeps just
                        // Id, MAC and Description, and its listening interface fields stay unset.
                        if (infoUdaDiscoveredItem != null)
                        {
                            discoveredItem.Code = infoUdaDiscoveredItem.Code;
                            discoveredItem.SerialNumber = infoUdaDiscoveredItem.SerialNumber;
                            discoveredItem.IPAddress = infoUdaDiscoveredItem.IPAddress;
                            discoveredItem.IPGateway = infoUdaDiscoveredItem.IPGateway;
                            discoveredItem.IPMask = infoUdaDiscoveredItem.IPMask;
                            discoveredItem.IsDhcpEnabled = infoUdaDiscoveredItem.IsDhcpEnabled;
                            discoveredItem.FirmwareId = infoUdaDiscoveredItem.FirmwareId;
                            discoveredItem.FirmwareName = infoUdaDiscoveredItem.FirmwareName;
                            discoveredItem.FirmwareVersion = infoUdaDiscoveredItem.FirmwareVersion;
                            discoveredItem.FirmwareExtension = infoUdaDiscoveredItem.FirmwareExtension;

                            discoveredItem.ListeningInterfaceIPAddress = localInterfaceIPAddress;
                            discoveredItem.ListeningInterfaceName = localInterfaceName;
                            discoveredItem.BrokerPort = BrokerPort;
                        }
                    }
                }
            }
            return discoveredItem;
        }

        /// <summary>
        /// Folds a TLV list into a new item, field by field. Codes not listed are ignored, and a
        /// code that appears twice keeps its last value. Returns null only for a null list; an
        /// empty list gives an item with default fields.
        /// </summary>
        public static LocalDiscoveredItem? GetLocalDiscoveredItemFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            var udapDiscoveredItem = new LocalDiscoveredItem();
            foreach (var argument in arguments)
            {
                switch ((ushort)argument.Code)
                {
                    case UdapTlv.ARGUMENT_DEVICE_NAME:
                        udapDiscoveredItem.Description = Encoding.UTF8.GetString(argument.Data);
                        break;
                    case UdapTlv.ARGUMENT_DEVICE_TYPE_NAME:
                        // The firmware fields are only taken when the parsed model is not blank.
                        var parser = new DeviceTypeNameParser();
                        parser.SplitInfo(Encoding.UTF8.GetString(argument.Data));
                        if (!string.IsNullOrEmpty(parser.Model.Trim()))
                        {
                            udapDiscoveredItem.FirmwareId = parser.FirmwareId;
                            udapDiscoveredItem.FirmwareName = parser.Model;
                            udapDiscoveredItem.FirmwareVersion = parser.FirmwareVersion;
                            udapDiscoveredItem.FirmwareExtension = parser.Extension;
                        }
                        break;                        
                    case UdapTlv.ARGUMENT_IP_ADDRESS:
                        // IPAddress accepts only 4-byte (IPv4) or 16-byte (IPv6) data; any other
                        // length throws, which ends the caller's parsing of the frame.
                        var ipAddress = new IPAddress(argument.Data);
                        udapDiscoveredItem.IPAddress = ipAddress.ToString();
                        break;
                    case UdapTlv.ARGUMENT_GATEWAY:
                        var gateway = new IPAddress(argument.Data);
                        udapDiscoveredItem.IPGateway = gateway.ToString();
                        break;
                    case UdapTlv.ARGUMENT_SUBNET_MASK:
                        var mask = new IPAddress(argument.Data);
                        udapDiscoveredItem.IPMask = mask.ToString();
                        break;
                    case UdapTlv.ARGUMENT_DHCP:
                        // Any non-zero first byte means DHCP on; an empty Data array throws here.
                        udapDiscoveredItem.IsDhcpEnabled = Convert.ToBoolean(argument.Data[0]);
                        break;
                    case UdapTlv.ARGUMENT_PRODUCT_CODE:
                        if (BitConverter.IsLittleEndian)
                        {
                            // Reverses argument.Data in place, so the TLV's own bytes are changed
                            // for any later reader.
                            Array.Reverse(argument.Data);
                        }
                        // The code is big-endian on the wire, in host order once reversed.
                        udapDiscoveredItem.Code = argument.Data.Length >= 2 ? BitConverter.ToUInt16(argument.Data, 0) : Convert.ToInt32(argument.Data[0]);

                        break;
                    case UdapTlv.ARGUMENT_SERIAL_NUMBER:
                        udapDiscoveredItem.SerialNumber = Convert.ToString(Encoding.UTF8.GetString(argument.Data));
                        break;
                    case UdapTlv.ARGUMENT_FIRMWARE_ID:  // generale identifier.
                        break;
                }
            }
            return udapDiscoveredItem;
        }

        /// <summary>
        /// Opens a broadcast-enabled UDP socket tied to one interface. On Linux the tie is made
        /// with SO_BINDTODEVICE on the interface name and the socket is bound to any address on the
        /// port; on other systems it is bound to the interface's IP and port. The caller owns the
        /// returned socket and must close it.
        /// </summary>
        public static Socket GetUdapBroadcastBindedSocket(string interfaceIPAddress, string interfaceName, int port, int timeout_S)
        {
            try
            {
                Socket s = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // The option value is the interface name as ASCII bytes, without a terminating
                    // zero.
                    s.SetRawSocketOption(SOL_SOCKET, SO_BINDTODEVICE, Encoding.ASCII.GetBytes(interfaceName));
                    s.Bind(new IPEndPoint(IPAddress.Any, port));
                }
                else
                {
                    s.Bind(new IPEndPoint(IPAddress.Parse(interfaceIPAddress), port));
                }
                // Seconds are turned into milliseconds, so 3 gives 3000 ms. A value of 0 means no
                // timeout, and the receive loops would then wait with no limit.
                s.SendTimeout = timeout_S * 1000;
                s.ReceiveTimeout = timeout_S * 1000;
                return s;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Broadcasts a GET_IP request for one MAC and waits for the first GET_IP reply from that
        /// MAC addressed to this interface or to the alternative address. It fills IP, gateway,
        /// mask and DHCP from that reply. Without such a reply, IsResponseReceived keeps its
        /// default and the IP fields stay unset.
        /// </summary>
        public static UdapIPAddressFetchingResponse GetIPAddress(ILogger logger, LocalDiscoveryRequest udapIPAddressFetchingRequest)
        {
            UdapIPAddressFetchingResponse udapIPAddressFetchingResponse = new UdapIPAddressFetchingResponse();
            udapIPAddressFetchingResponse.MACAddress = udapIPAddressFetchingRequest.MACAddress;

            Socket? s = null;
            try
            {
                s = GetUdapBroadcastBindedSocket(udapIPAddressFetchingRequest.ListeningInterfaceIPAddress, udapIPAddressFetchingRequest.ListeningInterfaceName, udapIPAddressFetchingRequest.ListeningPort, udapIPAddressFetchingRequest.Timeout_S);
                var len = 0;
                byte[] rcv;

                var macDiscoveryFrame = GetIPDiscoveryFrame(logger, udapIPAddressFetchingRequest.ListeningInterfaceIPAddress, udapIPAddressFetchingRequest.ListeningPort, udapIPAddressFetchingRequest.MACAddress);
                try
                {
                    s.SendTo(macDiscoveryFrame, new IPEndPoint(IPAddress.Broadcast, UdapEngine.UDAP_DEFAULT_PORT));
                }
                catch (SocketException ex)
                {
                    logger.LogError(ex.ToString());
                }

                rcv = new byte[1501];
                while (s != null)
                {
                    try
                    {
                        len = s.Receive(rcv);
                        if (len > 0)
                        {
                            var udapEngine = new UdapEngine(logger);
                            // The whole 1501-byte buffer is passed to the parser, not only the len
                            // bytes just received.
                            udapEngine.setBytes(rcv);
                            if (udapEngine.UcpDatagram.MethodeNumber == UdapEngine.UCP_METHOD_GET_IP)
                            {
                                if (udapEngine.UdapDatagram.AdresseDestination == udapIPAddressFetchingRequest.ListeningInterfaceIPAddress
                                    || udapEngine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                                {
                                    // The MAC text must match exactly, the same as the request's
                                    // MACAddress.
                                    if (udapEngine.UdapDatagram.MACAdresseSource == udapIPAddressFetchingRequest.MACAddress)
                                    {
                                        var udapIPAddressFetchingResponseLoc = GetUdapIPAddressFetchingResponseFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                                        if (udapIPAddressFetchingResponseLoc != null)
                                        {
                                            udapIPAddressFetchingResponse.IPAddress = udapIPAddressFetchingResponseLoc.IPAddress;
                                            udapIPAddressFetchingResponse.IPGateway = udapIPAddressFetchingResponseLoc.IPGateway;
                                            udapIPAddressFetchingResponse.IPMask = udapIPAddressFetchingResponseLoc.IPMask;
                                            udapIPAddressFetchingResponse.IsDhcpEnabled = udapIPAddressFetchingResponseLoc.IsDhcpEnabled;
                                            udapIPAddressFetchingResponse.IsResponseReceived = true;
                                            // Stops at the first valid reply; a matching frame
                                            // without arguments is ignored and the loop keeps
                                            // waiting.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        // Unlike in discovery, the timeout case here is logged as an error as
                        // well, since no reply for this MAC came in time.
                        if (ex.ErrorCode == 10060 || ex.ErrorCode == 110)
                        {
                            logger.LogError($"SocketException after fetching ip address timeout, error: {ex.Message} Error code : {ex.ErrorCode}");
                        }
                        else
                        {
                            logger.LogError($"SocketException during fetching ip addres, error: {ex.Message} Error code : {ex.ErrorCode}");
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                    s.Dispose();
                    s = null;
                }
            }
            return udapIPAddressFetchingResponse;
        }

        /// <summary>
        /// Reads only the IP address, gateway, subnet mask and DHCP TLVs into a new response,
        /// ignoring other codes. Returns null for a null list.
        /// </summary>
        public static UdapIPAddressFetchingResponse? GetUdapIPAddressFetchingResponseFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            var udapIPAddressFetchingResponse = new UdapIPAddressFetchingResponse();
            foreach (var argument in arguments)
            {
                switch ((ushort)argument.Code)
                {
                    case UdapTlv.ARGUMENT_IP_ADDRESS:
                        var ipAddress = new IPAddress(argument.Data);
                        udapIPAddressFetchingResponse.IPAddress = ipAddress.ToString();
                        break;
                    case UdapTlv.ARGUMENT_GATEWAY:
                        var gateway = new IPAddress(argument.Data);
                        udapIPAddressFetchingResponse.IPGateway = gateway.ToString();
                        break;
                    case UdapTlv.ARGUMENT_SUBNET_MASK:
                        var mask = new IPAddress(argument.Data);
                        udapIPAddressFetchingResponse.IPMask = mask.ToString();
                        break;
                    case UdapTlv.ARGUMENT_DHCP:
                        udapIPAddressFetchingResponse.IsDhcpEnabled = Convert.ToBoolean(argument.Data[0]);
                        break;
                }
            }
            return udapIPAddressFetchingResponse;
        }

        private static string? GetNetworkAddress(string ipAddress, string ipMask)
        {
            if (!IPAddress.TryParse(ipAddress, out var address) || !IPAddress.TryParse(ipMask, out var mask))
            {
                return null;
            }
            return new IPAddress(address.GetAddressBytes().Zip(mask.GetAddressBytes(), (a, m) => (byte)(a & m)).ToArray()).ToString();
        }

        private static string GetThirdSegment(string ipAddress)
        {
            string[] segments = ipAddress.Split('.');
            if (segments.Length != 4)
            {
                return string.Empty;
            }
            return segments[2];
        }

        /// <summary>
        /// Same layout as the discover frame except that the destination is the product's MAC with
        /// Ethernet encoding, and the method is GET_IP.
        /// </summary>
        public static byte[] GetIPDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string destinationMACAddress)
        {
            var udapEngine = new UdapEngine(logger);
            udapEngine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, destinationMACAddress, 0, false);
            udapEngine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            udapEngine.UdapDatagram.setSequenceNumber(0);
            udapEngine.UdapDatagram.setType(UdapEngine.UDAP_TYPE_UCP);
            udapEngine.UcpDatagram.Flags = Convert.ToByte(true);
            udapEngine.UcpDatagram.InterfaceClassNumber = UcpDatagram.UAP_CLASS;
            udapEngine.UcpDatagram.MethodeNumber = UdapEngine.UCP_METHOD_GET_IP;
            return udapEngine.getBytes();
        }

        /// <summary>
        /// Sends a SET_IP request carrying the new address, mask, gateway, DHCP flag and
        /// credentials to one MAC, then waits for the product's reply. ErrorCode and HashCode are
        /// copied from the first matching reply. Socket errors, including the receive timeout, are
        /// caught and logged, and the response keeps its defaults.
        /// </summary>
        public static UdapIPAddressUpdateResponse SendSetIPAddressRequest(ILogger logger, UdapIPAddressUpdateRequest udapIPAddressUpdateRequest)
        {
            UdapIPAddressUpdateResponse ipAddressUpdateResponse = new UdapIPAddressUpdateResponse();
            Socket? s = null;
            try
            {
                s = GetUdapBroadcastBindedSocket(udapIPAddressUpdateRequest.InterfaceIPAddress, udapIPAddressUpdateRequest.InterfaceName, udapIPAddressUpdateRequest.ListeningPort, udapIPAddressUpdateRequest.Timeout_S);
                byte[] ipUpdateFrame = GetIPUpdateFrame(logger, udapIPAddressUpdateRequest.InterfaceIPAddress, udapIPAddressUpdateRequest.ListeningPort, udapIPAddressUpdateRequest.MACAddress);
                // Resizes the array in place, so ipUpdateFrame now refers to the frame with the
                // arguments appended.
                AddIPAddressRequestToUdapArguments(ref ipUpdateFrame, udapIPAddressUpdateRequest);
                try
                {
                    var bytes = s.SendTo(ipUpdateFrame, new IPEndPoint(IPAddress.Broadcast, UdapEngine.UDAP_DEFAULT_PORT));
                    logger.LogDebug($"Send update request : bytes number {bytes} at {DateTime.Now.ToString()}");
                }
                catch (SocketException ex)
                {
                    logger.LogError(ex.ToString());
                }
                
                var rcv = new byte[1501];
                while (s != null)
                {
                    // There is no per-receive catch here: a timeout throws out of the loop into
                    // the outer SocketException handler.
                    var len = s.Receive(rcv);
                    if (len > 0)
                    {
                        var udapEngine = new UdapEngine(logger);
                        udapEngine.setBytes(rcv);
                        // A reply counts only if its method is SET_IP, it is addressed to this
                        // interface or to the alternative address, and it comes from the target
                        // MAC.
                        if ((udapEngine.UcpDatagram.MethodeNumber == UdapEngine.UCP_METHOD_SET_IP)
                            &&
                            (udapEngine.UdapDatagram.AdresseDestination == udapIPAddressUpdateRequest.InterfaceIPAddress
                            || udapEngine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                            &&
                            (udapEngine.UdapDatagram.MACAdresseSource == udapIPAddressUpdateRequest.MACAddress))
                        {
                            UdapIPAddressUpdateResponse? responseToUdapArguments = GetUdapIPAddressUpdateResponseFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                            if (responseToUdapArguments != null)
                            {
                                ipAddressUpdateResponse.ErrorCode = responseToUdapArguments.ErrorCode;
                                ipAddressUpdateResponse.HashCode = responseToUdapArguments.HashCode;
                            }
                            // Any matching reply ends the wait, even one without arguments, which
                            // leaves the defaults.
                            break;
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                logger.LogError($"SocketException during updating ip address, error: {ex.Message} Error code : {ex.ErrorCode} at {DateTime.Now.ToString()}");
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                    s.Dispose();
                    s = null;
                }
            }
            // This runs after every outcome, including timeouts and errors, so in this mode the
            // result is always SUCCESS_CODE.
            if (udapIPAddressUpdateRequest.IsProductInEmergencyUpgrade)  // in case of product in Emergency product;  No response from the product.
            {
                ipAddressUpdateResponse.ErrorCode = UdapIPAddressUpdateResponse.SUCCESS_CODE;
            }

            return ipAddressUpdateResponse;
        }

        /// <summary>
        /// Same layout as the GET_IP frame but with method SET_IP, and the destination port set to
        /// UdapEngine.UDAP_DEFAULT_PORT instead of 0.
        /// </summary>
        public static byte[] GetIPUpdateFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string productMACAddress)
        {
            var udapEngine = new UdapEngine(logger);
            udapEngine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, productMACAddress, UdapEngine.UDAP_DEFAULT_PORT, false);
            udapEngine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            udapEngine.UdapDatagram.setSequenceNumber(0);
            udapEngine.UdapDatagram.setType(UdapEngine.UDAP_TYPE_UCP);
            udapEngine.UcpDatagram.Flags = Convert.ToByte(true);
            udapEngine.UcpDatagram.InterfaceClassNumber = UcpDatagram.UAP_CLASS;
            udapEngine.UcpDatagram.MethodeNumber = UdapEngine.UCP_METHOD_SET_IP;
            return udapEngine.getBytes();
        }

        /// <summary>
        /// Takes ErrorCode from the first byte of the error-code TLV, which throws on empty data.
        /// HashCode keeps the TLV's byte array itself. Returns null for a null list.
        /// </summary>
        public static UdapIPAddressUpdateResponse? GetUdapIPAddressUpdateResponseFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            var updateResponse = new UdapIPAddressUpdateResponse();
            foreach (var argument in arguments)
            {
                switch ((ushort)argument.Code)
                {
                    case UdapTlv.ARGUMENT_ERROR_CODE:
                        updateResponse.ErrorCode = Convert.ToInt32(argument.Data[0]);
                        break;
                    case UdapTlv.ARGUMENT_HASH_CODE:
                        updateResponse.HashCode = argument.Data;
                        break;
                }
            }
            return updateResponse;
        }

        /// <summary>
        /// Appends the SET_IP arguments to the frame through the ref array: the new IP, mask and
        /// gateway at 4 bytes each, a DHCP byte, then a user-name TLV. A password TLV follows only
        /// when a user name is given. Example: user "admin" with a password and a hash code adds 13
        /// + (2 + 5) + (2 + 16) = 38 bytes.
        /// </summary>
        public static void AddIPAddressRequestToUdapArguments(ref byte[] buffer, UdapIPAddressUpdateRequest udapIPAddressRequest)
        {
            // Writing starts right after the last byte of the frame built by GetIPUpdateFrame.
            int index = buffer.Length;
            // Arguments length is : IPADDRESS + MASK + GATEWAY + FLAGS = 13size
            Array.Resize(ref buffer, buffer.Length + 13);
            // Exactly four bytes are copied from each address, so the addresses are expected to be
            // IPv4; an IPv6 address would contribute only its first four bytes.
            var bytes = udapIPAddressRequest.NewIPAddress.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[index] = bytes[i];
                index++;
            }
            bytes = udapIPAddressRequest.IPMask.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[index] = bytes[i];
                index++;
            }
            bytes = udapIPAddressRequest.IPGateway.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[index] = bytes[i];
                index++;
            }
            if (udapIPAddressRequest.IsDhcpEnabled)
            {
                buffer[index] = 1;
            }
            else
            {
                buffer[index] = 0;
            }
            index++;
            // A TLV here is one tag byte, one length byte, then the data. A null or empty user
            // name still sends the tag with length 0.
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {
                // Lengths count the UTF-8 bytes sent, not the characters.
                var bytesArray = Encoding.UTF8.GetBytes(udapIPAddressRequest.UserName);
                Array.Resize(ref buffer, buffer.Length + 2);     // TAG + USERLENGTH
                buffer[index] = Convert.ToByte(UdapTlv.ARGUMENT_USERNAME);
                index++;
                // Convert.ToByte throws for lengths over 255, so a user name longer than 255 UTF-8
                // bytes fails the whole request.
                buffer[index] = Convert.ToByte(bytesArray.Length);        // USERLENGTH  + MAXENTRYSIZE
                index++;
                if (Convert.ToBoolean(bytesArray.Length))
                {
                    // The array is resized to exactly the bytes needed so far, which keeps
                    // buffer.Length equal to index after each step.
                    Array.Resize(ref buffer, index + bytesArray.Length);

                    for (int i = 0; i <= bytesArray.Length - 1; i++)
                    {
                        buffer[index] = bytesArray[i];
                        index++;
                    }
                }
            }
            else
            {
                Array.Resize(ref buffer, index + 2 );
                buffer[index] = Convert.ToByte(UdapTlv.ARGUMENT_USERNAME);                        //TAG + USERLENGTH
                index++;
                buffer[index] = Convert.ToByte(0);                                                //USERLENGTH  + MAXENTRYSIZE
                index++;
            }
            // Without a user name no password TLV is written at all, whatever Password holds.
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {
                // A null password sends the password tag with length 0. An empty string gives zero
                // bytes, so it also sends length 0 if there is no hash code, but it is still
                // hashed if there is one.
                if (udapIPAddressRequest.Password != null)
                {
                    var passwordHexByte = Encoding.UTF8.GetBytes(udapIPAddressRequest.Password ?? "");
                    // With a hash code, which may come from an earlier reply, the password is not
                    // sent as is. The code sends the MD5 of the password's UTF-8 bytes followed by
                    // the hash code bytes, which is always 16 bytes long.
                    if (udapIPAddressRequest.HashCode != null)
                    {
                        var passwordAndHashCode = new byte[passwordHexByte.Length + udapIPAddressRequest.HashCode.Length];
                        for (int i = 0; i <= passwordHexByte.Length - 1; i++)
                        {
                            passwordAndHashCode[i] = passwordHexByte[i];
                        }
                        for (int i = 0; i <= udapIPAddressRequest.HashCode.Length - 1; i++)
                        {
                            passwordAndHashCode[passwordHexByte.Length + i] = udapIPAddressRequest.HashCode[i];
                        }
                        // MD5 returns 16 bytes, so the length byte below is 16 and the check that
                        // it is non-zero always passes.
                        var passwordHash = new MD5CryptoServiceProvider().ComputeHash(passwordAndHashCode);
                        Array.Resize(ref buffer, index + 2);                                      //TAG + PASSWORDLENGTH
                        buffer[index] = Convert.ToByte(UdapTlv.ARGUMENT_PASSWORD);
                        index++;
                        buffer[index] = Convert.ToByte(passwordHash.Length);
                        index++;
                        if (Convert.ToBoolean(passwordHash.Length))
                        {
                            Array.Resize(ref buffer, index + passwordHash.Length);
                            for (int i = 0; i <= passwordHash.Length - 1; i++)
                            {
                                buffer[index] = passwordHash[i];
                                index++;
                            }
                        }
                    }
                    else
                    {
                        // Without a hash code, the password's UTF-8 bytes are sent unchanged; as
                        // with the user name, a length over 255 makes Convert.ToByte throw.
                        Array.Resize(ref buffer, index + 2);                                      //TAG + PASSWORDLENGTH
                        buffer[index] = Convert.ToByte(UdapTlv.ARGUMENT_PASSWORD);
                        index++;
                        buffer[index] = Convert.ToByte(passwordHexByte.Length);
                        index++;
                        if (Convert.ToBoolean(passwordHexByte.Length))
                        {
                            Array.Resize(ref buffer, index + passwordHexByte.Length);
                            for (int i = 0; i <= passwordHexByte.Length - 1; i++)
                            {
                                buffer[index] = passwordHexByte[i];
                                index++;
                            }
                        }
                    }

                }
                else
                {
                    Array.Resize(ref buffer, index + 2);                                      //TAG + PASSWORDLENGTH
                    buffer[index] = Convert.ToByte(UdapTlv.ARGUMENT_PASSWORD);
                    index++;
                    buffer[index] = Convert.ToByte(0);
                    index++;
                }
            }
        }

        #endregion
    }
}
