/*
 * Renders the root HTML document: a head with the stylesheets, scripts and base href, a HeadOutlet
 * for head content supplied by pages, and a body with the Routes component and the framework
 * script. HeadOutlet and Routes both run in interactive server mode, so page head content and
 * routed content are rendered over the live server connection.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.RecoveryTool.Components;

public class App : Microsoft.AspNetCore.Components.ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 9 are fixed per call site. The renderer's diff matches nodes by
        // these numbers, so they must stay unique and must not be computed.
        builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4, "<meta charset=\"utf-8\">\r\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n    <base href=\"/\">\r\n    <link rel=\"stylesheet\" href=\"bootstrap/bootstrap.min.css\">\r\n    <script src=\"bootstrap/bootstrap.min.js\"></script>\r\n    <link href=\"bootstrap/icheck-bootstrap.css\" rel=\"stylesheet\">\r\n    <link href=\"adminlte/adminlte.css\" rel=\"stylesheet\">\r\n    <link href=\"fontawesome/css/all.css\" rel=\"stylesheet\">\r\n    <link rel=\"stylesheet\" href=\"app.css\">\r\n    <link rel=\"stylesheet\" href=\"spinner.css\">\r\n\r\n\r\n    <link rel=\"stylesheet\" href=\"Allanor.RecoveryTool.styles.css\">\r\n    <link rel=\"icon\" type=\"image/png\" href=\"favicon.ico\">\r\n    ");
        builder.OpenComponent<HeadOutlet>(5);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n\r\n");
        builder.OpenElement(7, "body");
        builder.OpenComponent<Routes>(8);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        // Placed after the Routes component so the framework script is the last child of body.
        builder.AddMarkupContent(9, "\r\n    <script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
