/*
 * Sets up routing inside a cascading Blazored modal provider, so every routed page can open modals
 * with shared defaults. The router finds routable components in the application assembly and
 * renders a matched page through RouteView, using MainLayout as the default layout, then moves
 * focus to its first h1. URLs that match no route render PageNotFound.
 */
using Allanor.RecoveryTool.Components.Layout;
using Allanor.RecoveryTool.Components.SharedComponents;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System.Net.Http;
using RouteData = Microsoft.AspNetCore.Components.RouteData;

namespace Allanor.RecoveryTool.Components;

/// <summary>
/// Modal configuration see https://github.com/Blazored/Modal#configuring-global-cascading-settings {20/02/2024}
/// </summary>
public class Routes : Microsoft.AspNetCore.Components.ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingBlazoredModal>(0);
        // Global defaults for every modal shown beneath this provider: automatic size and middle
        // position.
        builder.AddComponentParameter(1, "Size", ModalSize.Automatic);
        builder.AddComponentParameter(2, "Position", ModalPosition.Middle);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(routerBuilder =>
        {
            routerBuilder.OpenComponent<Router>(4);
            // Only components in the assembly that holds Program are scanned for route templates.
            // Pages in any other assembly would fall through to NotFound.
            routerBuilder.AddComponentParameter(5, "AppAssembly", typeof(Program).Assembly);
            routerBuilder.AddAttribute(6, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
            {
                foundBuilder.OpenComponent<RouteView>(7);
                foundBuilder.AddComponentParameter(8, "RouteData", routeData);
                // Applied only to pages that declare no layout of their own.
                foundBuilder.AddComponentParameter(9, "DefaultLayout", typeof(MainLayout));
                foundBuilder.CloseComponent();
                foundBuilder.AddMarkupContent(10, "\r\n            ");
                foundBuilder.OpenComponent<FocusOnNavigate>(11);
                foundBuilder.AddComponentParameter(12, "RouteData", routeData);
                // After each navigation, focus moves to the first element that matches this
                // selector.
                foundBuilder.AddComponentParameter(13, "Selector", "h1");
                foundBuilder.CloseComponent();
            }));
            routerBuilder.AddAttribute(14, "NotFound", (RenderFragment)(notFoundBuilder =>
            {
                // Unknown routes open PageNotFound, which sends them to the home page.
                notFoundBuilder.OpenComponent<PageNotFound>(15);
                notFoundBuilder.CloseComponent();
            }));
            routerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
