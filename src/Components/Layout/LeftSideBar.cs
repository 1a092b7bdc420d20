/*
 * Renders the left sidebar: a brand link with two logo images, then a vertical nav list. The list
 * holds a Products view link and, only when the catalog service reports advanced features as
 * active, a Settings link. The check runs on every render, so the Settings entry appears or
 * disappears only when this component re-renders.
 */
using Allanor.RecoveryTool.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Allanor.RecoveryTool.Components.Layout;

/// <summary>
/// <para>File name: 	LeftSideBar.cs</para>
/// <para>Class name:	<see cref="Components.Layout.LeftSideBar"/></para>
/// <para>Creation: 	2024/02/20</para>
/// <para>Description: 	See <see cref="Components.Layout.LeftSideBar"/></para>
/// <para>Update: 		2024/10/17</para>
/// </summary>
public class LeftSideBar : Microsoft.AspNetCore.Components.ComponentBase
{

    /// <summary>
    /// <see cref="Services.CatalogService"/> injection
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject] private CatalogService _catalogService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "main-sidebar sidebar-dark-primary elevation-sm-4 d-flex flex-column");
        builder.AddMarkupContent(2, "<a href=\"#\" class=\"brand-link\"><img class=\"elevation-3 brand-image\" src=\"/icons/RecoveryTool.png\">\r\n        <img class=\"brand-text\" src=\"/icons/logo-allanor-light.png\" alt=\"ALLANOR Communications & Systems\" style=\"width:150px; margin-left:12px;\"></a>\r\n\r\n    \r\n    ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sidebar d-flex my-3");
        builder.AddAttribute(5, "style", "flex:1 auto");
        builder.OpenElement(6, "ul");
        builder.AddAttribute(7, "class", "nav nav-pills nav-sidebar d-flex flex-column");
        builder.AddAttribute(8, "style", "flex:1 auto;");

        // Products view link
        builder.OpenElement(9, "li");
        builder.AddAttribute(10, "class", "nav-item");
        builder.OpenComponent<NavLink>(11);
        builder.AddComponentParameter(12, "class", "nav-link");
        builder.AddComponentParameter(13, "href", "/");
        // All makes the link active only when the whole URL matches the root, so it is not
        // highlighted on /Setting or other pages.
        builder.AddComponentParameter(14, "Match", NavLinkMatch.All);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(linkBuilder =>
        {
            linkBuilder.AddMarkupContent(16, "<i class=\"nav-icon fas fa-th mr-3\"></i>Products view\r\n                ");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Settings link
        if (_catalogService.AreAdvancedFeaturesActivated())
        {
            // Sequence numbers 17 to 24 belong only to this conditional block, which lets the diff
            // add or remove the whole item when the condition flips.
            builder.OpenElement(17, "li");
            // In the flex column, mt-auto pushes the Settings item to the bottom of the sidebar.
            builder.AddAttribute(18, "class", "nav-item mt-auto");
            builder.OpenComponent<NavLink>(19);
            builder.AddComponentParameter(20, "class", "nav-link");
            builder.AddComponentParameter(21, "href", "/Setting");
            // Prefix keeps Settings highlighted on /Setting and on any deeper path such as
            // /Setting/x.
            builder.AddComponentParameter(22, "Match", NavLinkMatch.Prefix);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(linkBuilder =>
            {
                linkBuilder.AddMarkupContent(24, "<i class=\"nav-icon fas fa-cog mr-3\"></i>Settings\r\n                    ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Closes ul, then the sidebar div, then aside, in reverse of the order they were opened. A
        // mismatch here would corrupt the render tree.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
