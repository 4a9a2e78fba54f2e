// The example host standing in for the shop: the admin plug-in page, with the plug-in's descriptor, a link
// to its configuration page, and its install, uninstall and update actions.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Web.Framework;

namespace Host.Areas.Admin.Controllers;

/// <summary>
/// Install, Uninstall and Update all go through RunAsync, which finds the descriptor only in the
/// given load mode. A missing descriptor or a thrown exception becomes an error notification
/// instead of an error page, and every path redirects to List.
/// </summary>
[Area(AreaNames.ADMIN)]
public class PluginController : Controller
{
    private readonly INotificationService _notificationService;
    private readonly IPluginService _pluginService;

    public PluginController(INotificationService notificationService, IPluginService pluginService)
    {
        _notificationService = notificationService;
        _pluginService = pluginService;
    }

    /// <summary>GET /Admin/Plugin/List</summary>
    public async Task<IActionResult> List()
    {
        return View(await _pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All));
    }

    /// <summary>POST /Admin/Plugin/Install (systemName)</summary>
    [HttpPost]
    public Task<IActionResult> Install(string systemName)
    {
        return RunAsync(systemName, LoadPluginsMode.NotInstalledOnly, _pluginService.InstallPluginAsync, "installed");
    }

    /// <summary>POST /Admin/Plugin/Uninstall (systemName)</summary>
    [HttpPost]
    public Task<IActionResult> Uninstall(string systemName)
    {
        return RunAsync(systemName, LoadPluginsMode.InstalledOnly, _pluginService.UninstallPluginAsync, "uninstalled");
    }

    /// <summary>POST /Admin/Plugin/Update (systemName)</summary>
    [HttpPost]
    public Task<IActionResult> Update(string systemName)
    {
        return RunAsync(systemName, LoadPluginsMode.InstalledOnly, _pluginService.UpdatePluginAsync, "updated");
    }

    private async Task<IActionResult> RunAsync(string systemName, LoadPluginsMode mode, Func<PluginDescriptor, Task> action, string done)
    {
        var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(systemName, mode);
        if (descriptor == null)
        {
            _notificationService.ErrorNotification($"No plug-in {systemName} can be {done}.");
            return RedirectToAction(nameof(List));
        }

        try
        {
            await action(descriptor);
            _notificationService.SuccessNotification($"The plug-in {descriptor.FriendlyName} was {done}.");
        }
        catch (Exception exception)
        {
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToAction(nameof(List));
    }
}
