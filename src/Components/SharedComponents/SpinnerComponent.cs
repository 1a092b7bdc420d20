/*
 * Renders a fixed loading indicator: five bar elements inside a spinner container within a column,
 * with no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
    public class SpinnerComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole indicator is added as one static markup block at a single sequence number.
            builder.AddMarkupContent(0,
                "<div class=\"col-md-12\"><div class=\"spinner\">" +
                "<div class=\"rect1\"></div>\r\n        " +
                "<div class=\"rect2\"></div>\r\n        " +
                "<div class=\"rect3\"></div>\r\n        " +
                "<div class=\"rect4\"></div>\r\n        " +
                "<div class=\"rect5\"></div>" +
                "</div></div>");
        }
    }
}
