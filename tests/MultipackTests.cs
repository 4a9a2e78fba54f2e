// Multipacks: MultipackService.CreateMultipackAsync, its refusals, and the popup.
using MelveVo.Plugin.Misc.ProductBundles;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core;
using Nop.Services.Catalog;

namespace ProductBundles.Tests;

[Collection(HostCollection.Name)]
public class MultipackTests(HostFixture host)
{
    [Fact]
    public async Task CreateMultipack_OfThree_IsAFixedPriceBundleOfOneItemTaggedThree()
    {
        // The attribute id is read in its own scope and saved through SetSettingsAsync before the
        // multipack is made, so the later scope that creates it reads the new setting.
        int attributeId;
        using (var scope = host.Scope())
            attributeId = (await scope.Get<IMultipackService>().EnsureNumberOfItemsAttributeAsync()).Id;
        await host.SetSettingsAsync(settings => settings.NumberOfItemsSpecificationAttributeId = attributeId);

        using (var scope = host.Scope())
        {
            // The weight of 2 lets the multipack's weight be checked as 2 × 3 = 6.
            var source = await scope.ProductAsync("Trio source", 12.50m, 10, product => product.Weight = 2m);
            var sku = HostFixture.NewSku();
            // The name is padded with spaces so the saved name shows it was trimmed to "Trio
            // pack".
            var multipack = await scope.Get<IMultipackService>().CreateMultipackAsync(source, 3, "  Trio pack  ", sku,
                (int)ProductBundlePriceMode.Fixed, 0m, false);

            var saved = await scope.ReloadAsync(multipack);
            // From a source at 12.50 with stock 10 and weight 2, a pack of 3 gets price 12.50 × 3
            // = 37.50, weight 6 and stock 10 / 3 rounded down to 3.
            Assert.Equal(("Trio pack", sku, 37.50m, 6m, 3), (saved.Name, saved.Sku, saved.Price, saved.Weight, saved.StockQuantity));
            var service = scope.Get<IProductBundleService>();
            var bundle = await service.GetBundleByProductIdAsync(saved.Id);
            Assert.Equal((int)ProductBundlePriceMode.Fixed, bundle.PriceModeId);
            // The multipack is a bundle with one item only: the source product with quantity 3.
            var item = Assert.Single(await service.GetItemsAsync(bundle.Id));
            Assert.Equal((source.Id, 3), (item.ComponentProductId, item.Quantity));

            var specifications = scope.Get<ISpecificationAttributeService>();
            // The product's single specification mapping must point at the option of the
            // number-of-items attribute whose name is the count, here "3".
            var options = await specifications.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(attributeId);
            var mapping = Assert.Single(await specifications.GetProductSpecificationAttributesAsync(saved.Id));
            Assert.Equal("3", options.Single(option => option.Id == mapping.SpecificationAttributeOptionId).Name);
        }
    }

    /// <summary>
    /// Each case breaks one input only: a count of 1, a blank name, or the SKU the source product
    /// already has.
    /// </summary>
    [Theory]
    [InlineData("quantity", "The number of items must be between 2 and 9999.")]
    [InlineData("name", "The name is required.")]
    [InlineData("sku", "A product with the SKU {0} already exists.")]
    public async Task CreateMultipack_RefusesWithItsMessage(string wrong, string message)
    {
        using var scope = host.Scope();
        var source = await scope.ProductAsync("Refused source", 5m, 10);
        // For the duplicate case the source's own SKU is reused; the other cases get a fresh one.
        var sku = wrong == "sku" ? source.Sku : HostFixture.NewSku();

        var refusal = await Assert.ThrowsAsync<NopException>(() => scope.Get<IMultipackService>().CreateMultipackAsync(source,
            wrong == "quantity" ? 1 : 2, wrong == "name" ? " " : "Refused pack", sku, 0, 0m, false));

        // Only the SKU message holds {0}, so string.Format leaves the other two messages as they
        // are.
        Assert.Equal(string.Format(message, sku), refusal.Message);
        // A refused call must leave no product with the new SKU; the SKU case is skipped because
        // the source itself carries that SKU.
        Assert.Null(wrong == "sku" ? null : await scope.Get<IProductService>().GetProductBySkuAsync(sku));
    }

    [Fact]
    public async Task CreateMultipackPopup_AppliesTheNameAndSkuPatterns_OrSaysTheProductIsNotFound()
    {
        // With the default patterns and the count of 2 the popup offers, the expected values are
        // "Popup source 2-Pack" and the source SKU plus "-PK2".
        await host.SetSettingsAsync(settings =>
        {
            settings.MultipackNamePattern = ProductBundlesDefaults.DefaultMultipackNamePattern;
            settings.MultipackSkuPattern = ProductBundlesDefaults.DefaultMultipackSkuPattern;
        });
        Nop.Core.Domain.Catalog.Product source;
        using (var scope = host.Scope())
            source = await scope.ProductAsync("Popup source", 5m, 10);
        var client = host.Client();

        var page = await client.GetAsync($"/Admin/ProductBundleAdmin/CreateMultipackPopup?productId={source.Id}");
        Assert.Equal(200, (int)page.StatusCode);
        var html = await page.Content.ReadAsStringAsync();
        // The regex expects the name attribute before the value attribute in the input tag.
        var name = System.Text.RegularExpressions.Regex.Match(html, "name=\"Name\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
        var sku = System.Text.RegularExpressions.Regex.Match(html, "name=\"Sku\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
        Assert.Equal(("Popup source 2-Pack", $"{source.Sku}-PK2"), (name, sku));

        // GetStringAsync throws on a non-success status, so an unknown id must still give a
        // success page that carries the not-found text.
        Assert.Contains("The product was not found.", await client.GetStringAsync("/Admin/ProductBundleAdmin/CreateMultipackPopup?productId=987654321"));
    }
}
