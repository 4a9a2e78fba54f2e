// The admin jobs: product panel, bundle list, the licence gate, make bundle and components, the ungated actions.
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;

namespace ProductBundles.Tests;

/// <summary>
/// The collection shares one HostFixture and its database across its tests, and xUnit runs the
/// tests of one collection one at a time. Rows made by earlier tests remain, so the searches and
/// counts below must not assume an empty database.
/// </summary>
[Collection(HostCollection.Name)]
public class AdminTests(HostFixture host)
{
    /// <summary>
    /// This is compared by equality with the answers of the gated actions, so it must match their
    /// text exactly.
    /// </summary>
    private const string LicenceRefused = "The licence of the Product Bundles plugin is not valid. Bundles can not be edited.";

    [Fact]
    public async Task ProductPanel_ShowsBundleFiguresComponentUseAndWhyAPlainProductCannot()
    {
        using var scope = host.Scope();
        // The numbers after the name are the price and the stock, as the expected figures below
        // show.
        var a = await scope.ProductAsync("Panel A", 10m, 7);
        var b = await scope.ProductAsync("Panel B", 5m, 20);
        var automatic = await scope.ProductAsync("Panel bundle", 0m, 0);
        // This is Automatic mode with 10 percent off. A allows 7 / 2 = 3 bundles against B's 20 /
        // 1 = 20, so the stock is 3, limited by A. The components sum to 2 × 10 + 1 × 5 = 25, and
        // the price is 25 less 10 percent, 22.50.
        await scope.BundleAsync(automatic, ProductBundlePriceMode.Automatic, 10m, (a, 2), (b, 1));
        var fixedPrice = await scope.ProductAsync("Panel fixed", 40m, 0);
        // This bundle uses Fixed mode with no discount. A later assertion expects it to keep its
        // own price of 40, even though its only component, B, sums to 5.
        await scope.BundleAsync(fixedPrice, ProductBundlePriceMode.Fixed, 0m, (b, 1));
        var plain = await scope.ProductAsync("Panel plain", 3m, 1);
        // The optional delegate changes the product before it is used; a downloadable product is
        // one the panel must refuse.
        var download = await scope.ProductAsync("Panel download", 3m, 1, product => product.IsDownload = true);
        var factory = scope.Get<IProductBundleModelFactory>();

        var panel = await factory.PrepareProductPanelModelAsync(automatic.Id);
        Assert.True(panel.IsBundle);
        Assert.Equal((int)ProductBundlePriceMode.Automatic, panel.PriceModeId);
        Assert.Equal(2, panel.AvailablePriceModes.Count);
        Assert.StartsWith($"3 (limited by Panel A (SKU: {a.Sku}))", panel.Figures.StockText);
        Assert.Contains("25.00", panel.Figures.ComponentsSumText);
        Assert.Contains("22.50", panel.Figures.PriceText);
        // The undiscounted sum of 25 appears inside an element with the pb-discount class, next to
        // the 22.50 price.
        Assert.Contains("pb-discount\">$25.00", panel.Figures.PriceText);
        // Editing is off because the host's licence is not valid, and the panel carries one of the
        // licence messages the fixture lists.
        Assert.False(panel.CanEdit);
        Assert.Contains(panel.LicenseMessage, HostFixture.LicenceMessages);
        Assert.Contains("40.00", (await factory.PrepareProductPanelModelAsync(fixedPrice.Id)).Figures.PriceText);

        var component = await factory.PrepareProductPanelModelAsync(a.Id);
        Assert.False(component.IsBundle);
        // A is in one bundle only, the automatic one, with quantity 2; the fixed bundle uses B.
        var used = Assert.Single(component.UsedInBundles);
        Assert.Equal((automatic.Id, 2), (used.ProductId, used.Quantity));

        var plainPanel = await factory.PrepareProductPanelModelAsync(plain.Id);
        // A plain product can become a bundle or the component of a multipack. The downloadable
        // one can do neither, and it gets a reason for each.
        Assert.True(plainPanel.CanMakeBundle && plainPanel.CanCreateMultipack);
        var downloadPanel = await factory.PrepareProductPanelModelAsync(download.Id);
        Assert.False(downloadPanel.CanMakeBundle || downloadPanel.CanCreateMultipack);
        Assert.Contains("A downloadable, rental, recurring or gift card product can not be a bundle.", downloadPanel.CannotMakeBundleReason);
        Assert.Contains("can not be a component.", downloadPanel.CannotCreateMultipackReason);

        // The same figures must reach the rendered admin product edit page, whose stock cell shows
        // 3 limited by Panel A.
        var page = await host.Client().GetAsync($"/Admin/Product/Edit/{automatic.Id}");
        Assert.Equal(200, (int)page.StatusCode);
        var html = await page.Content.ReadAsStringAsync();
        Assert.Contains("id=\"pb-panel\"", html);
        Assert.Contains("<td id=\"pb-stock\">3 (limited by Panel A", html);
    }

    [Fact]
    public async Task BundleList_FindsBundlesByNameAndBySku()
    {
        Product bundleProduct;
        // The setup scope is closed before any request is sent; the checks then go through the
        // HTTP client.
        using (var scope = host.Scope())
        {
            var a = await scope.ProductAsync("List A", 10m, 7);
            var b = await scope.ProductAsync("List B", 5m, 20);
            // A Guid in the name keeps it unique in the shared database. The search below takes
            // the last 20 characters of the name, which all come from the Guid's 32 hex digits, so
            // exactly one bundle can match.
            bundleProduct = await scope.ProductAsync($"List box {Guid.NewGuid():N}", 0m, 0);
            await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 10m, (a, 2), (b, 1));
        }

        var client = host.Client();
        Assert.Equal(200, (int)(await client.GetAsync("/Admin/ProductBundleAdmin/List")).StatusCode);
        // Each search, one by part of the name and one by SKU, must return that single bundle with
        // the same row; Page and PageSize are posted as the grid posts them.
        foreach (var search in new[] { ("SearchName", bundleProduct.Name[^20..]), ("SearchSku", bundleProduct.Sku) })
        {
            var json = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/List",
                new() { [search.Item1] = search.Item2, ["Page"] = "1", ["PageSize"] = "15" });
            var row = Assert.Single(json.GetProperty("Data").EnumerateArray());
            Assert.Equal(bundleProduct.Id, row.GetProperty("ProductId").GetInt32());
            // Contents join quantity × name for each component with " + ". Stock 3 and price
            // $22.50 repeat the 7 / 2 and "25 less 10 percent" figures.
            Assert.Equal("2 \u00d7 List A + 1 \u00d7 List B", row.GetProperty("Contents").GetString());
            Assert.Equal("3", row.GetProperty("Stock").GetString());
            Assert.Equal("$22.50", row.GetProperty("Price").GetString());
            Assert.Equal("Sum of the components less the discount", row.GetProperty("PriceMode").GetString());
        }
    }

    [Fact]
    public async Task GatedActions_AnswerTheLicenceMessage()
    {
        Product plain, bundleProduct;
        ProductBundleItem item;
        using (var scope = host.Scope())
        {
            plain = await scope.ProductAsync("Gate plain", 4m, 9);
            var a = await scope.ProductAsync("Gate A", 10m, 7);
            bundleProduct = await scope.ProductAsync("Gate bundle", 0m, 0);
            // The bundle is Automatic with one item, A × 2; the final checks expect both to be
            // unchanged after the refused calls.
            var bundle = await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 10m, (a, 2));
            item = (await scope.Get<IProductBundleService>().GetItemsAsync(bundle.Id)).Single();
        }

        var client = host.Client();
        // Making a bundle and saving one both answer JSON with success set to false and the
        // licence text as the message.
        var make = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/MakeBundle", new() { ["productId"] = $"{plain.Id}" });
        var save = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/SaveBundle",
            new() { ["productId"] = $"{bundleProduct.Id}", ["priceModeId"] = "0", ["discountPercent"] = "5", ["setOldPriceToSum"] = "false" });
        foreach (var answer in new[] { make, save })
        {
            Assert.False(answer.GetProperty("success").GetBoolean());
            Assert.Equal(LicenceRefused, answer.GetProperty("message").GetString());
        }

        // The component grid's update answers the same text, but under error. The multipack popup
        // shows the text on its page.
        var update = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/ComponentUpdate",
            new() { ["Id"] = $"{item.Id}", ["Quantity"] = "5", ["DisplayOrder"] = "0" });
        Assert.Equal(LicenceRefused, update.GetProperty("error").GetString());
        Assert.Contains(LicenceRefused, await client.GetStringAsync($"/Admin/ProductBundleAdmin/CreateMultipackPopup?productId={plain.Id}"));

        // A fresh scope reads the database. The plain product is still not a bundle, the item
        // keeps quantity 2 rather than the posted 5, and the price mode is still Automatic.
        using (var scope = host.Scope())
        {
            var service = scope.Get<IProductBundleService>();
            Assert.Null(await service.GetBundleByProductIdAsync(plain.Id));
            Assert.Equal(2, (await service.GetItemByIdAsync(item.Id)).Quantity);
            Assert.Equal((int)ProductBundlePriceMode.Automatic, (await service.GetBundleByProductIdAsync(bundleProduct.Id)).PriceModeId);
        }
    }

    [Fact]
    public async Task MakeBundleAndAddComponents_AsTheActionsDo()
    {
        using var scope = host.Scope();
        var service = scope.Get<IProductBundleService>();
        var product = await scope.ProductAsync("Made bundle", 0m, 0);
        var a = await scope.ProductAsync("Made A", 10m, 7);
        var b = await scope.ProductAsync("Made B", 5m, 20);

        // The steps run in this order: the product is validated, the bundle row is inserted and
        // recalculated while it has no items, then each component is validated before its item is
        // inserted.
        Assert.Null(await service.ValidateBundleProductAsync(product));
        var bundle = new ProductBundle { ProductId = product.Id, PriceModeId = (int)ProductBundlePriceMode.Automatic, DiscountPercent = 10m };
        await service.InsertBundleAsync(bundle);
        await service.RecalculateAsync(bundle, null, true);
        // Quantities are 2 - order, so A gets 2 and B gets 1. The bundle therefore reaches the
        // same figures as the others: stock 3 and 10 percent off 25.
        foreach (var (component, order) in new[] { (a, 0), (b, 1) })
        {
            Assert.Null(await service.ValidateComponentAsync(bundle, component));
            await service.InsertItemAsync(new ProductBundleItem { ProductBundleId = bundle.Id, ComponentProductId = component.Id, Quantity = 2 - order, DisplayOrder = order });
        }
        // After the items are in place, recalculating must report true, and the saved product then
        // carries stock 3, price 22.50 and managed stock.
        Assert.True(await service.RecalculateAsync(bundle));

        var saved = await scope.ReloadAsync(product);
        Assert.Equal((3, 22.50m, ManageInventoryMethod.ManageStock), (saved.StockQuantity, saved.Price, saved.ManageInventoryMethod));
        Assert.Equal(bundle.Id, (await service.GetBundleByProductIdAsync(product.Id)).Id);
        Assert.Equal(2, (await service.GetItemsAsync(bundle.Id)).Count);
    }

    [Fact]
    public async Task ComponentRules_RefuseWithTheirMessages()
    {
        using var scope = host.Scope();
        var service = scope.Get<IProductBundleService>();
        var a = await scope.ProductAsync("Rule A", 10m, 7);
        var bundleProduct = await scope.ProductAsync("Rule bundle", 0m, 0);
        var bundle = await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Fixed, 0m, (a, 1));
        var otherBundle = await scope.ProductAsync("Rule other bundle", 0m, 0);
        await scope.BundleAsync(otherBundle, ProductBundlePriceMode.Fixed, 0m, (await scope.ProductAsync("Rule C", 1m, 1), 1));
        var grouped = await scope.ProductAsync("Rule grouped", 1m, 1, product => product.ProductType = ProductType.GroupedProduct);
        var byAttributes = await scope.ProductAsync("Rule attributes", 1m, 1,
            product => product.ManageInventoryMethod = ManageInventoryMethod.ManageStockByAttributes);

        // Each refusal comes back as a message rather than an exception. The refused cases are the
        // bundle's own product, another bundle's product, a product already in this bundle, a
        // grouped product and a product whose stock follows attributes.
        Assert.Equal("A bundle can not contain itself.", await service.ValidateComponentAsync(bundle, bundleProduct));
        Assert.Equal("A bundle can not be a component.", await service.ValidateComponentAsync(bundle, otherBundle));
        Assert.Equal("The product is already a component of this bundle.", await service.ValidateComponentAsync(bundle, a));
        Assert.Equal("Only a simple product can be a component.", await service.ValidateComponentAsync(bundle, grouped));
        Assert.Equal("A product whose stock is tracked by attributes can not be a component.", await service.ValidateComponentAsync(bundle, byAttributes));
        // The rule also works the other way: A can not be made a bundle while it is a component of
        // one.
        Assert.Equal("The product is a component of another bundle.", await service.ValidateBundleProductAsync(a));
    }

    [Fact]
    public async Task UngatedActions_RecalculateListAndRemoveBundles()
    {
        Product a, bundleProduct;
        using (var scope = host.Scope())
        {
            a = await scope.ProductAsync("Action A", 10m, 7);
            var b = await scope.ProductAsync("Action B", 5m, 20);
            bundleProduct = await scope.ProductAsync("Action bundle", 0m, 0);
            await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 10m, (a, 2), (b, 1));
        }

        var client = host.Client();
        // A's stock is lowered to 9 without events, so the bundle's saved stock lags until
        // Recalculate is called. After that, 9 / 2 rounds down to 4.
        await SetStockQuietlyAsync(a, 9);
        var figures = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/Recalculate", new() { ["productId"] = $"{bundleProduct.Id}" });
        Assert.True(figures.GetProperty("success").GetBoolean());
        Assert.StartsWith("4 (limited by Action A", figures.GetProperty("stock").GetString());
        Assert.Equal("$25.00", figures.GetProperty("componentsSum").GetString());
        Assert.StartsWith("$22.50", figures.GetProperty("price").GetString());
        Assert.Equal(4, figures.GetProperty("stockQuantity").GetInt32());

        // Raising A to 11 the same way leaves the bundle at 4 until RecalculateAll runs. That call
        // redirects to the list, reports its counts in a notification and saves 11 / 2 = 5.
        await SetStockQuietlyAsync(a, 11);
        var all = await client.PostAsync("/Admin/ProductBundleAdmin/RecalculateAll", null);
        Assert.Equal("/Admin/ProductBundleAdmin/List", all.Headers.Location?.OriginalString);
        var counts = System.Text.RegularExpressions.Regex.Match(await HostFixture.NotificationsAsync(client), @"Bundles checked: (\d+), updated: (\d+)\.");
        Assert.True(counts.Success);
        // Bundles from other tests share the database, so only checked >= updated >= 1 is
        // asserted, not exact counts.
        Assert.True(int.Parse(counts.Groups[1].Value) >= int.Parse(counts.Groups[2].Value) && int.Parse(counts.Groups[2].Value) >= 1);
        using (var scope = host.Scope())
            Assert.Equal(5, (await scope.ReloadAsync(bundleProduct)).StockQuantity);

        // The component grid lists both items. A's row shows quantity 2, stock 11 and enough for 5
        // bundles, since 11 / 2 = 5.
        var rows = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/ComponentList",
            new() { ["ProductId"] = $"{bundleProduct.Id}", ["Page"] = "1", ["PageSize"] = "10" });
        var first = rows.GetProperty("Data").EnumerateArray().First();
        Assert.Equal(2, rows.GetProperty("RecordsTotal").GetInt32());
        Assert.Equal(("Action A", 2, "11", "5"), (first.GetProperty("ProductName").GetString(), first.GetProperty("Quantity").GetInt32(),
            first.GetProperty("Stock").GetString(), first.GetProperty("EnoughFor").GetString()));

        // Removing the bundle answers a message, and no bundle row is left for the product.
        var removed = await HostFixture.PostJsonAsync(client, "/Admin/ProductBundleAdmin/RemoveBundle", new() { ["productId"] = $"{bundleProduct.Id}" });
        Assert.Equal("The product is no longer a bundle.", removed.GetProperty("message").GetString());
        using (var scope = host.Scope())
            Assert.Null(await scope.Get<IProductBundleService>().GetBundleByProductIdAsync(bundleProduct.Id));
    }

    [Fact]
    public async Task ComponentDelete_LeavesAMultipackTaggedWithItsNumberOfItems_AndASecondComponentUntagsIt()
    {
        int attributeId;
        Product b, bundleProduct;
        ProductBundle bundle;
        using (var scope = host.Scope())
            attributeId = (await scope.Get<IMultipackService>().EnsureNumberOfItemsAttributeAsync()).Id;
        await host.SetSettingsAsync(settings => settings.NumberOfItemsSpecificationAttributeId = attributeId);
        using (var scope = host.Scope())
        {
            var a = await scope.ProductAsync("Tag A", 10m, 7);
            b = await scope.ProductAsync("Tag B", 5m, 20);
            bundleProduct = await scope.ProductAsync("Tag bundle", 0m, 0);
            // There is no discount here, so once B's item is deleted the price is simply 2 × 10 =
            // 20.
            bundle = await scope.BundleAsync(bundleProduct, ProductBundlePriceMode.Automatic, 0m, (a, 2), (b, 1));
            var itemB = (await scope.Get<IProductBundleService>().GetItemsAsync(bundle.Id)).Single(item => item.ComponentProductId == b.Id);
            // The delete is posted as a form carrying the item id and must answer 200.
            var response = await host.Client().PostAsync("/Admin/ProductBundleAdmin/ComponentDelete",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = $"{itemB.Id}" }));
            Assert.Equal(200, (int)response.StatusCode);
        }

        using (var scope = host.Scope())
        {
            // With A × 2 as the only item left, the product carries exactly one number-of-items
            // tag, "2".
            Assert.Equal(["2"], await NumberOfItemsTagsAsync(scope, bundleProduct, attributeId));
            Assert.Equal(20m, (await scope.ReloadAsync(bundleProduct)).Price);

            var service = scope.Get<IProductBundleService>();
            // B is no longer a component, so it validates again. Once it is added back, the test
            // calls RemoveNumberOfItemsAsync itself and expects no tag to be left.
            Assert.Null(await service.ValidateComponentAsync(bundle, b));
            await service.InsertItemAsync(new ProductBundleItem { ProductBundleId = bundle.Id, ComponentProductId = b.Id, Quantity = 1, DisplayOrder = 1 });
            await scope.Get<IMultipackService>().RemoveNumberOfItemsAsync(bundleProduct);
            Assert.Empty(await NumberOfItemsTagsAsync(scope, bundleProduct, attributeId));
        }
    }

    /// <summary>
    /// Loads the attribute's options keyed by id and keeps only those specification mappings of the
    /// product that point at one of them. It returns the names of those options, so tags of other
    /// attributes are ignored.
    /// </summary>
    private static async Task<IList<string>> NumberOfItemsTagsAsync(TestScope scope, Product product, int attributeId)
    {
        var specifications = scope.Get<ISpecificationAttributeService>();
        var options = (await specifications.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(attributeId)).ToDictionary(option => option.Id);
        return (await specifications.GetProductSpecificationAttributesAsync(product.Id))
            .Where(mapping => options.ContainsKey(mapping.SpecificationAttributeOptionId))
            .Select(mapping => options[mapping.SpecificationAttributeOptionId].Name).ToList();
    }

    /// <summary>Changes a product's stock in the database without the entity events, so no bundle follows it.</summary>
    private async Task SetStockQuietlyAsync(Product product, int stock)
    {
        using var scope = host.Scope();
        var saved = await scope.ReloadAsync(product);
        saved.StockQuantity = stock;
        await scope.Get<IRepository<Product>>().UpdateAsync(saved, false);
    }
}
