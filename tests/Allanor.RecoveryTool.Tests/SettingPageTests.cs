/*
 * Drives the settings page through bUnit to check how the products catalog is loaded and replaced.
 * Each test starts with no extracted catalog file and with the program's own services, and reaches
 * the page by navigating before the routes render. UpdateCatalog uploads a zip built by Archive,
 * waits for the form to accept it, then submits and waits for the result toast.
 */
using System.IO.Compression;
using Allanor.RecoveryTool.Components;
using Allanor.RecoveryTool.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// The catalog is extracted beside the program, here the tests' own folder: the tests that read
/// model names share this collection and run one after the other.
/// </summary>
[Collection("Catalog")]
public class SettingPageTests : BunitContext
{
    /// <summary>
    /// Deleting this file before and after each test keeps an uploaded catalog from leaking into
    /// the next test.
    /// </summary>
    private static readonly string CatalogFile = Path.Combine(AppContext.BaseDirectory, "Catalogs.json");

    public SettingPageTests()
    {
        File.Delete(CatalogFile);
        Devices.AddProgramServices(Services);
        // Loose mode answers any JavaScript call the page makes with a default value instead of
        // failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Navigating before Render makes Routes open the settings page directly.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/setting");
    }

    protected override void Dispose(bool disposing)
    {
        File.Delete(CatalogFile);
        base.Dispose(disposing);
    }

    private static InputFileContent Archive(string catalogJson)
    {
        using var stream = new MemoryStream();
        // The archive is disposed before ToArray so the zip is complete in the stream.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("Catalogs.json").Open()))
        {
            writer.Write(catalogJson);
        }
        return InputFileContent.CreateFromBinary(stream.ToArray(), "catalog.bin");
    }

    private void UpdateCatalog(IRenderedComponent<Routes> app, InputFileContent? file, string toast)
    {
        if (file != null)
        {
            app.FindComponent<InputFile>().UploadFiles(file);
            // The label must show the chosen file name and the submit button must be enabled
            // before the click below acts on the upload.
            app.WaitForAssertion(() => Assert.Equal(("catalog.bin", false),
                (app.Find(".custom-file-label").TextContent.Trim(), app.Find("button.btn-primary").HasAttribute("disabled"))));
        }
        // With no file, the button is clicked as it stands, which exercises the empty submission.
        app.Find("button.btn-primary").Click();
        app.WaitForAssertion(() => Assert.Contains(toast, app.Markup));
    }

    [Fact]
    public async Task AnUploadedCatalogRenamesTheListedProducts()
    {
        var app = Render<Routes>();
        var catalog = Services.GetRequiredService<CatalogService>();

        UpdateCatalog(app, null, "Please select a valid products catalog.");
        UpdateCatalog(app, InputFileContent.CreateFromText("not an archive", "catalog.bin"), "Failed to update the products catalog, error : ");
        // A failed update keeps the built-in catalog, so code 0 still reads Emergency upgrade.
        Assert.Equal("Emergency upgrade", catalog.GetProductCatalog(0).Model);

        UpdateCatalog(app, Archive("""{ "Version": "2", "Items": [ { "Code": 0, "Model": "Recovery mode", "Photo": "EmergencyUpgrade" } ] }"""),
            "The products catalog has been successfully update");
        // The uploaded catalog lists only code 0, yet all twelve local products take its model
        // name, and code 113, absent from it, falls back to Unknown.
        var products = await Services.GetRequiredService<DiscoveryService>().GetLocalDiscoveredProductsAsync();
        Assert.Equal(12, products.Count);
        Assert.All(products, product => Assert.Equal("Recovery mode", product.Model));
        Assert.Equal(("Unknown", "unknown"), (catalog.GetProductCatalog(113).Model, catalog.GetProductCatalog(113).Photo));
    }

    [Fact]
    public void WithoutCatalogFileTheBuiltInCatalogApplies()
    {
        var catalog = Services.GetRequiredService<CatalogService>();

        Assert.Equal(("AirXroad", "AirXroad"), (catalog.GetProductCatalog(113).Model, catalog.GetProductCatalog(113).Photo));
        // A code the built-in catalog does not list comes back with Code -1.
        Assert.Equal(-1, catalog.GetProductCatalog(20).Code);
    }

    [Fact]
    public void AnUnknownRouteGoesBackHome()
    {
        var app = Render<Routes>();
        var navigation = Services.GetRequiredService<NavigationManager>();

        navigation.NavigateTo("/no-such-page");

        app.WaitForAssertion(() => Assert.Equal(navigation.BaseUri, navigation.Uri));
    }
}
