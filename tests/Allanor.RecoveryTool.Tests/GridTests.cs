using Allanor.RecoveryTool.Components;
using AngleSharp.Dom;
using Bunit;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// The products page as Routes joins it (layout, modal cascade, router), over the device stand-in.
/// </summary>
public class GridTests : BunitContext
{
    private readonly IRenderedComponent<Routes> _app;

    public GridTests()
    {
        Devices.AddProgramServices(Services);
        JSInterop.Mode = JSRuntimeMode.Loose;
        _app = Render<Routes>();
        _app.WaitForAssertion(() => Assert.Equal(12, Rows().Count), TimeSpan.FromSeconds(20));
    }

    private IReadOnlyList<IElement> Rows() => _app.FindAll(".card-body tbody tr");

    private List<string> Column(int cell) => Rows().Select(row => row.Children[cell].TextContent).ToList();

    private IElement Header(string title) => _app.FindAll("th").First(th => th.TextContent.Trim() == title);

    [Fact]
    public void PagesAndSortsTheProductsInTheOrderOfTheArrow()
    {
        Assert.All(Rows(), row => Assert.Equal(Header("Serial Number").ParentElement!.Children.Length, row.Children.Length));

        _app.Find("select").Change("10");
        Assert.Equal(10, Rows().Count);
        _app.FindAll(".page-link").Single(link => link.TextContent == "»").Click();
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
        _app.FindAll("button").First(b => b.TextContent == "Update firmware").Click();
        _app.WaitForAssertion(() => Assert.Contains("Please select at one product to perform this action", _app.Markup));

        Rows()[1].QuerySelector("input")!.Change(true);
        Rows()[4].QuerySelector("input")!.Change(true);
        _app.FindAll("button").First(b => b.TextContent == "Update firmware").Click();
        Assert.Equal(new[] { Column(2)[1], Column(2)[4] }, _app.FindAll(".modal-body tbody tr").Select(row => row.Children[2].TextContent));
        _app.Find(".btn-close").Click();

        _app.Find("#selectAllCheckbox").Change(true);
        _app.FindAll("button").First(b => b.TextContent == "Update network settings").Click();
        Assert.Equal(12, _app.FindAll(".modal-body tbody tr").Count);
    }
}
