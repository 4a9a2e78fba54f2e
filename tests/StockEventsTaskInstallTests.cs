// Stock in step: the entity events, the schedule task, and install, uninstall and update through the plug-in service.
using MelveVo.Plugin.Misc.ProductBundles;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace ProductBundles.Tests;

/// <summary>
/// Checks that a bundle's stock follows its components through product and warehouse-row events,
/// through product deletes, and through the schedule task, and that uninstalling and reinstalling
/// the plug-in keeps the bundle data. Each test builds products and bundles in one host scope and
/// then reads results in a new or the same scope. Most tests turn the plug-in's Enabled setting on
/// first. The task and uninstall tests put the shared host back in their finally blocks (Enabled
/// on, plug-in installed), so later tests start from the same state.
/// </summary>
[Collection(HostCollection.Name)]
public class StockEventsTaskInstallTests(HostFixture host)
{
    [Theory]
    [InlineData("product updated", 9)]
    [InlineData("warehouse row inserted", 7)]
    [InlineData("warehouse row updated", 6)]
    [InlineData("warehouse row deleted", 0)]
    public async Task AComponentsStockChange_RecalculatesItsBundles(string change, int bundleStock)
    {
        // Enabled is switched on before any data is made, so every insert and update below is
        // handled by the plug-in's recalculation.
        await host.SetSettingsAsync(settings => settings.Enabled = true);
        using var scope = host.Scope();
        var productService = scope.Get<IProductService>();
        var a = await scope.ProductAsync("Event A", 10m, 0, product => product.UseMultipleWarehouses = true);
        var row = new ProductWarehouseInventory { ProductId = a.Id, WarehouseId = 1, StockQuantity = 4 };
        await productService.InsertProductWarehouseInventoryAsync(row);
        var product = await scope.ProductAsync("Event bundle", 0m, 0);
        await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 1));
        // The component draws its stock from warehouses, so its own StockQuantity of 0 is ignored
        // and the bundle (one of A per bundle) starts at the single row's 4.
        Assert.Equal(4, (await scope.ReloadAsync(product)).StockQuantity);

        // Expected values: leaving warehouses gives A's own 9; a second row adds 3 to 4 for 7; the
        // row set to 6 gives 6; deleting the only row leaves 0.
        switch (change)
        {
            case "product updated":
                (a.UseMultipleWarehouses, a.StockQuantity) = (false, 9);
                await productService.UpdateProductAsync(a);
                break;
            case "warehouse row inserted":
                await productService.InsertProductWarehouseInventoryAsync(new ProductWarehouseInventory { ProductId = a.Id, WarehouseId = 2, StockQuantity = 3 });
                break;
            case "warehouse row updated":
                row.StockQuantity = 6;
                await productService.UpdateProductWarehouseInventoryAsync(row);
                break;
            default:
                await productService.DeleteProductWarehouseInventoryAsync(row);
                break;
        }

        Assert.Equal(bundleStock, (await scope.ReloadAsync(product)).StockQuantity);
    }

    [Fact]
    public async Task DeletingProducts_DeletesTheBundleOfABundleProduct_AndZeroesAndNamesTheBundlesOfAComponent()
    {
        await host.SetSettingsAsync(settings => settings.Enabled = true);
        using var scope = host.Scope();
        var productService = scope.Get<IProductService>();
        var a = await scope.ProductAsync("Deleted A", 10m, 7);
        var product = await scope.ProductAsync("Deleted bundle", 0m, 0);
        await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 1));
        var removed = await scope.ProductAsync("Removed bundle", 0m, 0);
        await scope.BundleAsync(removed, ProductBundlePriceMode.Fixed, 0m, (a, 1));

        // The bundle product is deleted before its component, so the first delete takes out a
        // whole bundle and the second only touches the surviving bundle that lists A.
        await productService.DeleteProductAsync(removed);
        await productService.DeleteProductAsync(a);

        using var after = host.Scope();
        Assert.Null(await after.Get<IProductBundleService>().GetBundleByProductIdAsync(removed.Id));
        Assert.NotNull(await after.Get<IProductBundleService>().GetBundleByProductIdAsync(product.Id));
        Assert.Equal(0, (await after.ReloadAsync(product)).StockQuantity);
        var warning = $"Product as component of product bundle was deleted: Deleted A (ID: {a.Id}).";
        // The component's ID in the message makes the prefix match this test's delete alone, so
        // exactly one warning row is expected.
        var log = Assert.Single(await after.Get<IRepository<Log>>().GetAllAsync(query => query.Where(log => log.ShortMessage.StartsWith(warning))));
        Assert.Equal(LogLevel.Warning, log.LogLevel);
        // The message ends with the SKU of the affected bundle product.
        Assert.EndsWith(product.Sku, log.ShortMessage);
    }

    [Theory]
    [InlineData(true, 5)]
    [InlineData(false, 7)]
    public async Task ScheduleTask_RecalculatesAllBundles_OnlyWhileThePluginIsEnabled(bool enabled, int bundleStock)
    {
        Product a, product;
        using (var scope = host.Scope())
        {
            a = await scope.ProductAsync("Task A", 10m, 7);
            product = await scope.ProductAsync("Task bundle", 0m, 0);
            await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 1));
            // The second argument to UpdateAsync is false, so no entity event is published and the
            // bundle keeps its stale stock of 7 until the task runs.
            a.StockQuantity = 5;
            await scope.Get<IRepository<Product>>().UpdateAsync(a, false);
        }

        // Enabled: the task recalculates to A's new 5. Disabled: it leaves the stored 7.
        await host.SetSettingsAsync(settings => settings.Enabled = enabled);
        try
        {
            using var scope = host.Scope();
            await scope.Get<ProductBundlesTask>().ExecuteAsync();
            Assert.Equal(bundleStock, (await scope.ReloadAsync(product)).StockQuantity);
        }
        finally
        {
            // Enabled is put back in finally so a failed assertion cannot leave the plug-in off
            // for later tests.
            await host.SetSettingsAsync(settings => settings.Enabled = true);
        }
    }

    [Fact]
    public async Task UninstallKeepsTheBundlesAndRemovesTheRest_InstallBringsItBack_UpdateRuns()
    {
        ProductBundle bundle;
        using (var scope = host.Scope())
        {
            var product = await scope.ProductAsync("Kept bundle", 0m, 0);
            bundle = await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (await scope.ProductAsync("Kept A", 1m, 1), 1));
        }

        try
        {
            using (var scope = host.Scope())
            {
                var plugins = scope.Get<IPluginService>();
                await plugins.UninstallPluginAsync(await plugins.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName));
            }

            using (var scope = host.Scope())
            {
                // The bundle's single item row survives the uninstall.
                Assert.Single(await scope.Get<IRepository<ProductBundleItem>>().GetAllAsync(query => query.Where(item => item.ProductBundleId == bundle.Id)));
                // Settings, resource, widget and task are all gone after uninstall.
                Assert.Equal((false, false, false, false), await InstalledPartsAsync(scope));
            }

            using (var scope = host.Scope())
            {
                var plugins = scope.Get<IPluginService>();
                // NotInstalledOnly is needed because, once uninstalled, the plug-in is not listed
                // among installed plug-ins.
                var descriptor = await plugins.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.NotInstalledOnly);
                await plugins.InstallPluginAsync(descriptor);
                // Update runs after install, and afterwards the installed version must equal the
                // descriptor's version.
                await plugins.UpdatePluginAsync(descriptor);
                Assert.Equal(descriptor.Version, descriptor.InstalledVersion);
            }

            using (var scope = host.Scope())
            {
                Assert.Equal((true, true, true, true), await InstalledPartsAsync(scope));
                Assert.NotNull(await scope.Get<IProductBundleService>().GetBundleByIdAsync(bundle.Id));
            }
        }
        finally
        {
            using (var scope = host.Scope())
            {
                var plugins = scope.Get<IPluginService>();
                // All is used because the try block may have stopped either before or after the
                // reinstall, so the plug-in's state is unknown here.
                var descriptor = await plugins.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.All);
                if (!descriptor.Installed)
                    await plugins.InstallPluginAsync(descriptor);
            }

            // This wait runs whether or not the steps above succeeded.
            await host.WaitForTaskRunAsync();
        }
    }

    /// <summary>Whether the settings, the resources, the widget and the task of the plug-in are there.</summary>
    private static async Task<(bool, bool, bool, bool)> InstalledPartsAsync(TestScope scope)
    {
        // Settings are matched by their lower-case key prefix, so any stored plug-in setting
        // counts.
        var settings = (await scope.Get<IRepository<Setting>>().GetAllAsync(query => query.Where(setting => setting.Name.StartsWith("productbundlessettings.")))).Any();
        // Language 0, no logging, and returnEmptyIfNotFound true make a missing resource come back
        // as an empty string instead of its key.
        var resource = await scope.Get<ILocalizationService>().GetResourceAsync(
            ProductBundlesDefaults.AdminResourcePrefix + "Admin.Info.Recalculated", 0, false, string.Empty, true);
        // The widget counts as present only when its system name is in the active widget list.
        var widget = (await scope.Get<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames.Contains(PluginLog.SystemName);
        // The task is found by its type name. Any matching row counts.
        var task = (await scope.Get<IRepository<ScheduleTask>>().GetAllAsync(query => query.Where(task => task.Type == ProductBundlesDefaults.TaskType))).Any();
        return (settings, resource != string.Empty, widget, task);
    }
}
