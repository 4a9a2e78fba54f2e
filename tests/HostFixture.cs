// One example host for all tests: the host's own Program (WebApplicationFactory<Program>) on a new
// temporary database file, and the helpers the tests use to put products and bundles into it.
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Misc.ProductBundles;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;

namespace ProductBundles.Tests;

[CollectionDefinition(Name)]
public class HostCollection : ICollectionFixture<HostFixture>
{
    public const string Name = "host";
}

public sealed class HostFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    private static int _counter;

    /// <summary>The licence texts: licence not valid, trial over.</summary>
    public static readonly string[] LicenceMessages =
    [
        "The licence of the Product Bundles plugin is not valid. Bundles can not be edited.",
        "The trial period of the Product Bundles plugin is over. Bundles can not be edited."
    ];

    public string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), $"product-bundles-tests-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(AppContext.BaseDirectory);
        builder.UseSetting("Database", DatabasePath);
    }

    public async Task InitializeAsync()
    {
        // the plug-in's assembly is loaded before the host reads plugin.json, so both see one copy of it
        _ = typeof(ProductBundlesPlugin).Assembly;
        _ = Server;
        // the host runs the installed task once on start: let that run end before the tests change bundles
        await WaitForTaskRunAsync();
    }

    /// <summary>Waits until the plug-in's schedule task has run once since it was (re)installed.</summary>
    public async Task WaitForTaskRunAsync()
    {
        for (var tries = 0; tries < 200; tries++)
        {
            using (var scope = Scope())
            {
                var task = (await scope.Get<IRepository<ScheduleTask>>().GetAllAsync())
                    .FirstOrDefault(item => item.Type == ProductBundlesDefaults.TaskType);
                if (task?.LastEndUtc != null)
                    return;
            }

            await Task.Delay(100);
        }
    }

    Task IAsyncLifetime.DisposeAsync()
    {
        Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(DatabasePath);
        return Task.CompletedTask;
    }

    /// <summary>A service scope that is also EngineContext's ambient scope until disposed.</summary>
    public TestScope Scope() => new(EngineContext.Current.BeginScope());

    public static string NewSku() => $"T{Interlocked.Increment(ref _counter)}-{Guid.NewGuid().ToString("N")[..8]}";

    public HttpClient Client() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>Saves one change of the plug-in's settings; a new scope reads it.</summary>
    public async Task SetSettingsAsync(Action<ProductBundlesSettings> change)
    {
        using var scope = Scope();
        var settingService = scope.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<ProductBundlesSettings>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
    }

    /// <summary>The notifications kept for the admin, as a host page with the layout shows them.</summary>
    public static async Task<string> NotificationsAsync(HttpClient client)
    {
        var html = await client.GetStringAsync("/Admin/Plugin/List");
        return string.Join("\n", System.Text.RegularExpressions.Regex.Matches(html, "<p class=\"notification-[a-z]+\"[^>]*>(.*?)</p>")
            .Select(match => System.Net.WebUtility.HtmlDecode(match.Groups[1].Value)));
    }

    public static async Task<JsonElement> PostJsonAsync(HttpClient client, string url, Dictionary<string, string> form)
    {
        var response = await client.PostAsync(url, new FormUrlEncodedContent(form));
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }
}

public sealed class TestScope : IDisposable
{
    private readonly IServiceScope _scope;

    public TestScope(IServiceScope scope) => _scope = scope;

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>A simple, published product that manages its stock, with a unique SKU.</summary>
    public async Task<Product> ProductAsync(string name, decimal price, int stock, Action<Product> configure = null)
    {
        var product = new Product
        {
            Name = name,
            Sku = HostFixture.NewSku(),
            ProductType = ProductType.SimpleProduct,
            ManageInventoryMethod = ManageInventoryMethod.ManageStock,
            StockQuantity = stock,
            Price = price,
            Published = true,
            VisibleIndividually = true,
            OrderMinimumQuantity = 1,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow
        };
        configure?.Invoke(product);
        await Get<IRepository<Product>>().InsertAsync(product);
        return product;
    }

    /// <summary>A bundle of the product with the components (product, quantity), recalculated as a new bundle.</summary>
    public async Task<ProductBundle> BundleAsync(Product product, ProductBundlePriceMode mode, decimal discount,
        params (Product Component, int Quantity)[] components)
    {
        var service = Get<IProductBundleService>();
        var bundle = new ProductBundle { ProductId = product.Id, PriceModeId = (int)mode, DiscountPercent = discount, SetOldPriceToSum = true };
        await service.InsertBundleAsync(bundle);
        var order = 0;
        foreach (var (component, quantity) in components)
            await service.InsertItemAsync(new ProductBundleItem { ProductBundleId = bundle.Id, ComponentProductId = component.Id, Quantity = quantity, DisplayOrder = order++ });
        await service.RecalculateAsync(bundle, null, true);
        return bundle;
    }

    public Task<Product> ReloadAsync(Product product) => Get<IRepository<Product>>().GetByIdAsync(product.Id);

    public void Dispose() => _scope.Dispose();
}
