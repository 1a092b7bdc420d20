/*
 * Builds a Blazor Server app with interactive components, modal, toast and localization support,
 * registers four shared services, binds the app to a loopback port chosen at start-up and opens
 * the system browser on that address once the server is listening.
 */
using Allanor.RecoveryTool.Components;
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools;
using Blazored.Modal;
using Blazored.Toast;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Forms;
using System.Diagnostics;

internal class Program
{
    static void Main(string[] args)
    {
        // Content and web roots are anchored to the executable's folder, so wwwroot and Resources
        // are found whatever the working directory is.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot")
        });

        builder.Services.AddRazorComponents()
                    .AddInteractiveServerComponents();

        builder.Services.AddBlazoredModal();
        builder.Services.AddLocalization(options =>
        {
            options.ResourcesPath = "Resources";
        });
        builder.Services.AddBlazoredToast();



        // As singletons, one instance of each service is shared by every browser circuit for the
        // app's whole lifetime.
        builder.Services.AddSingleton<CatalogService>();
        builder.Services.AddSingleton<DiscoveryService>();
        builder.Services.AddSingleton<FirmwareUpdateService>();
        builder.Services.AddSingleton<NetworkInterfaceUpdateService>();

        var app = builder.Build();

        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error", createScopeForErrors: true);
        }
        app.UseStaticFiles();

        app.UseAntiforgery();

        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode();

        // The operating system picks the port at each start, so the address changes between runs.
        int port = NetworkTools.GetFreeHttpPort();
        string url = $"http://localhost:{port}";
        app.Urls.Add(url);

        // Registered on ApplicationStarted so the browser opens only after Kestrel is listening; a
        // failure to launch is swallowed and the server keeps running.
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            try
            {
                // UseShellExecute makes the operating system hand the URL to the default browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch { /* ignore */ }
        });

        app.Run();
    }
}
