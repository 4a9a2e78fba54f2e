// The example host standing in for the shop: a view component's view named X is also looked for at
// /Plugins/MelveVo.Misc.ProductBundles/Admin/Views/X.cshtml, where the plug-in's admin views are deployed.
using Microsoft.AspNetCore.Mvc.Razor;

namespace Host;

public class PluginViewComponentLocationExpander : IViewLocationExpander
{
    private const string ComponentsPrefix = "Components/";

    public void PopulateValues(ViewLocationExpanderContext context)
    {
    }

    public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
    {
        foreach (var location in viewLocations)
            yield return location;

        // a view component asks for "Components/{component}/{view}"
        if (context.ViewName != null && context.ViewName.StartsWith(ComponentsPrefix, StringComparison.Ordinal))
        {
            var viewName = context.ViewName[(context.ViewName.LastIndexOf('/') + 1)..];
            yield return $"/{HostPlugins.PluginFolder}/Admin/Views/{viewName}.cshtml";
        }
    }
}
