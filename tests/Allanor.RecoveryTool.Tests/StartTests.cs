using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// The program picks its UDP listening ports from 11000 up, as the tests' own discoveries do in
/// this process: it runs while no other test does.
/// </summary>
[CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
public class StartTestsCollection
{
}

[Collection(nameof(StartTests))]
public class StartTests
{
    /// <summary>
    /// Starts the published program as its users do and loads the products page with its assets.
    /// </summary>
    [Fact]
    public async Task PublishedProgramServesTheProductsPageWithItsLayoutAndAssets()
    {
        _ = Devices.Store;
        string program = Path.Combine(Environment.GetEnvironmentVariable("RT_PUBLISH")!, "Allanor.RecoveryTool");
        using var process = Process.Start(new ProcessStartInfo(program) { RedirectStandardOutput = true })!;
        try
        {
            string? line;
            Match url;
            do
            {
                line = await process.StandardOutput.ReadLineAsync();
                url = Regex.Match(line ?? "", @"Now listening on: (\S+)");
            }
            while (line != null && !url.Success);
            using var http = new HttpClient { BaseAddress = new Uri(url.Groups[1].Value) };

            string page = await http.GetStringAsync("/");
            foreach (var part in new[] { "main-header", "main-sidebar", "content-wrapper", "main-footer", "Products view" })
            {
                Assert.Contains(part, page);
            }
            foreach (var asset in new[] { "_framework/blazor.web.js", "Allanor.RecoveryTool.styles.css", "bootstrap/bootstrap.min.css",
                "bootstrap/bootstrap.min.js", "bootstrap/icheck-bootstrap.css", "adminlte/adminlte.css", "fontawesome/css/all.css",
                "fontawesome/webfonts/fa-solid-900.woff2", "app.css", "spinner.css", "setting" })
            {
                Assert.True((await http.GetAsync(asset)).IsSuccessStatusCode, asset);
            }
        }
        finally
        {
            process.Kill();
        }
    }
}
