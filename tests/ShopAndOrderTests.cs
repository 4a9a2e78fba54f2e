// The shop: the product pages and the bundle contents block; orders: placing one for a bundle, the contents text.
using MelveVo.Plugin.Misc.ProductBundles;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Helpers;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

namespace ProductBundles.Tests;

/// <summary>
/// Shares the one host with the other test classes of the collection, so these tests do not run in
/// parallel with them.
/// </summary>
[Collection(HostCollection.Name)]
public class ShopAndOrderTests(HostFixture host)
{
    [Fact]
    public async Task ProductPages_OfABundleAndOfAPlainProduct_ShowNoContentsWhileTheLicenceIsRefused()
    {
        var zone = ProductBundlesDefaults.DefaultProductPageWidgetZone;
        // The plug-in is on and told to show the contents in the default zone, so only the refused
        // licence of this host keeps the block away.
        await host.SetSettingsAsync(settings => (settings.Enabled, settings.ShowContentsOnProductPage, settings.ProductPageWidgetZone) = (true, true, zone));
        Product plain, bundleProduct;
        using (var scope = host.Scope())
        {
            plain = await scope.ProductAsync("Shop plain", 10m, 7);
            bundleProduct = await scope.ProductAsync("Shop bundle", 0m, 0);
            await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 0m, (plain, 2));
        }

        var client = host.Client();
        // Both pages render the zone marker, but neither holds the bundle-contents block.
        foreach (var product in new[] { bundleProduct, plain })
        {
            var page = await client.GetAsync($"/Product/Details/{product.Id}");
            Assert.Equal(200, (int)page.StatusCode);
            var html = await page.Content.ReadAsStringAsync();
            Assert.Contains($"<h1>{product.Name}</h1>", html);
            Assert.Contains($"data-zone=\"{zone}\"", html);
            Assert.DoesNotContain("bundle-contents", html);
        }
    }

    [Fact]
    public async Task BundleContents_ListTheItemsWithPictureLinkSkuAndSavings_InTheViewOfTheOutputFolder()
    {
        // Savings and the catalog's SKU display are switched on so the model carries both; the SKU
        // display is switched off again in the finally block.
        await host.SetSettingsAsync(settings => settings.ShowSavings = true);
        using (var scope = host.Scope())
        {
            var catalog = await scope.Get<ISettingService>().LoadSettingAsync<CatalogSettings>();
            catalog.ShowSkuOnProductDetailsPage = true;
            await scope.Get<ISettingService>().SaveSettingAsync(catalog);
        }

        try
        {
            using var scope = host.Scope();
            var a = await scope.ProductAsync("Contents A", 10m, 7);
            // B is not visible on its own, so its item is expected to have no link.
            var b = await scope.ProductAsync("Contents B", 5m, 20, product => product.VisibleIndividually = false);
            var product = await scope.ProductAsync("Contents bundle", 0m, 0);
            // The sum is 10 × 2 + 5 × 1 = 25; the 10% discount saves 2.50, the amount in the
            // savings text.
            var bundle = await scope.BundleAsync(product, ProductBundlePriceMode.Automatic, 10m, (a, 2), (b, 1));

            var model = await scope.Get<IProductBundleModelFactory>().PrepareBundleContentsModelAsync(bundle, await scope.ReloadAsync(product));

            Assert.Equal([("Contents A", 2, $"/Product/Details/{a.Id}", a.Sku), ("Contents B", 1, null, b.Sku)],
                model.Items.Select(item => (item.Name, item.Quantity, item.Url, item.Sku)).ToList());
            Assert.All(model.Items, item => Assert.False(string.IsNullOrEmpty(item.PictureUrl)));
            Assert.Equal("You save $2.50 against buying the items separately.", model.SavingsText);
            // This contents text uses "×" and the SKUs in brackets, unlike the "x" and line-break
            // form checked in the order test.
            Assert.Equal($"Contents: 2 × Contents A ({a.Sku}), 1 × Contents B ({b.Sku})",
                await ((ProductBundleService)scope.Get<IProductBundleService>()).FormatBundleItemsAsync(bundle));

            var view = await ResolveViewPathHelper.GetThemesPathAsync("BundleContents.cshtml");
            // The resolved view path is made relative by stripping its leading "~" and "/", then
            // looked up under the output folder.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, view.TrimStart('~', '/'))), view);
        }
        finally
        {
            using var scope = host.Scope();
            var catalog = await scope.Get<ISettingService>().LoadSettingAsync<CatalogSettings>();
            catalog.ShowSkuOnProductDetailsPage = false;
            await scope.Get<ISettingService>().SaveSettingAsync(catalog);
        }
    }

    [Fact]
    public async Task PlacingAnOrderForABundle_TakesTheComponentsStock_AndRecalculatesTheBundle()
    {
        await host.SetSettingsAsync(settings => settings.Enabled = true);
        Product a, b, bundleProduct;
        ProductBundle bundle;
        using (var scope = host.Scope())
        {
            a = await scope.ProductAsync("Order A", 10m, 20);
            b = await scope.ProductAsync("Order B", 5m, 20);
            bundleProduct = await scope.ProductAsync("Order bundle", 0m, 0);
            bundle = await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 0m, (a, 2), (b, 1));
        }

        // Ordering 2 bundles takes 2 × 2 = 4 of A and 2 × 1 = 2 of B.
        var response = await host.Client().PostAsync($"/Product/PlaceOrder/{bundleProduct.Id}",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["quantity"] = "2" }));
        Assert.StartsWith("/Order/Details/", response.Headers.Location?.OriginalString);

        using (var scope = host.Scope())
        {
            // A falls from 20 to 16 and B from 20 to 18; the recalculated bundle stock is the
            // least of 16 / 2 = 8 and 18 / 1 = 18, so 8.
            Assert.Equal((16, 18, 8), ((await scope.ReloadAsync(a)).StockQuantity, (await scope.ReloadAsync(b)).StockQuantity,
                (await scope.ReloadAsync(bundleProduct)).StockQuantity));
            Assert.Equal($"2 x Order A{Environment.NewLine}1 x Order B", await scope.Get<IProductBundleService>().FormatContentsAsync(bundle, 0));
        }
    }
}
