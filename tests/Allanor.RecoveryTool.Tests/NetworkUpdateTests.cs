/*
 * Exercises NetworkInterfaceUpdateService on devices of the test network, the raw UDAP request
 * sent to an emergency device, and the NetworkInterfaceUpdateComponent form rendered by bUnit. The
 * service tests change devices through SendAsync, then discover them again to see the addresses
 * they now hold. The form tests give the form three made-up products and read its table rows. They
 * check how the start address and increment are spread over the rows and how drag and drop
 * reorders them.
 */
using System.Diagnostics;
using System.Net;
using Allanor.RecoveryTool.Components.UpdateComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Data.Udap;
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;

namespace Allanor.RecoveryTool.Tests;

public class NetworkUpdateTests
{
    private readonly ServiceProvider _services = Devices.Services();

    /// <summary>
    /// Runs a fresh discovery on each call, so a later call sees the addresses after an update;
    /// ordering by serial number fixes which product is at index 0.
    /// </summary>
    private static async Task<List<ProductUpdateVM>> ProductsAsync(params string[] serialNumbers) =>
        (await LocalRequestHandler.GetLocalDiscoveredItems(NullLogger.Instance, 2))
            .Where(item => serialNumbers.Contains(item.SerialNumber)).OrderBy(item => item.SerialNumber)
            .Select(item => new ProductUpdateVM(new ProductVM(item))).ToList();

    private async Task SendAsync(List<ProductUpdateVM> products, bool isDhcpEnabled, string password)
    {
        // Mask, gateway and an increment of 1 are fixed; only DHCP and the password vary between
        // tests.
        var settings = new NetworkInterfaceUpdateVM(_services.GetRequiredService<IStringLocalizer<NetworkInterfaceUpdateComponent>>())
        {
            IsDhcpEnabled = isDhcpEnabled, Mask = "255.255.255.0", Gateway = "10.77.0.1", Increment = 1, Password = password
        };
        await _services.GetRequiredService<NetworkInterfaceUpdateService>().SendUpdateRequestsAsync(products, settings);
    }

    [Fact]
    public async Task DevicesTakeTheirNewStaticAddressesWithOrWithoutPassword()
    {
        var products = await ProductsAsync("SN-C002", "SN-C003");
        products[0].NewIPAddress = "10.77.0.140";
        products[1].NewIPAddress = "10.77.0.141";

        await SendAsync(products, false, "admin1");

        // NewIPAddress keeps the requested address, and the next line rediscovers the devices to
        // check that they answer at it.
        Assert.Equal(new[] { ("Success", "10.77.0.140"), ("Success", "10.77.0.141") }, products.Select(p => (p.StateDetails, p.NewIPAddress)));
        Assert.Equal(new[] { "10.77.0.140", "10.77.0.141" }, (await ProductsAsync("SN-C002", "SN-C003")).Select(p => p.IPAddress));
    }

    [Fact]
    public async Task AWrongPasswordEndsAtOnce()
    {
        var products = await ProductsAsync("SN-C004");
        products[0].NewIPAddress = "10.77.0.142";
        var watch = Stopwatch.StartNew();

        await SendAsync(products, false, "wrong");

        Assert.Equal("Error : Failed to update IP Address: Invalid password", products[0].StateDetails);
        // The five-second bound tells a stop at the first refusal apart from waiting for a
        // confirmation or trying again.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "no confirmation and no further attempt");
        Assert.Equal("10.77.0.42", (await ProductsAsync("SN-C004"))[0].IPAddress);
    }

    [Fact]
    public async Task ADeviceSwitchesToDhcpAndKeepsItsAddress()
    {
        var products = await ProductsAsync("SN-C005");

        await SendAsync(products, true, "");

        Assert.Equal(("Success", "10.77.0.43", true), (products[0].StateDetails, products[0].NewIPAddress, products[0].IsDhcpEnabled));
    }

    [Fact]
    public async Task AnEmergencyDeviceTakesTheRequestThatItDoesNotAnswer()
    {
        var product = (await ProductsAsync("SN-E012"))[0];
        // The request gives the device its current address again and flags it as in emergency
        // upgrade, with a one-second timeout.
        var request = new UdapIPAddressUpdateRequest
        {
            MACAddress = product.MACAddress, InterfaceIPAddress = product.ListeningInterfaceIPAddress, InterfaceName = product.ListeningInterfaceName,
            NewIPAddress = IPAddress.Parse(product.IPAddress), IPMask = IPAddress.Parse("255.255.255.0"), IPGateway = IPAddress.Parse("10.77.0.1"),
            Timeout_S = 1, IsProductInEmergencyUpgrade = true, ListeningPort = NetworkTools.GetFreePort(11000)
        };

        Assert.Equal(UdapIPAddressUpdateResponse.SUCCESS_CODE, LocalRequestHandler.SendSetIPAddressRequest(NullLogger.Instance, request).ErrorCode);
        // The port from GetFreePort is handed back once the request has returned.
        NetworkTools.UnassignPort(request.ListeningPort);
    }

    private static IRenderedComponent<NetworkInterfaceUpdateComponent> Form(BunitContext context)
    {
        Devices.AddProgramServices(context.Services);
        var products = Enumerable.Range(1, 3).Select(n => new ProductVM(new LocalDiscoveredItem { Id = $"{n}", IPAddress = $"10.77.0.{n}" })).ToArray();
        return context.Render<NetworkInterfaceUpdateComponent>(parameters => parameters.Add(p => p.Products, products));
    }

    [Fact]
    public void TheFormHandsOutAddressesByTheIncrementSkippingTheEndsOfEachOctet()
    {
        using var context = new BunitContext();
        var form = Form(context);

        form.Find("#dhcpOptionInput").Change(false);
        form.Find("#incrementInput").Change("2");
        form.Find("#newIPAddressInput").Input("10.77.0.250");
        Assert.Equal(new[] { "10.77.0.250", "10.77.0.252", "10.77.1.1" }, form.FindAll("tbody tr").Select(row => row.Children[5].TextContent));

        // The selected rows keep consecutive addresses in row order.
        form.FindAll("tbody tr")[0].QuerySelector("input")!.Change(false);
        // After the first row is unchecked, the two remaining rows take .250 and .252.
        Assert.Equal(new[] { "10.77.0.250", "10.77.0.252" }, form.FindAll("tbody tr").Skip(1).Select(row => row.Children[5].TextContent));

        form.Find("#incrementInput").Change("0");
        form.Find("button[type=submit]").Click();
        // An increment of 0 is reported in the validation summary once the form is submitted.
        Assert.Contains("Increment must be a positive value", form.Find(".validation-errors").TextContent);
    }

    [Fact]
    public void RowsMoveOnlyWhenARowOfTheTableIsDroppedOnAnother()
    {
        using var context = new BunitContext();
        var form = Form(context);
        // Column 2 holds each row's Id, so the list gives the row order.
        List<string> Ids() => form.FindAll("tbody tr").Select(row => row.Children[2].TextContent).ToList();

        // Something dragged from outside the table, before and after a row's drag that ends elsewhere.
        form.FindAll("tbody tr")[2].Drop();
        form.FindAll("tbody tr")[0].DragStart();
        form.FindAll("tbody tr")[0].DragEnd();
        form.FindAll("tbody tr")[2].Drop();
        Assert.Equal(new[] { "1", "2", "3" }, Ids());

        form.FindAll("tbody tr")[2].DragStart();
        form.FindAll("tbody tr")[0].Drop();
        // Row 3 dropped on row 1 takes its place and pushes rows 1 and 2 down.
        Assert.Equal(new[] { "3", "1", "2" }, Ids());
    }
}
