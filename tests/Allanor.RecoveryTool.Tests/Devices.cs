using Allanor.RecoveryTool.Services;
using Blazored.Modal;
using Blazored.Toast;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.RecoveryTool.Tests;

/// <summary>
/// The services as Program.cs registers them, for tests that talk to the device stand-in. Those
/// tests run only inside the network namespace of stubs/netns.sh, which sets RT_DEVICE_STORE:
/// discovery broadcasts on every up interface.
/// </summary>
public static class Devices
{
    public static string Store => Environment.GetEnvironmentVariable("RT_DEVICE_STORE")
        ?? throw new InvalidOperationException("Run the tests with: bash stubs/netns.sh test");

    public static ServiceProvider Services()
    {
        return AddProgramServices(new ServiceCollection()).BuildServiceProvider();
    }

    public static IServiceCollection AddProgramServices(IServiceCollection services)
    {
        _ = Store;
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddLogging();
        services.AddLocalization(options => options.ResourcesPath = "Resources");
        services.AddSingleton<CatalogService>();
        services.AddSingleton<DiscoveryService>();
        services.AddSingleton<FirmwareUpdateService>();
        services.AddSingleton<NetworkInterfaceUpdateService>();
        services.AddBlazoredModal();
        services.AddBlazoredToast();
        return services;
    }
}
