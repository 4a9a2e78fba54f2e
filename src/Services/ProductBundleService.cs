/*
 * Caches product bundles and their component items in a lazily built lookup snapshot and answers
 * bundle, component and item queries from it. Writes go straight to the repositories and then drop
 * the snapshot, so the next read rebuilds it. Reads go through EnsureSnapshotAsync or
 * EnsureLocalProductByProductLookupAsync, which fill the shared _snapshot field under a one-slot
 * semaphore. Validation methods check a candidate bundle product or component against product
 * flags and the snapshot, returning a localized message or null when it is acceptable.
 * Recalculation gathers the bundles touched by changed product ids and counts those reported as
 * changed.
 */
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
        private readonly IRepository<ProductBundle> _productBundleRepository;
        private readonly IRepository<ProductBundleItem> _productBundleItemRepository;
        private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
        private readonly IWorkContext _workContext;
        private readonly ProductBundlesSettings _settings;

        /// <summary>
        /// Per-instance cache shared by every read method; null before the first read and again
        /// after any write calls ClearSnapshot.
        /// </summary>
        private LookupSnapshot _snapshot;

        /// <summary>
        /// Instance semaphore with one slot, so only one caller at a time can build the snapshot.
        /// </summary>
        private SemaphoreSlim Gate { get; } = new(1, 1);

        /// <summary>
        /// Static, so one dictionary of semaphores keyed by integer is shared by every instance of
        /// the service.
        /// </summary>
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
            _productBundleRepository = bundleRepository;
            _productBundleItemRepository = itemRepository;
            _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
            _workContext = workContext;
            _settings = settings;
        }

        #region Private helpers

        /// <summary>
        /// Builds the resource key by putting ProductBundlesDefaults.AdminResourcePrefix in front
        /// of message and returns the localization lookup task.
        /// </summary>
        private Task LocalizeAndLogAsync(string message)
        {
            return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + message);
        }

        /// <summary>
        /// A null languageId uses the lookup overload without a language, and any other value is
        /// passed on. For example, key "component-not-found" is looked up as the admin prefix
        /// followed by that text.
        /// </summary>
        private Task<string> GetLocalizedMessageAsync(string key, int? languageId = null)
        {
            if (languageId is null)
                return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + key);

            return _localizationService.GetResourceAsync(
                ProductBundlesDefaults.AdminResourcePrefix + key,
                languageId.Value);
        }

        /// <summary>
        /// A default admin language id of 0 or below counts as unset, so the lookup takes the
        /// no-language path. For example, DefaultAdminLanguageId 0 becomes null and 2 stays 2.
        /// </summary>
        private Task<string> GetAdminLocalizedMessageAsync(string key)
        {
            var defaultLanguageId = _localizationSettings.DefaultAdminLanguageId;

            return GetLocalizedMessageAsync(key, defaultLanguageId > 0 ? defaultLanguageId : null);
        }

        /// <summary>
        /// Double-checked lazy load: the first check skips the lock once the snapshot exists. After
        /// the gate is taken, ??= checks again because another caller may have loaded it while this
        /// one waited. If TryLoadDataAsync yields null, _snapshot stays null and the next call
        /// tries again.
        /// </summary>
        private async Task<LookupSnapshot> EnsureSnapshotAsync()
        {
            if (_snapshot is not null)
                return _snapshot;

            await Gate.WaitAsync();

            try
            {
                _snapshot ??= await TryLoadDataAsync();

                return _snapshot;
            }
            finally
            {
                // Releasing in finally matters: an exception from TryLoadDataAsync would otherwise
                // leave the gate held and block every later read.
                Gate.Release();
            }
        }

        /// <summary>
        /// Same logic, field and gate as EnsureSnapshotAsync, so a load through either serves both.
        /// Callers of this one check the result for null.
        /// </summary>
        private async Task<LookupSnapshot> EnsureLocalProductByProductLookupAsync()
        {
            if (_snapshot is not null)
                return _snapshot;

            await Gate.WaitAsync();

            try
            {
                _snapshot ??= await TryLoadDataAsync();

                return _snapshot;
            }
            finally
            {
                Gate.Release();
            }
        }

        /// <summary>
        /// Walks the exception and each inner exception, returning true as soon as any message
        /// contains "ProductBundle" in any letter case. A null Message counts as no match because
        /// ?. yields null, which is not equal to true.
        /// </summary>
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

        /// <summary>
        /// Only drops the reference, so snapshots already returned to callers keep their old
        /// contents. Writers call this after the repository call, so a throwing write leaves the
        /// cache in place.
        /// </summary>
        private void ClearSnapshot()
        {
            _snapshot = null;
        }

        /// <summary>
        /// Checks whether the bundle product's stored values differ from a calculation. The
        /// expected inventory method is ManageStock when the calculation has a stock limit, else
        /// DontManageStock. Multiple warehouses always count as a difference. Stock is compared
        /// only under a stock limit. Prices are compared only in Automatic price mode with a valid
        /// calculated price.
        /// </summary>
        private static bool NeedsUpdate(
            ProductBundle bundle,
            ComponentSnapshot snapshot,
            BundleCalculation calculation)
        {
            var expectedMethodId =
                calculation.HasStockLimit
                    ? (int)ManageInventoryMethod.ManageStock
                    : (int)ManageInventoryMethod.DontManageStock;

            if (snapshot.ManageInventoryMethodId != expectedMethodId)
                return true;

            if (snapshot.UseMultipleWarehouses)
                return true;

            if (calculation.HasStockLimit &&
                snapshot.StockQuantity != calculation.Stock)
            {
                return true;
            }

            if (bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic &&
                calculation.PriceIsValid)
            {
                // The stored price is rounded to 4 decimals before comparing, so a stored 10.12344
                // equals a calculated 10.1234 and causes no update.
                if (Math.Round(snapshot.Price, 4) != calculation.Price)
                    return true;

                // Old price is compared only when the bundle sets its old price to the component
                // sum.
                if (bundle.SetOldPriceToSum &&
                    Math.Round(snapshot.OldPrice, 4) != calculation.OldPrice)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Download, rental, recurring and gift card products are rejected, both as bundle products
        /// and as components.
        /// </summary>
        private static bool IsUnsupportedAsComponent(Product product)
        {
            return product.IsDownload ||
                   product.IsRental ||
                   product.IsRecurring ||
                   product.IsGiftCard;
        }

        #endregion

        #region IProductBundleService

        /// <summary>
        /// Returns the snapshot's own list rather than a copy, so changing it changes the cached
        /// data until the next rebuild.
        /// </summary>
        public virtual async Task<IList<ProductBundle>> GetAllBundlesAsync()
        {
            var snapshot = await EnsureSnapshotAsync();

            return snapshot.AllBundles;
        }

        /// <summary>
        /// Ids of zero or below return null without touching the snapshot.
        /// </summary>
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

        /// <summary>
        /// Finds the bundle whose own product is productId, and returns null when the snapshot
        /// could not be loaded.
        /// </summary>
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

        /// <summary>
        /// Maps the bundle ids indexed for this component to bundles, dropping ids with no bundle
        /// entry. Returns a new list each call, empty when nothing matches.
        /// </summary>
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

            // ToList gives the caller a new list, so adding or removing entries leaves the cached
            // list intact, though the item objects are shared.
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

        /// <summary>
        /// True when the product is a bundle's own product or a component of at least one bundle.
        /// </summary>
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

        /// <summary>
        /// Queries the database rather than the snapshot. Each bundle is joined to its product and
        /// bundles whose product is deleted are dropped. Name and SKU are substring filters,
        /// skipped when blank and combined with AND when both are given. Results come newest
        /// product update first.
        /// </summary>
        public virtual async Task<IPagedList<ProductBundle>> SearchBundlesAsync(
            string name,
            string sku,
            int pageIndex,
            int pageSize)
        {
            var query =
                from bundle in _productBundleRepository.Table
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

            return await query
                .OrderByDescending(x => x.product.UpdatedOnUtc)
                .Select(x => x.bundle)
                .ToPagedListAsync(
                    pageIndex,
                    pageSize);
        }

        public virtual async Task InsertBundleAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            var now = DateTime.UtcNow;

            // A creation time already set by the caller is kept, while UpdatedOnUtc is always
            // reset, so a new bundle gets the same value for both.
            if (bundle.CreatedOnUtc == default)
                bundle.CreatedOnUtc = now;

            bundle.UpdatedOnUtc = now;

            await _productBundleRepository.InsertAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task UpdateBundleAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            bundle.UpdatedOnUtc = DateTime.UtcNow;

            await _productBundleRepository.UpdateAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task DeleteBundleAsync(ProductBundle bundle)
        {
            if (bundle is null)
                return;

            // Items come from the cached snapshot, then are deleted before the bundle without
            // publishing per-item events; only the bundle delete publishes one.
            var items = await GetItemsAsync(bundle.Id);

            await _productBundleItemRepository.DeleteAsync(
                items,
                publishEvent: false);

            await _productBundleRepository.DeleteAsync(
                bundle,
                publishEvent: true);

            ClearSnapshot();
        }

        /// <summary>
        /// Item writes publish their entity event and then clear the snapshot, so item lookups and
        /// component indexes rebuild on the next read.
        /// </summary>
        public virtual async Task InsertItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _productBundleItemRepository.InsertAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task UpdateItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _productBundleItemRepository.UpdateAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        public virtual async Task DeleteItemAsync(ProductBundleItem item)
        {
            ArgumentNullException.ThrowIfNull(item);

            await _productBundleItemRepository.DeleteAsync(
                item,
                publishEvent: true);

            ClearSnapshot();
        }

        /// <summary>
        /// Checks run in order and the first failure returns its message; null means the product
        /// may be a bundle. A product already used as a component is refused, which keeps bundles
        /// from nesting inside each other.
        /// </summary>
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

        /// <summary>
        /// A null bundle, as for one not yet saved, skips the self-containment and duplicate
        /// checks. A component that is itself a bundle product is refused, as is one already listed
        /// in this bundle's items.
        /// </summary>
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

        /// <summary>
        /// Loads the bundle's items, then LoadProductSnapshotsAsync for their component product
        /// ids, and hands items, snapshots and bundle to CalculateBundleAsync.
        /// </summary>
        public virtual async Task<BundleCalculation> CalculateAsync(ProductBundle bundle)
        {
            ArgumentNullException.ThrowIfNull(bundle);

            var items = await GetItemsAsync(bundle.Id);

            var snapshots = await LoadProductSnapshotsAsync(
                items.Select(item => item.ComponentProductId));

            return await CalculateBundleAsync(items, snapshots, bundle);
        }

        /// <summary>
        /// Forwards to RecalculateProductStockAsync with null as the second argument and the other
        /// arguments unchanged.
        /// </summary>
        public virtual Task<bool> RecalculateAsync(
            ProductBundle bundle,
            Product productInstance = null,
            bool isNewBundle = false) =>
            RecalculateProductStockAsync(
                bundle,
                null,
                productInstance,
                isNewBundle);

        /// <summary>
        /// Returns how many bundles reported a change. A null or empty id collection, or a snapshot
        /// that cannot be loaded, gives 0.
        /// </summary>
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

            // Each distinct id queues the bundle it belongs to and every bundle using it as a
            // component. For example, if 5 is bundle 1's product and 7 is a component of bundles 1
            // and 2, ids {5, 7} queue bundles 1 and 2 once each.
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
                    // HashSet.Add returns false for a bundle already queued, which keeps one
                    // recalculation per bundle.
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
                // The updated product instance goes only to the bundle whose own product it is;
                // other bundles get null.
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
                    // A failing bundle is logged and not counted, and the loop goes on to the
                    // remaining bundles.
                    await _logger.ErrorAsync(
                        $"Bundle {bundle.Id} recalculation failed for product {bundle.ProductId}: {exception.Message}",
                        exception);
                }
            }

            return changed;
        }

        /// <summary>
        /// Renders one "quantity x name" line per item, for example "2 x Mug", joined with
        /// Environment.NewLine. Returns an empty string for a null bundle or one with no items.
        /// </summary>
        public virtual async Task<string> FormatContentsAsync(
            ProductBundle bundle,
            int languageId)
        {
            if (bundle is null)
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

            // Language id 0 and a language that exists but is unpublished both give the default
            // Name. Otherwise the localized name is requested with default fallback, and a blank
            // result still falls back to Name.
            static async Task<string> GetLocalizedProductNameAsync(
                ILocalizationService localizationService,
                Product product,
                int languageId,
                ILanguageService languageService)
            {
                if (product is null)
                    return string.Empty;

                if (languageId is 0)
                    return product.Name;

                var currentLanguage = await languageService.GetLanguageByIdAsync(languageId);
                if (currentLanguage is not null && !currentLanguage.Published)
                {
                    return product.Name;
                }

                var localized =
                    await localizationService.GetLocalizedAsync(
                        product,
                        x => x.Name,
                        languageId,
                        returnDefaultValue: true,
                        ensureTwoPublishedLanguages: false);

                return string.IsNullOrWhiteSpace(localized)
                    ? product.Name
                    : localized;
            }

            var lines = new List<string>(items.Count);

            // Lines follow DisplayOrder, with item Id breaking ties. Items whose product was not
            // returned by GetProductsByIdsAsync are skipped.
            foreach (var item in items.OrderBy(item => item.DisplayOrder).ThenBy(item => item.Id))
            {
                if (!byId.TryGetValue(
                        item.ComponentProductId,
                        out var product))
                {
                    continue;
                }

                // The language service is resolved from the engine container for each item rather
                // than injected.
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
            /// <summary>
            /// Holds the indexes built from one load. The references are fixed at construction,
            /// though the dictionaries and lists themselves remain mutable.
            /// </summary>
            private readonly IList<ProductBundle> _allBundles;
            private readonly Dictionary<int, ProductBundle> _bundlesById;
            private readonly Dictionary<int, ProductBundle> _bundleByProductId;
            private readonly Dictionary<int, ProductBundleItem> _itemsById;
            /// <summary>
            /// Bundle id to that bundle's items, used for item listing and duplicate-component
            /// checks.
            /// </summary>
            private readonly Dictionary<int, IList<ProductBundleItem>> _itemsByBundleId;
            /// <summary>
            /// Component product id to the ids of every bundle containing it, since one product may
            /// be a component of several bundles.
            /// </summary>
            private readonly Dictionary<int, IList<int>> _bundleIdsByComponentId;

            public LookupSnapshot(
                IList<ProductBundle> allBundles,
                Dictionary<int, ProductBundle> bundlesById,
                Dictionary<int, ProductBundle> bundleByProductId,
                Dictionary<int, ProductBundleItem> itemsById,
                Dictionary<int, IList<ProductBundleItem>> itemsByBundleId,
                Dictionary<int, IList<int>> bundleIdsByComponentId)
            {
                // Stores the given collections as they are, without copying them.
                _allBundles = allBundles;
                _bundlesById = bundlesById;
                _bundleByProductId = bundleByProductId;
                _itemsById = itemsById;
                _itemsByBundleId = itemsByBundleId;
                _bundleIdsByComponentId = bundleIdsByComponentId;
            }

            /// <summary>
            /// Each property exposes the same instance passed to the constructor.
            /// </summary>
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
