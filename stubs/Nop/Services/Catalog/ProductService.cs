// Stand-in of the host's product service: products and their stock on the stand-in database.
// The members neither the plug-in nor the host program calls throw NotSupportedException.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Vendors;

namespace Nop.Services.Catalog;

public partial class ProductService : IProductService
{
    private readonly CatalogSettings _catalogSettings;
    private readonly IBackInStockSubscriptionService _backInStockSubscriptionService;
    private readonly IEventPublisher _eventPublisher;
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
    private readonly IRepository<StockQuantityHistory> _stockQuantityHistoryRepository;
    private readonly IRepository<TierPrice> _tierPriceRepository;
    private readonly IVendorService _vendorService;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly LocalizationSettings _localizationSettings;

    public ProductService(CatalogSettings catalogSettings,
        IBackInStockSubscriptionService backInStockSubscriptionService,
        IEventPublisher eventPublisher,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<StockQuantityHistory> stockQuantityHistoryRepository,
        IRepository<TierPrice> tierPriceRepository,
        IVendorService vendorService,
        IWorkflowMessageService workflowMessageService,
        LocalizationSettings localizationSettings)
    {
        _catalogSettings = catalogSettings;
        _backInStockSubscriptionService = backInStockSubscriptionService;
        _eventPublisher = eventPublisher;
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
        _stockQuantityHistoryRepository = stockQuantityHistoryRepository;
        _tierPriceRepository = tierPriceRepository;
        _vendorService = vendorService;
        _workflowMessageService = workflowMessageService;
        _localizationSettings = localizationSettings;
    }

    /// <summary>Soft delete as the host does: the row stays with Deleted set; publishes the update and the deletion.</summary>
    public virtual async Task DeleteProductAsync(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        product.Deleted = true;
        await UpdateProductAsync(product);
        await _eventPublisher.PublishAsync(new EntityDeletedEvent<Product>(product));
    }

    public virtual Task DeleteProductsAsync(IList<Product> products) => throw new NotSupportedException();

    public virtual Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync() => throw new NotSupportedException();

    public virtual Task<IList<Product>> GetCategoryFeaturedProductsAsync(int categoryId, int storeId = 0) => throw new NotSupportedException();

    public virtual Task<IList<Product>> GetManufacturerFeaturedProductsAsync(int manufacturerId, int storeId = 0) => throw new NotSupportedException();

    public virtual Task<IPagedList<Product>> GetProductsMarkedAsNewAsync(int storeId = 0, int pageIndex = 0, int pageSize = 2147483647) => throw new NotSupportedException();

    public virtual async Task<Product> GetProductByIdAsync(int productId)
    {
        return await _productRepository.GetByIdAsync(productId);
    }

    public virtual async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
    {
        return await _productRepository.GetByIdsAsync(productIds);
    }

    public virtual async Task InsertProductAsync(Product product)
    {
        await _productRepository.InsertAsync(product);
    }

    public virtual Task InsertProductsAsync(IList<Product> products) => throw new NotSupportedException();

    public virtual async Task UpdateProductAsync(Product product)
    {
        await _productRepository.UpdateAsync(product);
    }

    public virtual Task UpdateProductsAsync(IList<Product> products) => throw new NotSupportedException();

    public virtual Task<int> GetNumberOfProductsInCategoryAsync(IList<int> categoryIds = null, int storeId = 0) => throw new NotSupportedException();

    public virtual Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = 2147483647, IList<int> categoryIds = null, IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null, bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, decimal? priceMin = null, decimal? priceMax = null, int productTagId = 0, string keywords = null, bool searchDescriptions = false, bool searchManufacturerPartNumber = true, bool searchSku = true, bool searchProductTags = false, int languageId = 0, IList<SpecificationAttributeOption> filteredSpecOptions = null, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false, bool? overridePublished = null) => throw new NotSupportedException();

    public virtual Task<IPagedList<Product>> GetProductsByProductAttributeIdAsync(int productAttributeId, int pageIndex = 0, int pageSize = 2147483647) => throw new NotSupportedException();

    public virtual Task<IList<Product>> GetAssociatedProductsAsync(int parentGroupedProductId, int storeId = 0, int vendorId = 0, bool showHidden = false) => throw new NotSupportedException();

    public virtual Task<IPagedList<Product>> GetLowStockProductsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = 2147483647, bool getOnlyTotalCount = false) => throw new NotSupportedException();

    public virtual Task<IPagedList<ProductAttributeCombination>> GetLowStockProductCombinationsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = 2147483647, bool getOnlyTotalCount = false) => throw new NotSupportedException();

    public virtual async Task<Product> GetProductBySkuAsync(string sku)
    {
        if (string.IsNullOrEmpty(sku))
            return null;

        sku = sku.Trim();

        return (await _productRepository.GetAllAsync(query => query
            .Where(product => !product.Deleted && product.Sku == sku)
            .OrderBy(product => product.Id))).FirstOrDefault();
    }

    public virtual Task<IList<Product>> GetProductsBySkuAsync(string[] skuArray, int vendorId = 0) => throw new NotSupportedException();

    public virtual Task<int> GetNumberOfProductsByVendorIdAsync(int vendorId) => throw new NotSupportedException();

    public virtual int[] ParseRequiredProductIds(Product product) => throw new NotSupportedException();

    public virtual bool ProductIsAvailable(Product product, DateTime? dateTime = null) => throw new NotSupportedException();

    public virtual int[] ParseAllowedQuantities(Product product) => throw new NotSupportedException();

    public virtual async Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0)
    {
        ArgumentNullException.ThrowIfNull(product);

        if (product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
            return 0;

        if (!product.UseMultipleWarehouses)
            return product.StockQuantity;

        var records = (await GetAllProductWarehouseInventoryRecordsAsync(product.Id))
            .Where(record => warehouseId == 0 || record.WarehouseId == warehouseId)
            .ToList();

        return records.Sum(record => record.StockQuantity) - (useReservedQuantity ? records.Sum(record => record.ReservedQuantity) : 0);
    }

    public virtual int GetRentalPeriods(Product product, DateTime startDate, DateTime endDate) => throw new NotSupportedException();

    public virtual Task<string> FormatStockMessageAsync(Product product, string attributesXml) => throw new NotSupportedException();

    public virtual Task<string> FormatSkuAsync(Product product, string attributesXml = null) => throw new NotSupportedException();

    public virtual Task<string> FormatMpnAsync(Product product, string attributesXml = null) => throw new NotSupportedException();

    public virtual Task<string> FormatGtinAsync(Product product, string attributesXml = null) => throw new NotSupportedException();

    public virtual string FormatRentalDate(Product product, DateTime date) => throw new NotSupportedException();

    public virtual Task<bool> HasAnyDownloadableProductAsync(int[] productIds) => throw new NotSupportedException();

    public virtual Task<bool> HasAnyGiftCardProductAsync(int[] productIds) => throw new NotSupportedException();

    public virtual Task<bool> HasAnyRecurringProductAsync(int[] productIds) => throw new NotSupportedException();

    public virtual Task<string[]> GetNotExistingProductsAsync(string[] productSku) => throw new NotSupportedException();

    /// <summary>
    /// Changes the stock of a product that manages its stock (warehouse rows for a product with
    /// UseMultipleWarehouses, the attribute combination for stock by attributes, StockQuantity otherwise),
    /// writes the stock quantity history, and applies the low stock activity when the stock crosses MinStockQuantity.
    /// </summary>
    public virtual async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        ArgumentNullException.ThrowIfNull(product);

        if (quantityToChange == 0)
            return;

        switch (product.ManageInventoryMethod)
        {
            case ManageInventoryMethod.ManageStock:
                var previousStock = await GetTotalStockQuantityAsync(product);

                // With UseMultipleWarehouses the stub changes the warehouse rows' StockQuantity at
                // once. nopCommerce instead raises ReservedQuantity on a decrease and lowers it on
                // an increase, and leaves StockQuantity to be booked at shipment.
                if (product.UseMultipleWarehouses)
                    await AdjustWarehouseInventoryAsync(product, quantityToChange, message);
                else
                {
                    product.StockQuantity += quantityToChange;
                    await AddStockQuantityHistoryEntryAsync(product, quantityToChange, product.StockQuantity, product.WarehouseId, message);
                }

                var stock = await GetTotalStockQuantityAsync(product);
                ApplyLowStockActivity(product, previousStock, stock);
                await UpdateProductAsync(product);

                await NotifyStockChangeAsync(product, previousStock, stock);
                break;

            // For attribute combinations the stub sends no notification. nopCommerce notifies the
            // store owner, and the vendor, when a decrease takes the combination's stock below its
            // own NotifyAdminForQuantityBelow.
            case ManageInventoryMethod.ManageStockByAttributes:
                var combination = await FindCombinationAsync(product.Id, attributesXml);
                if (combination is null)
                    return;

                combination.StockQuantity += quantityToChange;
                await _productAttributeCombinationRepository.UpdateAsync(combination);
                await AddStockQuantityHistoryEntryAsync(product, quantityToChange, combination.StockQuantity, message: message, combinationId: combination.Id);
                break;
        }
    }

    public virtual Task BookReservedInventoryAsync(Product product, int warehouseId, int quantity, string message = "") => throw new NotSupportedException();

    public virtual Task<int> ReverseBookedInventoryAsync(Product product, ShipmentItem shipmentItem, string message = "") => throw new NotSupportedException();

    public virtual Task DeleteRelatedProductAsync(RelatedProduct relatedProduct) => throw new NotSupportedException();

    public virtual Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false) => throw new NotSupportedException();

    public virtual Task<RelatedProduct> GetRelatedProductByIdAsync(int relatedProductId) => throw new NotSupportedException();

    public virtual Task InsertRelatedProductAsync(RelatedProduct relatedProduct) => throw new NotSupportedException();

    public virtual Task UpdateRelatedProductAsync(RelatedProduct relatedProduct) => throw new NotSupportedException();

    public virtual RelatedProduct FindRelatedProduct(IList<RelatedProduct> source, int productId1, int productId2) => throw new NotSupportedException();

    public virtual Task DeleteCrossSellProductAsync(CrossSellProduct crossSellProduct) => throw new NotSupportedException();

    public virtual Task<IList<CrossSellProduct>> GetCrossSellProductsByProductId1Async(int productId1, bool showHidden = false) => throw new NotSupportedException();

    public virtual Task<CrossSellProduct> GetCrossSellProductByIdAsync(int crossSellProductId) => throw new NotSupportedException();

    public virtual Task InsertCrossSellProductAsync(CrossSellProduct crossSellProduct) => throw new NotSupportedException();

    public virtual Task<IList<Product>> GetCrossSellProductsByShoppingCartAsync(IList<ShoppingCartItem> cart, int numberOfProducts) => throw new NotSupportedException();

    public virtual CrossSellProduct FindCrossSellProduct(IList<CrossSellProduct> source, int productId1, int productId2) => throw new NotSupportedException();

    public virtual Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store) => throw new NotSupportedException();

    public virtual async Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId)
    {
        return await _tierPriceRepository.GetAllAsync(query => query
            .Where(tierPrice => tierPrice.ProductId == productId)
            .OrderBy(tierPrice => tierPrice.Quantity));
    }

    public virtual async Task DeleteTierPriceAsync(TierPrice tierPrice)
    {
        await _tierPriceRepository.DeleteAsync(tierPrice);
    }

    public virtual Task<TierPrice> GetTierPriceByIdAsync(int tierPriceId) => throw new NotSupportedException();

    public virtual Task InsertTierPriceAsync(TierPrice tierPrice) => throw new NotSupportedException();

    public virtual Task UpdateTierPriceAsync(TierPrice tierPrice) => throw new NotSupportedException();

    public virtual Task<TierPrice> GetPreferredTierPriceAsync(Product product, Customer customer, Store store, int quantity) => throw new NotSupportedException();

    public virtual Task DeleteProductPictureAsync(ProductPicture productPicture) => throw new NotSupportedException();

    public virtual Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId) => throw new NotSupportedException();

    public virtual Task<ProductPicture> GetProductPictureByIdAsync(int productPictureId) => throw new NotSupportedException();

    public virtual Task InsertProductPictureAsync(ProductPicture productPicture) => throw new NotSupportedException();

    public virtual Task UpdateProductPictureAsync(ProductPicture productPicture) => throw new NotSupportedException();

    public virtual Task<IDictionary<int, int[]>> GetProductsImagesIdsAsync(int[] productsIds) => throw new NotSupportedException();

    public virtual Task<IPagedList<Product>> GetProductsWithAppliedDiscountAsync(int? discountId = null, bool showHidden = false, int pageIndex = 0, int pageSize = 2147483647) => throw new NotSupportedException();

    public virtual Task DeleteProductVideoAsync(ProductVideo productVideo) => throw new NotSupportedException();

    public virtual Task<IList<ProductVideo>> GetProductVideosByProductIdAsync(int productId) => throw new NotSupportedException();

    public virtual Task<ProductVideo> GetProductVideoByIdAsync(int productVideoId) => throw new NotSupportedException();

    public virtual Task InsertProductVideoAsync(ProductVideo productVideo) => throw new NotSupportedException();

    public virtual Task UpdateProductVideoAsync(ProductVideo productVideo) => throw new NotSupportedException();

    public virtual async Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId)
    {
        return await _productWarehouseInventoryRepository.GetAllAsync(query => query
            .Where(record => record.ProductId == productId)
            .OrderBy(record => record.Id));
    }

    public virtual async Task DeleteProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        await _productWarehouseInventoryRepository.DeleteAsync(pwi);
    }

    public virtual async Task InsertProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        await _productWarehouseInventoryRepository.InsertAsync(pwi);
    }

    public virtual async Task UpdateProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        await _productWarehouseInventoryRepository.UpdateAsync(pwi);
    }

    public virtual async Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity, int warehouseId = 0, string message = "", int? combinationId = null)
    {
        ArgumentNullException.ThrowIfNull(product);

        if (quantityAdjustment == 0)
            return;

        await _stockQuantityHistoryRepository.InsertAsync(new StockQuantityHistory
        {
            ProductId = product.Id,
            CombinationId = combinationId,
            WarehouseId = warehouseId > 0 ? warehouseId : null,
            QuantityAdjustment = quantityAdjustment,
            StockQuantity = stockQuantity,
            Message = message,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    public virtual Task<IPagedList<StockQuantityHistory>> GetStockQuantityHistoryAsync(Product product, int warehouseId = 0, int combinationId = 0, int pageIndex = 0, int pageSize = 2147483647) => throw new NotSupportedException();

    public virtual Task ClearDiscountProductMappingAsync(Discount discount) => throw new NotSupportedException();

    public virtual Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId) => throw new NotSupportedException();

    public virtual Task<DiscountProductMapping> GetDiscountAppliedToProductAsync(int productId, int discountId) => throw new NotSupportedException();

    public virtual Task InsertDiscountProductMappingAsync(DiscountProductMapping discountProductMapping) => throw new NotSupportedException();

    public virtual Task DeleteDiscountProductMappingAsync(DiscountProductMapping discountProductMapping) => throw new NotSupportedException();

    public virtual Task<decimal?> GetBaseProductPriceAsync(Product product, decimal? productPrice, decimal? totalWeight = null) => throw new NotSupportedException();

    public virtual Task<Product3dObject> GetProduct3dObjectAsync(Product product) => throw new NotSupportedException();

    public virtual Task DeleteProduct3dObjectAsync(Product3dObject product3dObject) => throw new NotSupportedException();

    public virtual Task InsertProduct3dObjectAsync(Product3dObject product3dObject) => throw new NotSupportedException();

    public virtual Task UpdateProduct3dObjectAsync(Product3dObject product3dObject) => throw new NotSupportedException();

    /// <summary>
    /// A decrease takes the stock from the warehouses with the most stock first (the last one may go below zero);
    /// an increase goes to the product's own warehouse, or to the first one.
    /// </summary>
    private async Task AdjustWarehouseInventoryAsync(Product product, int quantityToChange, string message)
    {
        var records = await GetAllProductWarehouseInventoryRecordsAsync(product.Id);
        if (!records.Any())
            return;

        var changes = new Dictionary<ProductWarehouseInventory, int>();
        if (quantityToChange > 0)
            changes[records.FirstOrDefault(record => record.WarehouseId == product.WarehouseId) ?? records[0]] = quantityToChange;
        else
        {
            var remaining = -quantityToChange;
            var ordered = records.OrderByDescending(record => record.StockQuantity - record.ReservedQuantity).ToList();
            foreach (var record in ordered)
            {
                var take = record == ordered[^1] ? remaining : Math.Min(remaining, Math.Max(record.StockQuantity - record.ReservedQuantity, 0));
                if (take > 0)
                    changes[record] = -take;

                remaining -= take;
                if (remaining == 0)
                    break;
            }
        }

        foreach (var (record, change) in changes)
        {
            record.StockQuantity += change;
            await UpdateProductWarehouseInventoryAsync(record);
            await AddStockQuantityHistoryEntryAsync(product, change, record.StockQuantity, record.WarehouseId, message);
        }
    }

    /// <summary>
    /// Falling to or below MinStockQuantity applies the low stock activity; rising above it again undoes it
    /// (republishing only when CatalogSettings.PublishBackProductWhenCancellingOrders is set).
    /// </summary>
    private void ApplyLowStockActivity(Product product, int previousStock, int stock)
    {
        var wasLow = previousStock <= product.MinStockQuantity;
        var isLow = stock <= product.MinStockQuantity;
        // The stub acts only when the stock crosses MinStockQuantity, whereas nopCommerce's low
        // stock activity takes only the new total. It sets the flags again on every adjustment
        // that leaves the stock at or below the minimum.
        if (wasLow == isLow)
            return;

        switch (product.LowStockActivity)
        {
            case LowStockActivity.DisableBuyButton:
                product.DisableBuyButton = isLow;
                product.DisableWishlistButton = isLow;
                break;

            case LowStockActivity.Unpublish when isLow || _catalogSettings.PublishBackProductWhenCancellingOrders:
                product.Published = !isLow;
                break;
        }
    }

    /// <summary>Tells the store owner (and the vendor) when the stock drops below NotifyAdminForQuantityBelow, and the back-in-stock subscribers when it comes back.</summary>
    private async Task NotifyStockChangeAsync(Product product, int previousStock, int stock)
    {
        if (stock < previousStock && stock < product.NotifyAdminForQuantityBelow)
        {
            await _workflowMessageService.SendQuantityBelowStoreOwnerNotificationAsync(product, _localizationSettings.DefaultAdminLanguageId);

            var vendor = product.VendorId > 0 ? await _vendorService.GetVendorByIdAsync(product.VendorId) : null;
            if (vendor is not null)
                await _workflowMessageService.SendQuantityBelowVendorNotificationAsync(product, vendor, _localizationSettings.DefaultAdminLanguageId);
        }

        if (previousStock <= 0 && stock > 0 && product.AllowBackInStockSubscriptions && product.Published && !product.Deleted)
            await _backInStockSubscriptionService.SendNotificationsToSubscribersAsync(product);
    }

    /// <summary>Finds the product's attribute combination that has the same attribute values as the given attributes XML.</summary>
    private async Task<ProductAttributeCombination> FindCombinationAsync(int productId, string attributesXml)
    {
        var wanted = ProductAttributeParser.ParseValueIds(attributesXml);
        if (!wanted.Any())
            return null;

        var combinations = await _productAttributeCombinationRepository.GetAllAsync(query => query
            .Where(combination => combination.ProductId == productId));

        // The stub needs the exact same set of mapping and value ids, whereas nopCommerce's
        // combination lookup leaves out attributes that are not combinable by default.
        return combinations.FirstOrDefault(combination => ProductAttributeParser.ParseValueIds(combination.AttributesXml).SetEquals(wanted));
    }
}
