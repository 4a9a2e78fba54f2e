// The settings page and its tools, the licence status, the diagnostic log, and the admin page (warnings and menu).
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.ProductBundles;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace ProductBundles.Tests;

[Collection(HostCollection.Name)]
public class SettingsTests(HostFixture host)
{
    /// <summary>
    /// The settings page; its tools redirect back to this address as well.
    /// </summary>
    private const string Configure = "/Admin/ProductBundlesSettings/Configure";

    [Fact]
    public async Task ConfigurePage_ShowsTheRefusedLicence_AndExtendTrialShowsTheServersErrors()
    {
        var client = host.Client();
        var page = await client.GetAsync(Configure);
        Assert.Equal(200, (int)page.StatusCode);
        // No licence in this host is valid, so the status shown must be one of the two refused
        // states.
        Assert.Matches("<td>License status</td><td>(TrialExpired|Expired)</td>", await page.Content.ReadAsStringAsync());

        // The client does not follow redirects, so the Location header can be compared with the
        // settings page.
        var extend = await client.GetAsync("/Admin/ProductBundlesSettings/ExtendTrial");
        Assert.Equal(Configure, extend.Headers.Location?.OriginalString);
        // The licence server's failure comes back as an admin notification.
        Assert.Contains("Licence server (trial)", await HostFixture.NotificationsAsync(client));

        using var scope = host.Scope();
        await scope.Get<TestDataPlugin>().RefreshRegisterAsync();
        // After the refresh the licence still counts as not valid.
        Assert.False(await scope.Get<IProductBundleModelFactory>().IsLicenseValidAsync());
    }

    [Fact]
    public async Task ConfigurePost_SavesEverySetting_RecalculatesWhenSwitchedOn_AndRefusesABadDiscount()
    {
        // The original settings are kept and saved back in the finally block, so the other tests
        // on the shared host see them unchanged.
        ProductBundlesSettings original;
        using (var scope = host.Scope())
            original = await scope.Get<ISettingService>().LoadSettingAsync<ProductBundlesSettings>();
        // The plug-in is switched off first, so posting Enabled as true switches it on and
        // triggers the recalculation message.
        await host.SetSettingsAsync(settings => settings.Enabled = false);
        var client = host.Client();
        // One field per setting; the serial number is padded with spaces to check that it is
        // trimmed.
        var form = new Dictionary<string, string>
        {
            ["Enabled"] = "true", ["DefaultPriceModeId"] = "0", ["DefaultDiscountPercent"] = "12.5", ["DefaultSetOldPriceToSum"] = "false",
            ["MultipackNamePattern"] = "{N} x{M}", ["MultipackSkuPattern"] = "{SKU}/{M}", ["ShowContentsOnProductPage"] = "false",
            ["ProductPageWidgetZone"] = "productdetails_bottom", ["ContentsPictureSize"] = "120", ["ShowSavings"] = "false",
            ["AddContentsToOrderItems"] = "false", ["NumberOfItemsSpecificationAttributeId"] = "77", ["showDebugInfo"] = "true",
            ["SerialNumber"] = "  SN-1  "
        };
        try
        {
            var saved = await client.PostAsync(Configure, new FormUrlEncodedContent(form));
            // A successful save redirects back to the settings page.
            Assert.Equal(Configure, saved.Headers.Location?.OriginalString);
            Assert.Matches(@"The plugin is on: bundles checked: \d+, updated: \d+\.", await HostFixture.NotificationsAsync(client));
            using (var scope = host.Scope())
            {
                var settings = await scope.Get<ISettingService>().LoadSettingAsync<ProductBundlesSettings>();
                Assert.Equal((true, 0, 12.5m, false, "{N} x{M}", "{SKU}/{M}", false), (settings.Enabled, settings.DefaultPriceModeId,
                    settings.DefaultDiscountPercent, settings.DefaultSetOldPriceToSum, settings.MultipackNamePattern, settings.MultipackSkuPattern,
                    settings.ShowContentsOnProductPage));
                Assert.Equal(("productdetails_bottom", 120, false, false, 77, true, "SN-1"), (settings.ProductPageWidgetZone, settings.ContentsPictureSize,
                    settings.ShowSavings, settings.AddContentsToOrderItems, settings.NumberOfItemsSpecificationAttributeId, settings.showDebugInfo,
                    settings.SerialNumber));
            }

            // 150 lies outside the allowed range of 0 to 99.99.
            form["DefaultDiscountPercent"] = "150";
            var refused = await client.PostAsync(Configure, new FormUrlEncodedContent(form));
            // A refused save renders the page again with status 200, keeps the entered 150 in its
            // input and leaves the stored 12.5 unchanged.
            Assert.Equal(200, (int)refused.StatusCode);
            var html = await refused.Content.ReadAsStringAsync();
            Assert.Contains("The default discount must be from 0 to 99.99.", html);
            Assert.Matches("name=\"DefaultDiscountPercent\"[^>]*value=\"150\"", html);
            using (var scope = host.Scope())
                Assert.Equal(12.5m, (await scope.Get<ISettingService>().LoadSettingAsync<ProductBundlesSettings>()).DefaultDiscountPercent);
        }
        finally
        {
            using var scope = host.Scope();
            await scope.Get<ISettingService>().SaveSettingAsync(original);
        }
    }

    [Fact]
    public async Task Tools_StoreTheNumberOfItemsAttribute_RestoreTheTexts_AndKeepTheDebugLog()
    {
        // The text is changed first so that restoring the default resources visibly brings back
        // "The bundle was recalculated.".
        var resource = ProductBundlesDefaults.AdminResourcePrefix + "Admin.Info.Recalculated";
        using (var scope = host.Scope())
            await scope.Get<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string> { [resource] = "changed" });
        // An attribute id of 0 lets the tool store a new id, and the debug log is on so the tool
        // writes its log line.
        await host.SetSettingsAsync(settings => (settings.NumberOfItemsSpecificationAttributeId, settings.showDebugInfo) = (0, true));
        var client = host.Client();
        try
        {
            // The responses are not checked; the effects are read from the database below.
            await client.PostAsync("/Admin/ProductBundlesSettings/CreateNumberOfItemsAttribute", null);
            await client.PostAsync("/Admin/ProductBundlesSettings/RestoreDefaultResources", null);
            int attributeId;
            using (var scope = host.Scope())
            {
                // The attribute the tool made is expected to be the one
                // EnsureNumberOfItemsAttributeAsync returns, and its id must be the stored
                // setting.
                attributeId = (await scope.Get<IMultipackService>().EnsureNumberOfItemsAttributeAsync()).Id;
                Assert.Equal(attributeId, (await scope.Get<ISettingService>().LoadSettingAsync<ProductBundlesSettings>()).NumberOfItemsSpecificationAttributeId);
                Assert.Equal("The bundle was recalculated.", await scope.Get<ILocalizationService>().GetResourceAsync(resource));
            }

            var log = await client.GetAsync("/Admin/ProductBundlesSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
            Assert.Contains($"Number of items attribute was created as {attributeId}:numberofitems", await log.Content.ReadAsStringAsync());
            await client.PostAsync("/Admin/ProductBundlesSettings/ClearLogFile", null);
            // Once the log is cleared, asking for it redirects to the settings page instead of
            // returning a file.
            Assert.Equal(Configure, (await client.GetAsync("/Admin/ProductBundlesSettings/GetLogFile")).Headers.Location?.OriginalString);
        }
        finally
        {
            // Only the debug flag is reset; the stored attribute id stays.
            await host.SetSettingsAsync(settings => settings.showDebugInfo = false);
        }
    }

    [Fact]
    public async Task AdminPage_ShowsTheLicenceWarning_AndMenuItemsThatOpen()
    {
        var client = host.Client();
        var html = await client.GetStringAsync("/Admin");

        // The admin page shows the plug-in's system name followed by one of the two licence texts,
        // each escaped for the regex.
        Assert.Matches($"{Regex.Escape(PluginLog.SystemName)}: ({string.Join("|", HostFixture.LicenceMessages.Select(Regex.Escape))})", html);
        Assert.DoesNotContain("is not the plugin", html);
        // Each menu link must be on the page and must open with status 200.
        foreach (var url in new[] { "/Admin/ProductBundleAdmin/List", Configure })
        {
            Assert.Contains($"href=\"{url}\"", html);
            Assert.Equal(200, (int)(await client.GetAsync(url)).StatusCode);
        }
    }
}
