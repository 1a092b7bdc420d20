/*
 * Checks that the grid helpers order products by the numbers inside dotted strings rather than by
 * plain text, in both directions, and that a paged grid renders nothing before it has items.
 */
using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Data.Udap;
using Allanor.RecoveryTool.Helpers;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.RecoveryTool.Tests;

public class SortingGridHelperTests
{
    /// <summary>
    /// Builds a product with only the one field under test set; the other fields stay empty
    /// strings.
    /// </summary>
    private static ProductVM Product(string ip = "", string version = "", string firmwareId = "") =>
        new(new LocalDiscoveredItem { IPAddress = ip, FirmwareVersion = version, FirmwareId = firmwareId });

    [Fact]
    public void AddressesSortByTheNumberOfEachOctetFromTheFirst()
    {
        var products = new[] { "10.0.1.2", "10.0.0.200", "9.255.255.255", "10.0.0.30" }.Select(ip => Product(ip: ip));

        Assert.Equal(new[] { "9.255.255.255", "10.0.0.30", "10.0.0.200", "10.0.1.2" },
            SortingGridHelper.SortByIp(false, products).Select(p => p.IPAddress));
        Assert.Equal(new[] { "10.0.1.2", "10.0.0.200", "10.0.0.30", "9.255.255.255" },
            SortingGridHelper.SortByIp(true, products).Select(p => p.IPAddress));
    }

    [Fact]
    public void VersionsAndFirmwareIdsSortTheirNumericPartsAsNumbers()
    {
        // 1.9.2 precedes 1.9.12 because 2 < 12, and 1.10.0 follows both because 10 > 9.
        var versions = new[] { "1.10.0", "1.9.12", "1.9.2", "2.0.0" }.Select(v => Product(version: v));
        Assert.Equal(new[] { "1.9.2", "1.9.12", "1.10.0", "2.0.0" },
            SortingGridHelper.SortByVersion(false, versions).Select(p => p.FirmwareVersion));

        // Letter parts compare as text first, so b.x.2 comes last, while a.x.9 precedes a.x.10 by
        // number.
        var firmwares = new[] { "b.x.2", "a.x.10", "a.x.9" }.Select(f => Product(firmwareId: f));
        Assert.Equal(new[] { "a.x.9", "a.x.10", "b.x.2" },
            SortingGridHelper.SortByFirmware(false, firmwares).Select(p => p.FirmwareId));
    }

    [Fact]
    public void ThePagedGridRendersNoRowBeforeItsItemsAreSupplied()
    {
        using var context = new BunitContext();
        context.Services.AddLocalization();

        // Paging is enabled with a page size of 20, but Items is never supplied, so tbody has no
        // rows.
        var grid = context.Render<SortingGrid<ProductVM>>(parameters => parameters.Add(p => p.IsPagingEnabled, true).Add(p => p.PageSize, 20));

        Assert.Empty(grid.FindAll("tbody tr"));
    }
}
