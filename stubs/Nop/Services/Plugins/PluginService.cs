// Stand-in of the host's plug-in service: the plug-ins the host registered (from plugin.json), and
// their installation, whose record is kept in the InstalledPlugin table.
using System.Collections.Concurrent;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Services.Plugins;

/// <summary>The descriptors the host registered, for the life of the process.</summary>
public class PluginRegistry
{
    public ConcurrentDictionary<string, PluginDescriptor> Descriptors { get; } = new(StringComparer.InvariantCultureIgnoreCase);
}

public interface IPluginService
{
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
        LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;

    Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        where TPlugin : class, IPlugin;

    /// <summary>Makes the plug-in known to the host and reads whether it is installed.</summary>
    Task RegisterPluginAsync(PluginDescriptor descriptor);

    /// <summary>Applies the plug-in assembly's migrations, calls InstallAsync and records the plug-in installed.</summary>
    Task InstallPluginAsync(PluginDescriptor descriptor);

    /// <summary>Calls UninstallAsync and records the plug-in not installed; its tables stay.</summary>
    Task UninstallPluginAsync(PluginDescriptor descriptor);

    /// <summary>Applies new migrations, calls UpdateAsync(installed version, plugin.json version) and records the version.</summary>
    Task UpdatePluginAsync(PluginDescriptor descriptor);
}

public class PluginService : IPluginService
{
    private readonly IRepository<InstalledPlugin> _installedPluginRepository;
    private readonly MigrationManager _migrationManager;
    private readonly PluginRegistry _registry;

    public PluginService(IRepository<InstalledPlugin> installedPluginRepository,
        MigrationManager migrationManager,
        PluginRegistry registry)
    {
        _installedPluginRepository = installedPluginRepository;
        _migrationManager = migrationManager;
        _registry = registry;
    }

    public async Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
        LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
    {
        return (await GetPluginDescriptorsAsync<TPlugin>(loadMode))
            .FirstOrDefault(descriptor => string.Equals(descriptor.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// The host's lookup also filters by customer, store, group, friendly name and more; this stub
    /// filters only by plug-in type and install state.
    /// </summary>
    public Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        where TPlugin : class, IPlugin
    {
        IList<PluginDescriptor> descriptors = _registry.Descriptors.Values
            .Where(descriptor => typeof(TPlugin).IsAssignableFrom(descriptor.PluginType))
            .Where(descriptor => loadMode == LoadPluginsMode.All
                || descriptor.Installed == (loadMode == LoadPluginsMode.InstalledOnly))
            .ToList();

        return Task.FromResult(descriptors);
    }

    public async Task RegisterPluginAsync(PluginDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);

        var record = await GetRecordAsync(descriptor);
        descriptor.Installed = record is not null;
        descriptor.InstalledVersion = record?.Version;
        _registry.Descriptors[descriptor.SystemName] = descriptor;
    }

    /// <summary>
    /// The host only marks a plug-in for installation and installs it on the next application
    /// restart; this stub applies the migrations, calls InstallAsync and writes the record at once.
    /// </summary>
    public async Task InstallPluginAsync(PluginDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);

        _migrationManager.ApplyUpMigrations(descriptor.ReferencedAssembly);
        await descriptor.Instance<IPlugin>().InstallAsync();

        var record = await GetRecordAsync(descriptor);
        if (record is null)
            await _installedPluginRepository.InsertAsync(new InstalledPlugin { SystemName = descriptor.SystemName, Version = descriptor.Version });
        else if (record.Version != descriptor.Version)
        {
            record.Version = descriptor.Version;
            await _installedPluginRepository.UpdateAsync(record);
        }

        descriptor.Installed = true;
        descriptor.InstalledVersion = descriptor.Version;
        _registry.Descriptors[descriptor.SystemName] = descriptor;
    }

    /// <summary>
    /// The host also defers uninstalling to the next restart; this stub calls UninstallAsync and
    /// deletes the record at once.
    /// </summary>
    public async Task UninstallPluginAsync(PluginDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);

        await descriptor.Instance<IPlugin>().UninstallAsync();

        var record = await GetRecordAsync(descriptor);
        if (record is not null)
            await _installedPluginRepository.DeleteAsync(record);

        descriptor.Installed = false;
        descriptor.InstalledVersion = null;
    }

    public async Task UpdatePluginAsync(PluginDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);

        var record = await GetRecordAsync(descriptor)
            ?? throw new InvalidOperationException($"The plug-in {descriptor.SystemName} is not installed.");

        _migrationManager.ApplyUpMigrations(descriptor.ReferencedAssembly);
        await descriptor.Instance<IPlugin>().UpdateAsync(record.Version, descriptor.Version);

        record.Version = descriptor.Version;
        await _installedPluginRepository.UpdateAsync(record);
        descriptor.InstalledVersion = descriptor.Version;
    }

    private async Task<InstalledPlugin> GetRecordAsync(PluginDescriptor descriptor)
    {
        var systemName = descriptor.SystemName;

        return await _installedPluginRepository.Table
            .Where(record => record.SystemName == systemName)
            .OrderBy(record => record.Id)
            .FirstOrDefaultAsync();
    }
}
