using Blazored.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.RecoveryTool.Components.Layout;

/// <summary>
/// Default layout of the routed pages: the AdminLTE wrapper with the header, the side menu, the
/// page body and the footer, then the container that shows the toasts the pages raise.
/// </summary>
public class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wrapper");
        builder.OpenComponent<NavigationBar>(2);
        builder.CloseComponent();
        builder.OpenComponent<LeftSideBar>(3);
        builder.CloseComponent();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "content-wrapper");
        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "content");
        builder.AddContent(8, Body);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<FooterComponent>(9);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<BlazoredToasts>(10);
        builder.CloseComponent();
    }
}
