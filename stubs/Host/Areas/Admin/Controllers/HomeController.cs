// The example host standing in for the shop: the admin home page with the admin menu (built, then
// handed to plug-ins through AdminMenuCreatedEvent) and the system warnings (SystemWarningCreatedEvent).
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Host.Areas.Admin.Controllers;

/// <summary>
/// Index builds the menu tree anew on each request and publishes it before rendering, so any change
/// that event consumers make to the tree shows in the view, along with the warnings they add to the
/// warnings event.
/// </summary>
[Area(AreaNames.ADMIN)]
public class HomeController : Controller
{
    private readonly IEventPublisher _eventPublisher;

    public HomeController(IEventPublisher eventPublisher)
    {
        _eventPublisher = eventPublisher;
    }

    /// <summary>GET /Admin</summary>
    public async Task<IActionResult> Index()
    {
        var root = new AdminMenuItem { SystemName = "Home", Title = "Admin", Url = "/Admin", Visible = true };
        var catalog = new AdminMenuItem { SystemName = "Catalog", Title = "Catalog", Visible = true };
        catalog.ChildNodes.Add(new AdminMenuItem { SystemName = "Products", Title = "Products", Url = "/Admin/Product/List", Visible = true });
        root.ChildNodes.Add(catalog);
        var configuration = new AdminMenuItem { SystemName = "Configuration", Title = "Configuration", Visible = true };
        configuration.ChildNodes.Add(new AdminMenuItem { SystemName = "Local plugins", Title = "Plugins", Url = "/Admin/Plugin/List", Visible = true });
        root.ChildNodes.Add(configuration);

        await _eventPublisher.PublishAsync(new AdminMenuCreatedEvent(root));

        var warnings = new SystemWarningCreatedEvent();
        await _eventPublisher.PublishAsync(warnings);

        return View(new AdminHomePageModel { Menu = root, Warnings = warnings.SystemWarnings });
    }
}
