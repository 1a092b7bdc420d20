using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;

namespace Allanor.RecoveryTool.Components.Layout;

/// <summary>
/// <para>File name: 	FooterComponent.cs</para>
/// <para>Class name:	<see cref="Components.Layout.FooterComponent"/></para>
/// <para>Creation: 	2024/02/20</para>
/// <para>Description: 	See <see cref="Components.Layout.FooterComponent"/></para>
/// <para>Update: 		2024/10/17</para>
/// </summary>
public class FooterComponent : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Localization injection
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    private IStringLocalizer<FooterComponent> _localize { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "main-footer");
        builder.AddMarkupContent(2, "<div class=\"float-right d-none d-sm-inline\">\r\n        Allanor Communications & Systems.\r\n    </div>\r\n    \r\n    ");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, "Copyright © ");
        builder.AddMarkupContent(5, "<a href=\"https://www.company.example/\">Allanor</a> ");
        // Read from the local clock each time the component renders, so the shown year changes
        // without a rebuild.
        builder.AddContent(6, DateTime.Now.Year);
        builder.AddContent(7, ".");
        builder.CloseElement();
        builder.AddContent(8, " ");
        // The English text is the lookup key. When the current culture has no translation for it,
        // the localizer returns the key itself.
        builder.AddContent(9, _localize["All rights reserved."]);
        builder.CloseElement();
    }

}
