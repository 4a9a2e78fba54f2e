// The example host standing in for the shop: on start, creates the host's own tables, registers the
// plug-in's descriptor (plugin.json) and installs the plug-in when the database says it is not installed.
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data.Migrations;
using Nop.Services.Plugins;

namespace Host;

public static class HostInstaller
{
    public static async Task InstallAsync(IServiceProvider services, HostPlugins plugins)
    {
        // the host's tables
        services.GetRequiredService<MigrationManager>().ApplyUpMigrations(typeof(BaseEntity).Assembly);

        using var scope = EngineContext.Current.BeginScope();
        var pluginService = scope.ServiceProvider.GetRequiredService<IPluginService>();
        var logger = scope.ServiceProvider.GetRequiredService<ILogger<HostPlugins>>();

        var descriptor = plugins.Descriptor;
        await pluginService.RegisterPluginAsync(descriptor);

        if (descriptor.Installed)
        {
            logger.LogInformation("Plug-in {FriendlyName} {Version} is installed.", descriptor.FriendlyName, descriptor.InstalledVersion);
            return;
        }

        await pluginService.InstallPluginAsync(descriptor);
        logger.LogInformation("Plug-in {FriendlyName} {Version} was installed.", descriptor.FriendlyName, descriptor.Version);
    }
}
