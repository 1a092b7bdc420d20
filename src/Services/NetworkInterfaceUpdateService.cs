/*
 * Changes the IP configuration of several products at once over UDAP and checks that each product
 * really took the new address. SendUpdateRequestsAsync runs one task per product and builds a
 * request for each one. Each request gets its own listening port, and those ports are freed only
 * after every task has ended. Each attempt goes through TryToUpdateIPAddressAsync, which sends the
 * request and then polls the product through TryToConfirmIPAddressUpdateAsync and
 * CheckIPAddressUpdateApplication. Progress is written to each ProductUpdateVM.StateDetails, and
 * UpdateStatusUpdated is raised after every change so that listeners can redraw.
 */
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Data.Udap;
using Allanor.RecoveryTool.Tools;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;

namespace Allanor.RecoveryTool.Services
{
    public class NetworkInterfaceUpdateService
    {
        private const int RETRY_NUMBER = 3;
        private const int IPADRESS_UPDATE_TIMEOUT_S = 3;
        /// <summary>
        /// One attempt can poll up to 12 times with 5 seconds before each poll, so confirmation
        /// alone can take about 60 seconds, plus each discovery timeout, before the attempt counts
        /// as failed.
        /// </summary>
        private const int NB_OF_GET_IP_RETRY = 12;
        private const int GET_IP_INTERVALL_S = 5;
        private readonly ILogger<NetworkInterfaceUpdateService> _logger;

        public NetworkInterfaceUpdateService(ILogger<NetworkInterfaceUpdateService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Raised from thread-pool threads, and possibly from several products at the same time,
        /// because every product runs inside Task.Run.
        /// </summary>
        public event Func<Task>? UpdateStatusUpdated;

        public async Task SendUpdateRequestsAsync(List<ProductUpdateVM> productUpdateVMs, NetworkInterfaceUpdateVM networkInterfaceUpdateVM)
        {
            // A concurrent bag is needed because the per-product lambdas add to it in parallel.
            var usedPorts = new ConcurrentBag<int>();
            var tasks = productUpdateVMs.Select(pu => Task.Run(async () =>
            {
                try
                {
                    pu.StateDetails = "In Progress";
                    UpdateStatusUpdated?.Invoke();

                    // With DHCP the new address is IPAddress.Any and pu.NewIPAddress is ignored. A
                    // mask, gateway or static address that cannot be parsed throws here, and the
                    // catch below records it as that product's error.
                    var request = new UdapIPAddressUpdateRequest()
                    {
                        MACAddress = pu.MACAddress,
                        InterfaceIPAddress = pu.ListeningInterfaceIPAddress,
                        InterfaceName = pu.ListeningInterfaceName,
                        NewIPAddress = networkInterfaceUpdateVM.IsDhcpEnabled ? IPAddress.Any : IPAddress.Parse(pu.NewIPAddress),
                        IPMask = IPAddress.Parse(networkInterfaceUpdateVM.Mask),
                        IPGateway = IPAddress.Parse(networkInterfaceUpdateVM.Gateway),
                        IsDhcpEnabled = networkInterfaceUpdateVM.IsDhcpEnabled,
                        Password = networkInterfaceUpdateVM.Password ?? "",
                        Timeout_S = IPADRESS_UPDATE_TIMEOUT_S,
                        IsProductInEmergencyUpgrade = pu.Code == 0, // uap_EMERGENCY_MODE_CODE
                        ListeningPort = NetworkTools.GetFreePort(UdapEngine.ListenPort)
                    };
                    usedPorts.Add(request.ListeningPort); // Store port to unassign it later

                    // Stops after a success or after a failure that must not be retried. If every
                    // attempt fails but may be retried, the product is left showing the last error
                    // message.
                    for (int i = 1; i <= RETRY_NUMBER; ++i)
                    {
                        var (success, shouldRetry, message) = await TryToUpdateIPAddressAsync(pu, request, $"IP address update attemp ({i}/{RETRY_NUMBER})");
                        if (success)
                        {
                            pu.StateDetails = "Success";
                            UpdateStatusUpdated?.Invoke();
                            break;
                        }
                        if (!shouldRetry)
                        {
                            pu.StateDetails = "Error : " + message;
                            UpdateStatusUpdated?.Invoke();
                            break;
                        }

                        pu.StateDetails = "Error : " + message;
                        UpdateStatusUpdated?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    pu.StateDetails = "Error : " + ex.Message;
                    UpdateStatusUpdated?.Invoke();
                }
            }));

            await Task.WhenAll(tasks);

            // Ports are released only after WhenAll, so a port taken by one product cannot be
            // handed to another product's request while the batch is still running.
            foreach (var port in usedPorts)
            {
                NetworkTools.UnassignPort(port);
            }
        }

        /// <returns>(success, shouldRetry, errorMessage)</returns>
        private async Task<(bool, bool, string)> TryToUpdateIPAddressAsync(ProductUpdateVM productUpdateVM, UdapIPAddressUpdateRequest udapIPAddressUpdateRequest, string attempDescription)
        {
            // The first send carries no user name. Because the request object is changed below,
            // later attempts in the retry loop send the Admin credentials straight away.
            productUpdateVM.StateDetails = attempDescription + " using anonymous credentials : sending request ...";
            UpdateStatusUpdated?.Invoke();
            var udapIPAddressUpdateResponse = LocalRequestHandler.SendSetIPAddressRequest(_logger, udapIPAddressUpdateRequest);

            // An empty-password error gets a second try as "Admin", reusing the HashCode that the
            // product returned in the first response.
            if (udapIPAddressUpdateResponse!.ErrorCode == UdapIPAddressUpdateResponse.EMPTY_PASSWORD_ERROR_CODE)
            {
                productUpdateVM.StateDetails = attempDescription + " using admin credentials : sending request ...";
                UpdateStatusUpdated?.Invoke();
                udapIPAddressUpdateRequest.UserName = "Admin";
                udapIPAddressUpdateRequest.HashCode = udapIPAddressUpdateResponse.HashCode;
                udapIPAddressUpdateResponse = LocalRequestHandler.SendSetIPAddressRequest(_logger, udapIPAddressUpdateRequest);
            }

            // An invalid password is the only case that returns shouldRetry = false. Any other
            // error code still goes on to confirmation, because the product may have applied the
            // change anyway.
            if (udapIPAddressUpdateResponse.ErrorCode == UdapIPAddressUpdateResponse.INVALID_PASSWORD_ERROR_CODE)
            {
                productUpdateVM.StateDetails = "Failed to update IP Address: Invalid password";
                UpdateStatusUpdated?.Invoke();
                return (false, false, "Failed to update IP Address: Invalid password");
            }

            productUpdateVM.StateDetails = attempDescription + " : confirmation of IP address update application in progress ...";
            UpdateStatusUpdated?.Invoke();
            var (confirmationSuccess, newProductConfiguration) = await TryToConfirmIPAddressUpdateAsync(udapIPAddressUpdateRequest);
            if (confirmationSuccess)
            {
                productUpdateVM.StateDetails = "Success";
                // Prefers the address and DHCP flag that the product reported, and falls back to
                // the values that were requested.
                productUpdateVM.NewIPAddress = newProductConfiguration?.IPAddress ?? udapIPAddressUpdateRequest.NewIPAddress.ToString();
                productUpdateVM.IsDhcpEnabled = newProductConfiguration?.IsDhcpEnabled ?? udapIPAddressUpdateRequest.IsDhcpEnabled;
                UpdateStatusUpdated?.Invoke();
            }

            return (confirmationSuccess, true, confirmationSuccess ? string.Empty : "Failed to confirm IP address update application");
        }

        private async Task<(bool, UdapIPAddressFetchingResponse?)> TryToConfirmIPAddressUpdateAsync(UdapIPAddressUpdateRequest updateRequest)
        {
            _logger.LogInformation("Starting confirmation process for MAC: " + updateRequest.MACAddress);

            // The delay comes before each check, so the product has 5 seconds to apply the change
            // before the first query.
            for (int retryNumber = 0; retryNumber < NB_OF_GET_IP_RETRY; retryNumber++)
            {
                await Task.Delay(GET_IP_INTERVALL_S * 1000);
                var checkResult = CheckIPAddressUpdateApplication(updateRequest);

                if (checkResult.Item1)
                {
                    return checkResult;
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Asks the product for its current IP configuration through a discovery request on a fresh
        /// port, which is released as soon as the answer or the timeout arrives.
        /// </summary>
        private (bool, UdapIPAddressFetchingResponse?) CheckIPAddressUpdateApplication(UdapIPAddressUpdateRequest updateRequest)
        {
            var udapDiscoveryRequest = new LocalDiscoveryRequest()
            {
                MACAddress = updateRequest.MACAddress,
                ListeningInterfaceIPAddress = updateRequest.InterfaceIPAddress,
                ListeningInterfaceName = updateRequest.InterfaceName,
                Timeout_S = IPADRESS_UPDATE_TIMEOUT_S,
                ListeningPort = NetworkTools.GetFreePort(UdapEngine.ListenPort)
            };

            var udapIPAddressFetchingResponse = LocalRequestHandler.GetIPAddress(_logger, udapDiscoveryRequest);
            NetworkTools.UnassignPort(udapDiscoveryRequest.ListeningPort);

            if (udapIPAddressFetchingResponse.IsResponseReceived)
            {
                if ((udapIPAddressFetchingResponse.IsDhcpEnabled && updateRequest.IsDhcpEnabled && udapIPAddressFetchingResponse.IPAddress != "0.0.0.0")
                    || (udapIPAddressFetchingResponse.IPAddress == updateRequest.NewIPAddress.ToString() && udapIPAddressFetchingResponse.IPAddress != "0.0.0.0"))
                {
                    return (true, udapIPAddressFetchingResponse);
                }
                // A product that answers with something else is passed back, but the caller
                // retries only on the flag.
                return (false, udapIPAddressFetchingResponse);
            }
            return (false, null);
        }
    }
}
