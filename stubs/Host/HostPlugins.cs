// The example host standing in for the shop: the plug-in it loads, as plugin.json in the output folder
// Plugins/MelveVo.Misc.ProductBundles/ describes it, and the assemblies whose services it registers.
using System.Reflection;
using Nop.Core;
using Nop.Services.Plugins;

namespace Host;

public class HostPlugins
{
    public const string PluginFolder = "Plugins/MelveVo.Misc.ProductBundles";

    private HostPlugins(PluginDescriptor descriptor)
    {
        Descriptor = descriptor;
        Assemblies = [typeof(BaseEntity).Assembly, descriptor.ReferencedAssembly];
    }

    /// <summary>The descriptor read from plugin.json (the host registers it with IPluginService on start).</summary>
    public PluginDescriptor Descriptor { get; }

    public Assembly PluginAssembly => Descriptor.ReferencedAssembly;

    /// <summary>The stand-in's assembly and the plug-in's assembly.</summary>
    public IReadOnlyList<Assembly> Assemblies { get; }

    /// <summary>Reads {content root}/Plugins/MelveVo.Misc.ProductBundles/plugin.json.</summary>
    public static HostPlugins Read(string contentRoot)
    {
        return new HostPlugins(PluginDescriptor.ReadFromFile(Path.Combine(contentRoot, PluginFolder, "plugin.json")));
    }

    /// <summary>The base URL of the host's first --urls address, with 127.0.0.1 for a wildcard host, ending in "/".</summary>
    public static string OwnBaseUrl(string urls)
    {
        var first = (urls ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault() ?? "http://localhost:5000";

        foreach (var wildcard in new[] { "://*", "://+", "://0.0.0.0", "://[::]" })
            first = first.Replace(wildcard, "://127.0.0.1");

        return first.TrimEnd('/') + "/";
    }
}
