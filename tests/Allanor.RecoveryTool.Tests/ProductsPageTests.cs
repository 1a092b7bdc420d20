/*
 * Drives the whole app through bUnit, starting at Routes with the services of Program.cs, and
 * works on the products grid filled by discovery of the test network. The constructor waits for
 * the 12 rows. The helpers find rows, cells, buttons and headers by their markup and text. The
 * tests cover paging and sorting, how the update buttons pass the checked rows to the modal, a
 * firmware upload that ends up on the devices, and the network form's address check.
 */
using Allanor.RecoveryTool.Components;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// The products page as Routes joins it (layout, modal cascade, router), over the device stand-in.
/// </summary>
public class ProductsPageTests : BunitContext
{
    private readonly IRenderedComponent<Routes> _app;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh render of the
    /// app.
    /// </summary>
    public ProductsPageTests()
    {
        Devices.AddProgramServices(Services);
        // Loose mode lets the JavaScript calls that the components make go through without setup,
        // returning default values.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _app = Render<Routes>();
        // Discovery takes time, so the test waits up to 20 seconds for the grid.
        _app.WaitForAssertion(() => Assert.Equal(12, Rows().Count), TimeSpan.FromSeconds(20));
        // The page renders once more when its initialization ends: let the renderer finish.
        _app.InvokeAsync(() => { }).Wait();
    }

    /// <summary>
    /// Rows of the products grid, found under .card-body; the cells used below are 2 for the Id, 3
    /// for the serial number and 4 for the IP address.
    /// </summary>
    private IReadOnlyList<IElement> Rows() => _app.FindAll(".card-body tbody tr");

    private List<string> Column(int cell) => Rows().Select(row => row.Children[cell].TextContent).ToList();

    private void Click(string action) => _app.FindAll("button").First(b => b.TextContent == action).Click();

    /// <summary>
    /// Waits until the modal shows its table rows.
    /// </summary>
    private IReadOnlyList<IElement> ModalRows() => _app.WaitForElements(".modal-body tbody tr");

    private IElement Header(string title) => _app.FindAll("th").First(th => th.TextContent.Trim() == title);

    [Fact]
    public void PagesAndSortsTheProductsInTheOrderOfTheArrow()
    {
        // Each row has as many cells as the header row, the checkbox cell included.
        Assert.All(Rows(), row => Assert.Equal(Header("Serial Number").ParentElement!.Children.Length, row.Children.Length));

        _app.Find("select").Change("10");
        Assert.Equal(10, Rows().Count);
        _app.FindAll(".page-link").Single(link => link.TextContent == "»").Click();
        // 12 products at 10 a page leave 2 on the second page.
        Assert.Equal(2, Rows().Count);
        _app.Find("select").Change("20");

        Header("Serial Number").Click();
        Assert.Equal(Column(3).Order(), Column(3));
        Assert.Contains("fa-sort-up", Header("Serial Number").InnerHtml);
        Header("Serial Number").Click();
        Assert.Equal(Column(3).OrderDescending(), Column(3));
        Assert.Contains("fa-sort-down", Header("Serial Number").InnerHtml);

        Header("IP Address").Click();
        Assert.Equal(new[] { "10.77.0.9", "10.77.0.10", "10.77.0.11" }, Column(4).Take(3));
    }

    [Fact]
    public void UpdateActionsReceiveTheSelectedProductsOrWarn()
    {
        Click("Update firmware");
        // With nothing checked, the warning text appears.
        _app.WaitForAssertion(() => Assert.Contains("Please select at one product to perform this action", _app.Markup));

        Rows()[1].QuerySelector("input")!.Change(true);
        Rows()[4].QuerySelector("input")!.Change(true);
        Click("Update firmware");
        // The modal lists the two checked rows, by Id, in the grid's order.
        Assert.Equal(new[] { Column(2)[1], Column(2)[4] }, ModalRows().Select(row => row.Children[2].TextContent));
        _app.Find(".btn-close").Click();

        _app.Find("#selectAllCheckbox").Change(true);
        Click("Update network settings");
        // Select All checks all 12 rows, and all of them reach the modal.
        Assert.Equal(12, ModalRows().Count);
    }

    [Fact]
    public void FirmwareOfTheSelectedProductsIsSentThroughTheModal()
    {
        var ids = new List<string>();
        foreach (var serialNumber in new[] { "SN-E003", "SN-E004" })
        {
            var row = Rows().Single(row => row.Children[3].TextContent == serialNumber);
            ids.Add(row.Children[2].TextContent);
            row.QuerySelector("input")!.Change(true);
        }
        Click("Update firmware");

        _app.WaitForElement(".modal-body button[type=submit]").Click();
        Assert.Contains("You must select a firmware file  !", _app.Find(".validation-errors").TextContent);

        byte[] firmware = Enumerable.Range(0, 3000).Select(i => (byte)(i * 3)).ToArray();
        _app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(firmware, "firmware.bin"));
        // The file is saved once its name shows and the Start button is enabled again.
        _app.WaitForAssertion(() => Assert.Equal(("firmware.bin", false),
            (_app.Find(".modal-body .custom-file-label").TextContent, _app.Find(".modal-body button[type=submit]").HasAttribute("disabled"))));
        _app.Find(".modal-body button[type=submit]").Click();
        // While the devices receive the file, another one cannot be picked in its place.
        Assert.True(_app.Find(".modal-body input[type=file]").HasAttribute("disabled"));

        _app.WaitForAssertion(() => Assert.Equal(new[] { "Success", "Success" }, _app.FindAll(".modal-body tbody tr").Select(row => row.Children[6].TextContent)),
            TimeSpan.FromSeconds(30));
        // Each device's stored file equals the uploaded bytes.
        Assert.All(ids, id => Assert.Equal(firmware, File.ReadAllBytes(Path.Combine(Devices.Store, id + ".bin"))));
    }

    [Fact]
    public void NetworkFormRefusesAnInvalidAddress()
    {
        Rows()[0].QuerySelector("input")!.Change(true);
        Click("Update network settings");
        _app.WaitForElement("#dhcpOptionInput").Change(false);

        // Three octets do not make an IPv4 address, and the error shows under the field as soon as
        // the value is typed.
        _app.Find("#newIPAddressInput").Input("10.77.0");
        Assert.Contains("Invalid IP address format.", _app.Find(".modal-body .error-message").TextContent);
        // A valid gateway typed afterwards leaves the start address in error.
        _app.Find("#newGatewayInput").Input("10.77.0.1");
        _app.Find(".modal-body button[type=submit]").Click();
        _app.WaitForAssertion(() => Assert.Contains("You have to specify a valid configuration", _app.Markup));
    }
}
