using System.Collections.Concurrent;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using ILogger = Nop.Services.Logging.ILogger;

namespace MelveVo.Plugin.Misc.ProductBundles.Services
{
    public partial class ProductBundleService : IProductBundleService
    {
        private readonly CatalogSettings _catalogSettings;
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly IBackInStockSubscriptionService _backInStockSubscriptionService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IProductService _productService;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductBundle> _bundleRepository;
        private readonly IRepository<ProductBundleItem> _itemRepository;
        private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
        private readonly IWorkContext _workContext;
        private readonly ProductBundlesSettings _settings;

        private LookupSnapshot _snapshot;

        private static readonly ConcurrentDictionary<int, SemaphoreSlim> _gates =
            new ConcurrentDictionary<int, SemaphoreSlim>();

        public ProductBundleService(
            CatalogSettings catalogSettings,
            ZENDATRALogger zendatraLogger,
            IBackInStockSubscriptionService backInStockSubscriptionService,
            ILocalizationService localizationService,
            ILogger logger,
            LocalizationSettings localizationSettings,
            IPriceCalculationService priceCalculationService,
            IProductService productService,
            IRepository<Product> productRepository,
            IRepository<ProductBundle> bundleRepository,
            IRepository<ProductBundleItem> itemRepository,
            IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
            IWorkContext workContext,
            ProductBundlesSettings settings)
        {
            _catalogSettings = catalogSettings;
            _zendatraLogger = zendatraLogger;
            _backInStockSubscriptionService = backInStockSubscriptionService;
            _localizationService = localizationService;
            _logger = logger;
            _localizationSettings = localizationSettings;
            _priceCalculationService = priceCalculationService;
            _productService = productService;
            _productRepository = productRepository;
            _bundleRepository = bundleRepository;
            _itemRepository = itemRepository;
            _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
            _workContext = workContext;
            _settings = settings;
        }

        #region Private helpers

        private Task LocalizeAndLogAsync(string message)
        {
            return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + message);
        }

        private Task<string> GetLocalizedMessageAsync(string key, int? languageId = null)
        {
            if (languageId is null)
                return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + key);

            return _localizationService.GetResourceAsync(
                ProductBundlesDefaults.AdminResourcePrefix + key,
                languageId.Value);
        }

        private Task<string> GetAdminLocalizedMessageAsync(string key)
        {
            var defaultLanguageId = _localizationSettings.DefaultAdminLanguageId;

            return GetLocalizedMessageAsync(key, defaultLanguageId > 0 ? defaultLanguageId : null);
        }

        private async Task<LookupSnapshot> EnsureSnapshotAsync()
        {
            if (_snapshot is not null)
                return _snapshot;

            var gate = Gate;

            await gate.WaitAsync();

            try
            {
                _snapshot ??= await BuildSnapshotAsync();

                return _snapshot;
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task<LookupSnapshot> EnsureLocalProductByProductLookupAsync()
        {
            if (_snapshot is not null)
                return _snapshot;

            var gate = Gate;

            await gate.WaitAsync();

            try
            {
                _snapshot ??= await BuildProductByProductLookupOnlyAsync();

                return _snapshot;
            }
            finally
            {
                gate.Release();
            }
        }

        private static bool IsNoSuchTableException(Exception exception)
        {
            for (var current = exception;
                 current is not null;
                 current = current.InnerException)
            {
                if (current.Message?.Contains(
                        nameof(ProductBundle),
                        StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }
            }

            return false;
        }

        private void ClearSnapshot()
        {
            _snapshot = null;
        }

        private async Task<Dictionary<int, ComponentSnapshot>> BuildComponentSnapshotsAsync(
            IEnumerable<int> productIds)
        {
            var ids = productIds.Distinct().ToArray();

            var snapshots = new Dictionary<int, ComponentSnapshot>(ids.Length);

            foreach (var productId in ids)
            {
                var product = await _productService.GetProductByIdAsync(productId);

                if (product is null || product.Deleted)
                    continue;

                var inventories = await _productService.GetAllProductWarehouseInventoryRecordsAsync(productId);

                var inventoryCount = inventories.Count;

                snapshots[productId] = new ComponentSnapshot(
                    ProductId: product.Id,
                    ProductName: product.Name,
                    ManageInventoryMethodId: (int)product.ManageInventoryMethod,
                    UseMultipleWarehouses: product.UseMultipleWarehouses,
                    StockQuantity: product.StockQuantity,
                    HasActiveInventory: inventories.Any(r => r.StockQuantity > 0),

                    MultipleWarehousesDescription:
                        inventoryCount == 1
                            ? null
                            : $"{inventoryCount} inventory rows",

                    DownloadableMessage:
                        product.IsDownload
                            ? "Contains downloadable product"
                            : null,

                    PriceEligible: product.ProductType == ProductType.SimpleProduct,
                    HasValidPriceSource: true,

                    Price:
                        product.ProductType == ProductType.GroupedProduct
                            ? product.OldPrice
                            : product.Price,

                    OldPrice: product.OldPrice);
            }

            return snapshots;
        }

        private async Task<BundleCalculation> CalculateCoreAsync(
            ProductBundle bundle,
            IList<ProductBundleItem> items,
            IDictionary<int, ComponentSnapshot> snapshots)
        {
            var blockingMessages = new List<string>();
            var warnings = new List<string>();

            var itemContributions = new Dictionary<int, decimal>();

            decimal? stockLimit = null;

            var allComponentsPriceEligible = items.Count > 0;

            var priceSum = 0m;
            var oldPriceSum = 0m;

            foreach (var item in items)
            {
                if (!snapshots.TryGetValue(item.ComponentProductId, out var snapshot))
                {
                    var message = await GetLocalizedMessageAsync(
                        "absent-component",
                        null);

                    if (_settings.EnableStrictValidation)
                    {
                        blockingMessages.Add($"{item.Id}:{message}");
                    }
                    else
                    {
                        warnings.Add(
                            $"{item.Id}:{string.Format(
                                await GetLocalizedMessageAsync("component-removed-warning", null),
                                item.ComponentProductId)}");
                    }

                    continue;
                }

                var availableQuantity =
                    snapshot.ManageInventoryMethodId == 1
                        ? snapshot.StockQuantity
                        : int.MaxValue;

                stockLimit = stockLimit is null
                    ? availableQuantity
                    : Math.Min(stockLimit.Value, availableQuantity);

                if (snapshot.UseMultipleWarehouses)
                {
                    warnings.Add(
                        $"{snapshot.ProductId}:{(snapshot.MultipleWarehousesDescription is null ? snapshot.ProductName : $"{snapshot.ProductName}: {snapshot.MultipleWarehousesDescription}")}");
                }

                if (snapshot.DownloadableMessage is not null)
                {
                    var localized = await GetLocalizedMessageAsync(
                        snapshot.DownloadableMessage,
                        null);

                    if (_settings.EnableStrictValidation)
                    {
                        blockingMessages.Add($"{snapshot.ProductId}:{snapshot.ProductName}: {localized}");
                    }
                    else
                    {
                        warnings.Add($"{snapshot.ProductId}:{snapshot.ProductName}: {localized}");
                    }
                }

                if (snapshot.PriceEligible && snapshot.HasValidPriceSource)
                {
                    var contribution = Math.Round(snapshot.Price * item.Quantity, 4);

                    itemContributions[item.Id] = contribution;

                    priceSum += contribution;

                    oldPriceSum += Math.Round(snapshot.OldPrice * item.Quantity, 4);
                }
                else
                {
                    allComponentsPriceEligible = false;
                }
            }

            var hasStockLimit = stockLimit.HasValue;

            var stock = (int)Math.Floor(stockLimit ?? 0m);

            var priceIsValid =
                bundle.PriceMode == PriceMode.Calculated &&
                allComponentsPriceEligible;

            return new BundleCalculation(
                AllValid: blockingMessages.Count == 0,

                BlockingMessages: blockingMessages
                    .Distinct()
                    .ToArray(),

                DisplayMessages: blockingMessages
                    .Concat(warnings)
                    .Distinct()
                    .ToArray(),

                ItemContributions: itemContributions,

                HasStockLimit: hasStockLimit,
                Stock: hasStockLimit
                    ? Math.Clamp(stock, 0, 100000)
                    : 0,

                PriceIsValid: priceIsValid,

                Price: Math.Round(priceSum, 4),

                OldPrice: priceIsValid && priceSum > 0
                    ? Math.Round(priceSum, 4)
                    : Math.Round(oldPriceSum, 4));
        }

        private static bool NeedsUpdate(
            ProductBundle bundle,
            ComponentSnapshot snapshot,
            BundleCalculation calculation)
        {
            var expectedMethodId =
                calculation.HasStockLimit
                    ? 1
                    : 0;

            if (snapshot.ManageInventoryMethodId != expectedMethodId)
                return true;

            if (snapshot.UseMultipleWarehouses)
                return true;

            if (calculation.HasStockLimit &&
                snapshot.StockQuantity != calculation.Stock)
            {
                return true;
            }

            if (bundle.PriceMode == PriceMode.Calculated &&
                calculation.PriceIsValid)
            {
                if (Math.Round(snapshot.Price, 4) != calculation.Price)
                    return true;

                if (bundle.SetOldPriceToSum &&
                    Math.Round(snapshot.OldPrice, 4) != calculation.OldPrice)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsUnsupportedAsComponent(Product product)
        {
            return product.IsDownload ||
                   product.IsRental ||
                   product.IsRecurring ||
                   product.IsGiftCard;
        }

        #endregion

        #region IProductBundleService

        public virtual async Task<IList<ProductBundle>> GetAllBundlesAsync()
        {
            var snapshot = await EnsureSnapshotAsync();

            return snapshot.AllBundles;
        }

        public virtual async Task<ProductBundle> GetBundleByIdAsync(int bundleId)
        {
            if (bundleId <= 0)
                return null;

            var snapshot = await EnsureSnapshotAsync();

            return snapshot.BundlesById.TryGetValue(
                bundleId,
                out var result)
                ? result
                : null;
        }

        public virtual async Task<ProductBundle> GetBundleByProductIdAsync(int productId)
        {
            if (productId <= 0)
                return null;

            var snapshot = await EnsureLocalProductByProductLookupAsync();

            if (snapshot is null)
                return null;

            return snapshot.BundleByProductId.TryGetValue(
                productId,
                out var result)
                ? result
                : null;
        }

        public virtual async Task<IList<ProductBundle>> GetBundlesByComponentIdAsync(
            int componentProductId)
        {
            var snapshot = await EnsureLocalProductByProductLookupAsync();

            if (snapshot is null ||
                !snapshot.BundleIdsByComponentId.TryGetValue(
                    componentProductId,
                    out var bundleIds))
            {
                return new List<ProductBundle>();
            }

            return bundleIds
                .Select(bundleId =>
                    snapshot.BundlesById.TryGetValue(
                        bundleId,
                        out var bundle)
                        ? bundle
                        : null)
                .Where(bundle => bundle is not null)
                .ToList();
        }

        public virtual async Task<IList<ProductBundleItem>> GetItemsAsync(int bundleId)
        {
            var snapshot = await EnsureSnapshotAsync();

            return snapshot.ItemsByBundleId.TryGetValue(
                bundleId,
                out var items)
                ? items.ToList()
                : new List<ProductBundleItem>();
        }

        public virtual async Task<ProductBundleItem> GetItemByIdAsync(int itemId)
        {
            if (itemId <= 0)
                return null;

            var snapshot = await EnsureSnapshotAsync();

            return snapshot.ItemsById.TryGetValue(
                itemId,
                out var result)
                ? result
                : null;
        }

        public virtual async Task<bool> IsBundleOrComponentAsync(int productId)
        {
            if (productId <= 0)
                return false;

            var snapshot = await EnsureLocalProductByProductLookupAsync();

            if (snapshot is null)
                return false;

            return snapshot.BundleByProductId.ContainsKey(productId) ||
                   snapshot.BundleIdsByComponentId.ContainsKey(productId);
        }

        public virtual async Task<IPagedList<ProductBundle>> SearchBundlesAsync(
            string name,
            string sku,
            int pageIndex,
            int pageSize)
        {
            var query =
                from bundle in _bundleRepository.Table
                join product in _productRepository.Table
                    on bundle.ProductId equals product.Id
                where !product.Deleted
                select new { bundle, product };

            if (!string.IsNullOrWhiteSpace(name))
            {
                query = query.Where(
                    x => x.product.Name.Contains(name));
            }

            if (!string.IsNullOrWhiteSpace(sku))
            {
                query = query.Where(
                    x => x.product.Sku.Contains(sku));
            }

            var bundles = await query
                .OrderByDescending(x => x.product.UpdatedOnUtc)
                .Select(x => x.bundle)
                .ToPagedListAsync(
                    pageIndex,
                    pageSize);

            return bundles;
        }

        public virtual async Task InsertBundleAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            var now = DateTime.UtcNow;

            if (bundle.CreatedOnUtc == default)
                bundle.CreatedOnUtc = now;

            bundle.UpdatedOnUtc = now;

            await _bundleRepository.InsertAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task UpdateBundleAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            bundle.UpdatedOnUtc = DateTime.UtcNow;

            await _bundleRepository.UpdateAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task DeleteBundleAsync(ProductBundle bundle)
        {
            if (bundle is null)
                return;

            var items = await GetItemsAsync(bundle.Id);

            await _itemRepository.DeleteAsync(
                items,
                publishEvent: false);

            await _bundleRepository.DeleteAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task InsertItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _itemRepository.InsertAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task UpdateItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _itemRepository.UpdateAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task DeleteItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _itemRepository.DeleteAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task<string> ValidateBundleProductAsync(Product product)
        {
            if (product is null || product.Deleted)
                return await GetLocalizedMessageAsync("product-not-found", null);

            if (product.ProductType != ProductType.SimpleProduct)
                return await GetLocalizedMessageAsync("product-not-bundle-type", null);

            if (IsUnsupportedAsComponent(product))
                return await GetLocalizedMessageAsync("product-component-unsupported-type", null);

            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
                return await GetLocalizedMessageAsync("product-attribute-management-unsupported", null);

            var snapshot = await EnsureSnapshotAsync();

            if (snapshot.BundleIdsByComponentId.ContainsKey(product.Id))
                return await GetLocalizedMessageAsync("product-already-assigned-as-component", null);

            return null;
        }

        public virtual async Task<string> ValidateComponentAsync(
            ProductBundle bundle,
            Product component)
        {
            if (component is null || component.Deleted)
                return await GetLocalizedMessageAsync("component-not-found", null);

            if (component.ProductType != ProductType.SimpleProduct)
                return await GetLocalizedMessageAsync("component-not-simple-product", null);

            if (IsUnsupportedAsComponent(component))
                return await GetLocalizedMessageAsync("component-unsupported-type", null);

            if (component.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
                return await GetLocalizedMessageAsync("component-attribute-management-unsupported", null);

            if (bundle is not null && component.Id == bundle.ProductId)
                return await GetLocalizedMessageAsync("component-cannot-contain-itself", null);

            var snapshot = await EnsureSnapshotAsync();

            if (snapshot.BundleByProductId.ContainsKey(component.Id))
                return await GetLocalizedMessageAsync("component-cannot-be-bundle", null);

            if (bundle is not null &&
                snapshot.ItemsByBundleId.TryGetValue(bundle.Id, out var items) &&
                items.Any(item => item.ComponentProductId == component.Id))
            {
                return await GetLocalizedMessageAsync("component-already-added", null);
            }

            return null;
        }

        public virtual async Task<BundleCalculation> CalculateAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            var items = await GetItemsAsync(bundle.Id);

            var snapshots = await BuildComponentSnapshotsAsync(
                items.Select(item => item.ComponentProductId));

            return await CalculateCoreAsync(
                bundle,
                items,
                snapshots);
        }

        public virtual Task<bool> RecalculateAsync(
            ProductBundle bundle,
            Product productInstance = null,
            bool isNewBundle = false) =>
            RecalculateAsync(
                bundle,
                productInstance,
                isNewBundle,
                null);

        private async Task PublishCatalogEventsAsync(Product product)
        {
            var eventPublisher =
                EngineContext.Current.Resolve<IEventPublisher>();

            using var requestScope =
                new ProductChangeEventSuppressionScope();

            await eventPublisher.EntityUpdatedAsync(product);
        }

        public virtual async Task<int> RecalculateByProductIdsAsync(
            ICollection<int> productIds,
            Product updatedInstance = null)
        {
            if (productIds is null ||
                !productIds.Any())
            {
                return 0;
            }

            var snapshot = await EnsureLocalProductByProductLookupAsync();

            if (snapshot is null)
                return 0;

            var bundlesToUpdate = new List<ProductBundle>();
            var uniqueBundleIds = new HashSet<int>();

            foreach (var productId in productIds.Distinct())
            {
                // This product is the bundle product.
                if (snapshot.BundleByProductId.TryGetValue(
                        productId,
                        out var bundle) &&
                    uniqueBundleIds.Add(bundle.Id))
                {
                    bundlesToUpdate.Add(bundle);
                }

                // This product is a component.
                if (!snapshot.BundleIdsByComponentId.TryGetValue(
                        productId,
                        out var bundleIds))
                {
                    continue;
                }

                foreach (var bundleId in bundleIds)
                {
                    if (!uniqueBundleIds.Add(bundleId))
                        continue;

                    if (!snapshot.BundlesById.TryGetValue(
                            bundleId,
                            out var componentBundle))
                    {
                        continue;
                    }

                    bundlesToUpdate.Add(componentBundle);
                }
            }

            var changed = 0;

            foreach (var bundle in bundlesToUpdate)
            {
                var instance =
                    updatedInstance is not null &&
                    updatedInstance.Id == bundle.ProductId
                        ? updatedInstance
                        : null;

                try
                {
                    if (await RecalculateAsync(
                            bundle,
                            instance,
                            false))
                    {
                        changed++;
                    }
                }
                catch (Exception exception)
                {
                    await _logger.ErrorAsync(
                        $"Bundle {bundle.Id} recalculation failed for product {bundle.ProductId}: {exception.Message}",
                        exception);
                }
            }

            return changed;
        }

        public virtual async Task<(int Total, int Updated)> RecalculateAllAsync()
        {
            var gate = Gate;

            await gate.WaitAsync();

            try
            {
                var snapshot = await EnsureSnapshotAsync();

                var items = snapshot.AllBundles;

                var updated = 0;

                foreach (var bundle in items)
                {
                    try
                    {
                        if (await RecalculateAsync(bundle))
                            updated++;
                    }
                    catch (Exception exception)
                    {
                        await _logger.ErrorAsync(
                            $"Bundle {bundle.Id} recalculation failed: {exception.Message}",
                            exception);
                    }
                }

                return (items.Count, updated);
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task<bool> RecalculateAsync(
            ProductBundle bundle,
            Product productInstance,
            bool isNewBundle,
            IList<ProductBundleItem> items)
        {
            if (bundle is null)
                throw new ArgumentNullException(nameof(bundle));

            items ??= await GetItemsAsync(bundle.Id);

            var snapshots = await BuildComponentSnapshotsAsync(
                items.Select(item => item.ComponentProductId));

            var calculation = await CalculateCoreAsync(
                bundle,
                items,
                snapshots);

            var product =
                productInstance is not null &&
                productInstance.Id == bundle.ProductId
                    ? productInstance
                    : isNewBundle
                        ? await _productService.GetProductByIdAsync(bundle.ProductId)
                        : await _productRepository.GetByIdAsync(bundle.ProductId, includeDeleted: true);

            if (product is null)
                return false;

            var previous = new ProductInventorySnapshot(
                product.ManageInventoryMethod,
                product.UseMultipleWarehouses,
                product.StockQuantity,
                product.MinStockQuantity,
                product.Price,
                product.OldPrice,
                product.DisableBuyButton,
                product.AvailableStartDateTimeUtc,
                product.AvailableEndDateTimeUtc);

            var managementMethod =
                items.Count == 0 && _settings.NoComponentBehavior == 2
                    ? ManageInventoryMethod.ManageStockByAttributes
                    : calculation.HasStockLimit
                        ? ManageInventoryMethod.ManageStock
                        : ManageInventoryMethod.DontManageStock;

            product.ManageInventoryMethod = managementMethod;

            product.UseMultipleWarehouses = false;

            product.DisableBuyButton =
                !calculation.AllValid || items.Count == 0;

            if ((items.Count == 0 &&
                 _settings.NoComponentBehavior == 1) ||
                !calculation.HasStockLimit)
            {
                product.StockQuantity = 1;
            }
            else
            {
                product.StockQuantity = calculation.Stock;
            }

            product.MinStockQuantity = 0;

            if (bundle.PriceMode == PriceMode.Calculated &&
                calculation.PriceIsValid)
            {
                product.Price = calculation.Price;

                if (bundle.SetOldPriceToSum)
                    product.OldPrice = calculation.OldPrice;
            }

            var utcNow = DateTime.UtcNow;

            product.AvailableEndDateTimeUtc = utcNow;

            if (_settings.RestartProductAvailabilityRangeWhenRecalculating)
            {
                product.AvailableStartDateTimeUtc = utcNow;
            }

            product.UpdatedOnUtc = utcNow;

            try
            {
                var isChanged = !ProductSnapshot
                    .Create(product)
                    .Equals(previous);

                if (isChanged && !isNewBundle)
                {
                    await _productService
                        .UpdateProductAsync(product);

                    await PublishCatalogEventsAsync(product);

                    foreach (var item in items)
                    {
                        if (!snapshots.TryGetValue(
                                item.ComponentProductId,
                                out var component) ||
                            !calculation.ItemContributions.TryGetValue(
                                item.Id,
                                out var contribution))
                        {
                            continue;
                        }

                        var itemUpdated =
                            item.LastBundlePrice != contribution ||
                            item.LastComponentPrice != component.Price ||
                            item.LastComponentStockQuantity !=
                            component.StockQuantity ||
                            item.LastCalculationOn == default;

                        item.LastComponentPrice = component.Price;

                        item.LastComponentStockQuantity =
                            component.UseMultipleWarehouses
                                ? int.MaxValue
                                : component.StockQuantity;

                        item.LastBundlePrice = contribution;
                        item.LastCalculationOn = utcNow;

                        if (itemUpdated)
                        {
                            await _itemRepository.UpdateAsync(
                                item,
                                publishEvent: true);
                        }
                    }
                }
            }
            catch (Exception exception)
                when (IsNoSuchTableException(exception))
            {
                // Expected while plugin installation/migration is still creating tables.
            }

            return !ProductSnapshot
                .Create(product)
                .Equals(previous);
        }

        public virtual async Task<string> FormatContentsAsync(
            ProductBundle bundle,
            int languageId)
        {
            if (bundle is null ||
                bundle.ShowContents == false)
            {
                return string.Empty;
            }

            var items = await GetItemsAsync(bundle.Id);

            if (items.Count == 0)
                return string.Empty;

            var productIds = items
                .Select(item => item.ComponentProductId)
                .ToArray();

            var products =
                await _productService.GetProductsByIdsAsync(productIds);

            var byId = products.ToDictionary(
                product => product.Id);

            static async Task<string> GetLocalizedProductNameAsync(
                ILocalizationService localizationService,
                Product product,
                int fallbackLanguageId,
                ILanguageService languageService)
            {
                if (product is null)
                    return string.Empty;

                if (fallbackLanguageId is 0)
                    return product.Name;
                {
                    var currentLanguage = await languageService.GetLanguageByIdAsync(fallbackLanguageId);
                    if (currentLanguage is not null && !currentLanguage.Published)
                    {
                        return product.Name;
                    }
                }

                var localized =
                    await localizationService.GetLocalizedAsync(
                        product,
                        x => x.Name,
                        fallbackLanguageId,
                        returnDefaultValue: true,
                        ensureTwoPublishedLanguages: false);

                return string.IsNullOrWhiteSpace(localized)
                    ? product.Name
                    : localized;
            }

            var lines = new List<string>(items.Count);

            foreach (var item in items.OrderBy(item => item.DisplayOrder).ThenBy(item => item.Id))
            {
                if (!byId.TryGetValue(
                        item.ComponentProductId,
                        out var product))
                {
                    continue;
                }

                var localizedName =
                    await GetLocalizedProductNameAsync(
                        _localizationService,
                        product,
                        languageId,
                        EngineContext.Current.Resolve<ILanguageService>());

                lines.Add($"{item.Quantity} x {localizedName}");
            }

            return string.Join(Environment.NewLine, lines);
        }

        #endregion

        #region Lookup snapshot

        private sealed partial class LookupSnapshot
        {
            private readonly IList<ProductBundle> _allBundles;
            private readonly Dictionary<int, ProductBundle> _bundlesById;
            private readonly Dictionary<int, ProductBundle> _bundleByProductId;
            private readonly Dictionary<int, ProductBundleItem> _itemsById;
            private readonly Dictionary<int, IList<ProductBundleItem>> _itemsByBundleId;
            private readonly Dictionary<int, IList<int>> _bundleIdsByComponentId;

            public LookupSnapshot(
                IList<ProductBundle> allBundles,
                Dictionary<int, ProductBundle> bundlesById,
                Dictionary<int, ProductBundle> bundleByProductId,
                Dictionary<int, ProductBundleItem> itemsById,
                Dictionary<int, IList<ProductBundleItem>> itemsByBundleId,
                Dictionary<int, IList<int>> bundleIdsByComponentId)
            {
                _allBundles = allBundles;
                _bundlesById = bundlesById;
                _bundleByProductId = bundleByProductId;
                _itemsById = itemsById;
                _itemsByBundleId = itemsByBundleId;
                _bundleIdsByComponentId = bundleIdsByComponentId;
            }

            public IList<ProductBundle> AllBundles => _allBundles;
            public Dictionary<int, ProductBundle> BundlesById => _bundlesById;
            public Dictionary<int, ProductBundle> BundleByProductId => _bundleByProductId;
            public Dictionary<int, ProductBundleItem> ItemsById => _itemsById;
            public Dictionary<int, IList<ProductBundleItem>> ItemsByBundleId => _itemsByBundleId;
            public Dictionary<int, IList<int>> BundleIdsByComponentId => _bundleIdsByComponentId;
        }

        #endregion
    }
}
