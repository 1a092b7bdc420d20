/*
 * Sends a firmware file to a device reached over HTTP. It checks the outcome in two places: the
 * status text that FirmwareUpdateService leaves on the product, and the file the device writes
 * under Devices.Store.
 */
using System.Net;
using Allanor.RecoveryTool.Components.UpdateComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Data.Udap;
using Allanor.RecoveryTool.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;

namespace Allanor.RecoveryTool.Tests;

public class FirmwareUpdateTests
{
    private readonly ServiceProvider _services = Devices.Services();
    /// <summary>
    /// 5000 bytes of a repeating pattern (i * 7 cut to a byte), so a copy with wrong or missing
    /// bytes fails the comparison.
    /// </summary>
    private readonly byte[] _firmware = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();

    private FirmwareUpdateVM Firmware(string? password)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, _firmware);
        return new FirmwareUpdateVM(_services.GetRequiredService<IStringLocalizer<BaseUpdateComponent>>()) { FirmwarePath = path, Password = password };
    }

    private async Task<string> SendAsync(ProductUpdateVM product, FirmwareUpdateVM firmware)
    {
        // The service reports per product, so the result is read from StateDetails once the whole
        // send has ended.
        await _services.GetRequiredService<FirmwareUpdateService>().SendUpdateRequestsAsync([product], firmware);
        return product.StateDetails;
    }

    [Fact]
    public async Task ADeviceOutOfEmergencyModeIsEnabledOverHttpWithItsPassword()
    {
        var item = (await LocalRequestHandler.GetLocalDiscoveredItems(NullLogger.Instance, 2)).Single(i => i.SerialNumber == "SN-C001");
        var product = new ProductUpdateVM(new ProductVM(item));
        // Removing any earlier copy lets the next assertion show that the wrong password wrote
        // nothing.
        File.Delete(Path.Combine(Devices.Store, product.Id + ".bin"));

        Assert.Equal("Error : Upgrade Error : Invalid password", await SendAsync(product, Firmware("wrong")));
        Assert.False(File.Exists(Path.Combine(Devices.Store, product.Id + ".bin")));

        Assert.Equal("Success", await SendAsync(product, Firmware("secret")));
        Assert.Equal(_firmware, File.ReadAllBytes(Path.Combine(Devices.Store, product.Id + ".bin")));
        // The product's certificate is accepted for its own requests, not for the whole process.
        Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
    }
}
