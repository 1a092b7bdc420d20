/*
 * Renders a static top navbar as one markup block that shows the app title in italics. It has no
 * state and uses no injected services.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;


namespace Allanor.RecoveryTool.Components.Layout;

/// <summary>
/// <para>File name: 	NavigationBar.cs</para>
/// <para>Class name:	<see cref="Components.Layout.NavigationBar"/></para>
/// <para>Creation: 	2024/02/20</para>
/// <para>Description: 	See <see cref="Components.Layout.NavigationBar"/></para>
/// <para>Update: 		2024/10/18</para>
/// </summary>
public class NavigationBar : Microsoft.AspNetCore.Components.ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Two copies of the title cover different widths: the first shows from md upward, the
        // second only at sm. Below sm, neither copy is visible.
        builder.AddMarkupContent(0, "<nav class=\"main-header navbar navbar-expand navbar-white navbar-light\" style=\"padding-bottom:9px; padding-top:10px;\"><ul class=\"navbar-nav\"><li class=\"nav-item d-none d-md-block\"><a class=\"nav-link fw-bold\"><i style=\"color: #212529\">Allanor Recovery App</i></a></li>\r\n\r\n        <li class=\"nav-item d-none d-sm-block d-md-none\"><a class=\"nav-link fw-bold\"><i style=\"color: #212529\">Allanor Recovery App</i></a></li></ul></nav>");
    }
}
