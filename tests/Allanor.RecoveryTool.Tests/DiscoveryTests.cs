/*
 * Checks discovery on the test network. The service lists 12 products, each with code 0 and with
 * catalog data such as its model. LocalRequestHandler returns all 17 devices, each seen on the
 * rt-app0 interface at 10.77.0.1.
 */
using Allanor.RecoveryTool.Data.Udap;
using Allanor.RecoveryTool.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, never in parallel with each other.
/// </summary>
[Collection("Catalog")]
public class DiscoveryTests
{
    [Fact]
    public async Task WithoutAdvancedFeaturesOnlyEmergencyDevicesAreListedWithTheirCatalogModel()
    {
        var products = await Devices.Services().GetRequiredService<DiscoveryService>().GetLocalDiscoveredProductsAsync();

        Assert.Equal(12, products.Count);
        var product = Assert.Single(products, p => p.SerialNumber == "SN-E001");
        Assert.Equal("Emergency upgrade", product.Model);
        Assert.Equal("020000000001", product.Id);
        Assert.Equal("10.77.0.9", product.IPAddress);
        Assert.Equal("FW101", product.FirmwareId);
        Assert.Equal("1.1.9", product.FirmwareVersion);
        Assert.Equal("Emergency device 1", product.Description);
        Assert.DoesNotContain(products, p => p.Code != 0);
    }

    [Fact]
    public async Task LocalRequestHandlerReturnsEveryDeviceWithItsListeningInterface()
    {
        // Reading Store throws at once, with a hint, when the tests run outside the network
        // namespace.
        _ = Devices.Store;
        var items = await LocalRequestHandler.GetLocalDiscoveredItems(NullLogger.Instance, 2);

        Assert.Equal(17, items.Count);
        var item = Assert.Single(items, i => i.SerialNumber == "SN-C001");
        Assert.Equal(113, item.Code);
        Assert.Equal("02:00:00:00:01:01", item.MACAddress);
        Assert.All(items, i => Assert.Equal(("rt-app0", "10.77.0.1"), (i.ListeningInterfaceName, i.ListeningInterfaceIPAddress)));
    }
}
