using Nop.Core;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.ProductBundles.Infrastructure
{
    /// <summary>
    /// Represents the event consumer for AdminMenuCreatedEvent to modify the admin menu structure.
    /// </summary>
    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IPluginService _pluginService;
        private readonly IWorkContext _workContext;

        public AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService, IPluginService pluginService, IWorkContext workContext)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _pluginService = pluginService;
            _workContext = workContext;
        }

        /// <summary>
        /// Handle "AdminMenuCreatedEvent" to modify the admin menu structure.
        /// </summary>
        /// <param name="eventMessage">The event message.</param>
        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            if (eventMessage.RootMenuItem == null)
                return;

            // If the plugin is not found, do not display the menu item.
            var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.All);
            if (plugin == null)
                return;

            // Only Admin users (not vendors!) can access the bundle options.
            var currentVendor = await _workContext.GetCurrentVendorAsync();
            if (currentVendor != null)
                return;

            // Admin users can access the Product bundle list if they have
            // permission to view products or manage settings.
            var canViewProducts = await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_VIEW);
            var canManageSettings = await _permissionService.AuthorizeAsync(Permissions.Settings.MANAGE);
            if (!canViewProducts && !canManageSettings)
                return;

            var listTitle = await _localizationService.GetResourceAsync("Plugins.Misc.ZENDATRABundles.Admin.ProductBundles.EditPage.ProductBundleList");

            // Insert the product bundle list after the "Catalog" menu.
            if (canViewProducts)
            {
                eventMessage.RootMenuItem.InsertAfter("Catalog", new AdminMenuItem
                {
                    SystemName = PluginDefaults.SidebarMenuSystemName,
                    Title = listTitle,
                    PermissionNames = new List<string>(new[] { StandardPermission.Catalog.PRODUCTS_VIEW }),
                    Url = "/Admin/ProductBundleAdmin/List",
                    IconClass = "far fa-dot-circle",
                    Visible = true,
                });
            }

            var companyNode = eventMessage.RootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == PluginDefaults.BaseSystemName);

            // Otherwise, create it.
            if (companyNode == null)
            {
                companyNode = new AdminMenuItem
                {
                    Visible = true,
                    SystemName = PluginDefaults.BaseSystemName,
                    Title = PluginDefaults.BaseSystemName,
                    IconClass = "fa-arrows-alt"
                };
                eventMessage.RootMenuItem.ChildNodes.Add(companyNode);
            }

            var listPage = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("Admin.ContentManagement.BlogComments.List"),
                Visible = true,
                SystemName = PluginDefaults.SidebarMenuGroupSystemName,
                IconClass = "far fa-dot-circle",
            };
            companyNode.ChildNodes.Add(listPage);

            // Sort the submenu alphabetically
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            if (canViewProducts)
            {
                // Child menu item 1: ZENDATRA Bundles > Product bundle list
                listPage.ChildNodes.Add(new AdminMenuItem
                {
                    Title = listTitle,
                    Url = "/Admin/ProductBundleAdmin/List",
                    Visible = true,
                    SystemName = PluginDefaults.SidebarMenuItemSystemName,
                    IconClass = "far fa-circle"
                });
            }

            if (canManageSettings)
            {
                // Child menu item 2: ZENDATRA Bundles > Settings.
                listPage.ChildNodes.Add(new AdminMenuItem
                {
                    Title = await _localizationService.GetResourceAsync("Plugins.Misc.ZENDATRABundles.ProductBundles.ConfigurationTitle"),
                    Url = "/Admin/ProductBundlesSettings/Configure",
                    Visible = true,
                    SystemName = PluginDefaults.SidebarMenuSettingsSystemName,
                    IconClass = "far fa-circle"
                });
            }
        }
    }
}
