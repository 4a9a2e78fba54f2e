// Stand-in of the host's plug-in contracts: the plug-in class, its descriptor (read from plugin.json)
// and the modes in which plug-ins are looked up.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Nop.Services.Plugins;

public interface IPlugin
{
    PluginDescriptor PluginDescriptor { get; set; }

    string GetConfigurationPageUrl();

    Task InstallAsync();

    Task UninstallAsync();

    Task UpdateAsync(string currentVersion, string targetVersion);
}

public abstract class BasePlugin : IPlugin
{
    public virtual PluginDescriptor PluginDescriptor { get; set; }

    public virtual string GetConfigurationPageUrl()
    {
        return null;
    }

    public virtual Task InstallAsync()
    {
        return Task.CompletedTask;
    }

    public virtual Task UninstallAsync()
    {
        return Task.CompletedTask;
    }

    public virtual Task UpdateAsync(string currentVersion, string targetVersion)
    {
        return Task.CompletedTask;
    }
}

public enum LoadPluginsMode
{
    InstalledOnly,
    NotInstalledOnly,
    All
}

public class PluginDescriptor
{
    public string SystemName { get; set; }

    public string FriendlyName { get; set; }

    /// <summary>The version plugin.json gives</summary>
    public string Version { get; set; }

    public bool Installed { get; set; }

    /// <summary>The version installed in the database (null while not installed)</summary>
    public string InstalledVersion { get; set; }

    public Type PluginType { get; set; }

    public Assembly ReferencedAssembly { get; set; }

    /// <summary>
    /// Reads plugin.json (SystemName, FriendlyName, Version, AssemblyFileName, and optionally PluginType, the full
    /// name of the plug-in class). The assembly is taken from the loaded ones by name, else loaded from the file
    /// beside plugin.json or in the application folder. The plug-in class is PluginType, else the one IPlugin
    /// class of the assembly.
    /// </summary>
    public static PluginDescriptor ReadFromFile(string pluginJsonPath)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(pluginJsonPath));
        var root = document.RootElement;
        string Read(string name) => root.TryGetProperty(name, out var value) ? value.GetString() : null;

        var assemblyFileName = Read("AssemblyFileName") ?? throw new InvalidOperationException($"{pluginJsonPath} names no AssemblyFileName.");
        var assemblyName = Path.GetFileNameWithoutExtension(assemblyFileName);
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == assemblyName)
            ?? LoadAssembly(assemblyName, new[]
            {
                Path.Combine(Path.GetDirectoryName(Path.GetFullPath(pluginJsonPath))!, assemblyFileName),
                Path.Combine(AppContext.BaseDirectory, assemblyFileName)
            });

        var typeName = Read("PluginType");
        var pluginType = typeName is not null
            ? assembly.GetType(typeName, true)
            : assembly.GetTypes().Single(type => typeof(IPlugin).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract);

        return new PluginDescriptor
        {
            SystemName = Read("SystemName"),
            FriendlyName = Read("FriendlyName"),
            Version = Read("Version"),
            PluginType = pluginType,
            ReferencedAssembly = assembly
        };
    }

    /// <summary>Creates the plug-in in the current scope (EngineContext) and sets its descriptor.</summary>
    public virtual T Instance<T>() where T : class, IPlugin
    {
        var plugin = (T)ActivatorUtilities.CreateInstance(EngineContext.Current.ServiceProvider, PluginType);
        plugin.PluginDescriptor = this;

        return plugin;
    }

    private static Assembly LoadAssembly(string assemblyName, IEnumerable<string> paths)
    {
        var path = paths.FirstOrDefault(File.Exists);

        return path is not null ? Assembly.LoadFrom(path) : Assembly.Load(new AssemblyName(assemblyName));
    }
}
