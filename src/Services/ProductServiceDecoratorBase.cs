/*
 * Implements the product service interface as a pass-through decorator: each virtual method hands
 * its arguments to a wrapped IProductService, unchanged and in the same order, and returns that
 * service's result. A derived decorator supplies the wrapped service through the protected
 * constructor, overrides only the members whose behavior it changes, and inherits plain forwarding
 * for the rest. The only state is the readonly _inner reference, set once at construction and
 * never reassigned, so the wrapped service stays fixed for the life of the instance. No forwarding
 * method calls another member of this class, so overriding one method changes only the calls made
 * to that method.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Base class for IProductService decorators.
/// Forwards all calls to the inner service.
/// </summary>
public abstract class ProductServiceDecoratorBase : IProductService
{
    /// <summary>
    /// An override that needs the default behavior should call _inner or base, not the same method
    /// on this; calling itself would re-enter the override and recurse without end.
    /// </summary>
    protected readonly IProductService _inner;

    // Shared constructor that all derived classes use
    protected ProductServiceDecoratorBase(IProductService inner)
    {
        // Rejecting null here makes a missing dependency fail when the decorator is built, rather
        // than as a NullReferenceException at the first forwarded call.
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    // Expose the wrapped service (so other decorators can access it)
    public IProductService Inner { get { return _inner; } }

    // Forward each method to the inner service.
    // If a decorator wants to change behavior, it can override one method instead of all of them.
    public virtual Task DeleteProductAsync(Product product)
    {
        // Returns the inner Task as is instead of awaiting it, so no state machine is added and a
        // fault or cancellation from the inner call reaches the caller unchanged. Every
        // asynchronous member below works the same way.
        return _inner.DeleteProductAsync(product);
    }

    /// <summary>
    /// The batch delete goes straight to the inner service and does not loop over
    /// DeleteProductAsync, so a decorator that overrides only the single delete will not see
    /// products removed through this method.
    /// </summary>
    public virtual Task DeleteProductsAsync(IList<Product> products)
    {
        return _inner.DeleteProductsAsync(products);
    }

    public virtual Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync()
    {
        return _inner.GetAllProductsDisplayedOnHomepageAsync();
    }

    /// <summary>
    /// storeId is forwarded exactly as given, including the default 0; this layer does not
    /// interpret or replace it.
    /// </summary>
    public virtual Task<IList<Product>> GetCategoryFeaturedProductsAsync(int categoryId, int storeId = 0)
    {
        return _inner.GetCategoryFeaturedProductsAsync(categoryId, storeId);
    }

    public virtual Task<IList<Product>> GetManufacturerFeaturedProductsAsync(int manufacturerId, int storeId = 0)
    {
        return _inner.GetManufacturerFeaturedProductsAsync(manufacturerId, storeId);
    }

    /// <summary>
    /// With the defaults, pageIndex 0 and pageSize int.MaxValue ask for the whole result as one
    /// page; callers that want real paging must pass both values.
    /// </summary>
    public virtual Task<IPagedList<Product>> GetProductsMarkedAsNewAsync(int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return _inner.GetProductsMarkedAsNewAsync(storeId, pageIndex, pageSize);
    }

    /// <summary>
    /// Lookup by a single id and lookup by an id array are separate paths, so an override of this
    /// method does not change what GetProductsByIdsAsync returns.
    /// </summary>
    public virtual Task<Product> GetProductByIdAsync(int productId)
    {
        return _inner.GetProductByIdAsync(productId);
    }

    public virtual Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
    {
        return _inner.GetProductsByIdsAsync(productIds);
    }

    public virtual Task InsertProductAsync(Product product)
    {
        return _inner.InsertProductAsync(product);
    }

    /// <summary>
    /// As with delete, the batch insert does not pass through InsertProductAsync, so each single
    /// and batch pair must be overridden together to intercept every write.
    /// </summary>
    public virtual Task InsertProductsAsync(IList<Product> products)
    {
        return _inner.InsertProductsAsync(products);
    }

    /// <summary>
    /// A decorator that reacts to product changes must override both this method and
    /// UpdateProductsAsync, because neither calls the other.
    /// </summary>
    public virtual Task UpdateProductAsync(Product product)
    {
        return _inner.UpdateProductAsync(product);
    }

    public virtual Task UpdateProductsAsync(IList<Product> products)
    {
        return _inner.UpdateProductsAsync(products);
    }

    /// <summary>
    /// A null categoryIds is passed on as null rather than replaced with an empty list, so only the
    /// inner service decides what null means.
    /// </summary>
    public virtual Task<int> GetNumberOfProductsInCategoryAsync(IList<int> categoryIds = null, int storeId = 0)
    {
        return _inner.GetNumberOfProductsInCategoryAsync(categoryIds, storeId);
    }

    /// <summary>
    /// Default values on virtual parameters are bound at the call site by its static type. A caller
    /// holding IProductService gets the interface's defaults, and a caller holding this class gets
    /// the ones written here, such as searchSku = true.
    /// </summary>
    public virtual Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null, IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null, bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, decimal? priceMin = null, decimal? priceMax = null, int productTagId = 0, string keywords = null, bool searchDescriptions = false, bool searchManufacturerPartNumber = true, bool searchSku = true, bool searchProductTags = false, int languageId = 0, IList<SpecificationAttributeOption> filteredSpecOptions = null, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false, bool? overridePublished = null)
    {
        // All twenty-three arguments are forwarded by position. Many neighbors share a type, such
        // as the run of bool flags, so reordering them would still compile while silently swapping
        // filters, for example searchSku with searchProductTags.
        return _inner.SearchProductsAsync(pageIndex, pageSize, categoryIds, manufacturerIds, storeId, vendorId, warehouseId, productType, visibleIndividuallyOnly, excludeFeaturedProducts, priceMin, priceMax, productTagId, keywords, searchDescriptions, searchManufacturerPartNumber, searchSku, searchProductTags, languageId, filteredSpecOptions, orderBy, showHidden, overridePublished);
    }

    public virtual Task<IPagedList<Product>> GetProductsByProductAttributeIdAsync(int productAttributeId, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return _inner.GetProductsByProductAttributeIdAsync(productAttributeId, pageIndex, pageSize);
    }

    /// <summary>
    /// showHidden defaults to false and is forwarded as is, along with the storeId and vendorId
    /// filters.
    /// </summary>
    public virtual Task<IList<Product>> GetAssociatedProductsAsync(int parentGroupedProductId, int storeId = 0, int vendorId = 0, bool showHidden = false)
    {
        return _inner.GetAssociatedProductsAsync(parentGroupedProductId, storeId, vendorId, showHidden);
    }

    /// <summary>
    /// loadPublishedOnly is a nullable bool that defaults to true, and null is forwarded as null,
    /// so all three states reach the inner service. getOnlyTotalCount is passed through untouched.
    /// </summary>
    public virtual Task<IPagedList<Product>> GetLowStockProductsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
    {
        return _inner.GetLowStockProductsAsync(vendorId, loadPublishedOnly, pageIndex, pageSize, getOnlyTotalCount);
    }

    /// <summary>
    /// This method has the same parameters as the product variant but pages attribute combinations,
    /// so overriding one low-stock query does not cover the other.
    /// </summary>
    public virtual Task<IPagedList<ProductAttributeCombination>> GetLowStockProductCombinationsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
    {
        return _inner.GetLowStockProductCombinationsAsync(vendorId, loadPublishedOnly, pageIndex, pageSize, getOnlyTotalCount);
    }

    public virtual Task<Product> GetProductBySkuAsync(string sku)
    {
        return _inner.GetProductBySkuAsync(sku);
    }

    /// <summary>
    /// The SKU array and vendorId go straight through. Overriding GetProductBySkuAsync does not
    /// affect this batch lookup or GetNotExistingProductsAsync.
    /// </summary>
    public virtual Task<IList<Product>> GetProductsBySkuAsync(string[] skuArray, int vendorId = 0)
    {
        return _inner.GetProductsBySkuAsync(skuArray, vendorId);
    }

    public virtual Task<int> GetNumberOfProductsByVendorIdAsync(int vendorId)
    {
        return _inner.GetNumberOfProductsByVendorIdAsync(vendorId);
    }

    /// <summary>
    /// Synchronous members return the inner result directly. An override can post-process the
    /// returned array but cannot await anything without changing the signature.
    /// </summary>
    public virtual int[] ParseRequiredProductIds(Product product)
    {
        return _inner.ParseRequiredProductIds(product);
    }

    /// <summary>
    /// A null dateTime is forwarded as null, so whatever moment the inner service uses in that case
    /// is unchanged.
    /// </summary>
    public virtual bool ProductIsAvailable(Product product, DateTime? dateTime = null)
    {
        return _inner.ProductIsAvailable(product, dateTime);
    }

    public virtual int[] ParseAllowedQuantities(Product product)
    {
        return _inner.ParseAllowedQuantities(product);
    }

    /// <summary>
    /// useReservedQuantity defaults to true and warehouseId to 0, and both reach the inner service
    /// exactly as received.
    /// </summary>
    public virtual Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0)
    {
        return _inner.GetTotalStockQuantityAsync(product, useReservedQuantity, warehouseId);
    }

    /// <summary>
    /// The period count is computed entirely by the inner service from the two dates. This layer
    /// neither orders nor validates startDate and endDate.
    /// </summary>
    public virtual int GetRentalPeriods(Product product, DateTime startDate, DateTime endDate)
    {
        return _inner.GetRentalPeriods(product, startDate, endDate);
    }

    /// <summary>
    /// Unlike FormatSkuAsync, FormatMpnAsync and FormatGtinAsync, whose attributesXml defaults to
    /// null, this method has no default, so every caller must supply the attributes.
    /// </summary>
    public virtual Task<string> FormatStockMessageAsync(Product product, string attributesXml)
    {
        return _inner.FormatStockMessageAsync(product, attributesXml);
    }

    public virtual Task<string> FormatSkuAsync(Product product, string attributesXml = null)
    {
        return _inner.FormatSkuAsync(product, attributesXml);
    }

    public virtual Task<string> FormatMpnAsync(Product product, string attributesXml = null)
    {
        return _inner.FormatMpnAsync(product, attributesXml);
    }

    public virtual Task<string> FormatGtinAsync(Product product, string attributesXml = null)
    {
        return _inner.FormatGtinAsync(product, attributesXml);
    }

    public virtual string FormatRentalDate(Product product, DateTime date)
    {
        return _inner.FormatRentalDate(product, date);
    }

    /// <summary>
    /// The three HasAny checks each forward the same id array independently, so overriding one
    /// check leaves the other two unchanged.
    /// </summary>
    public virtual Task<bool> HasAnyDownloadableProductAsync(int[] productIds)
    {
        return _inner.HasAnyDownloadableProductAsync(productIds);
    }

    public virtual Task<bool> HasAnyGiftCardProductAsync(int[] productIds)
    {
        return _inner.HasAnyGiftCardProductAsync(productIds);
    }

    public virtual Task<bool> HasAnyRecurringProductAsync(int[] productIds)
    {
        return _inner.HasAnyRecurringProductAsync(productIds);
    }

    public virtual Task<string[]> GetNotExistingProductsAsync(string[] productSku)
    {
        return _inner.GetNotExistingProductsAsync(productSku);
    }

    /// <summary>
    /// The attributesXml and message defaults here differ from the null defaults of the Format
    /// methods, and both are forwarded exactly as received along with quantityToChange.
    /// </summary>
    public virtual Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        return _inner.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
    }

    public virtual Task BookReservedInventoryAsync(Product product, int warehouseId, int quantity, string message = "")
    {
        return _inner.BookReservedInventoryAsync(product, warehouseId, quantity, message);
    }

    /// <summary>
    /// The int result of the inner reversal is returned unchanged. A decorator that adjusts
    /// inventory elsewhere must override this method as well to stay consistent.
    /// </summary>
    public virtual Task<int> ReverseBookedInventoryAsync(Product product, ShipmentItem shipmentItem, string message = "")
    {
        return _inner.ReverseBookedInventoryAsync(product, shipmentItem, message);
    }

    public virtual Task DeleteRelatedProductAsync(RelatedProduct relatedProduct)
    {
        return _inner.DeleteRelatedProductAsync(relatedProduct);
    }

    /// <summary>
    /// Related-product and cross-sell members form parallel groups with matching shapes, and
    /// overriding one group leaves the other untouched.
    /// </summary>
    public virtual Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false)
    {
        return _inner.GetRelatedProductsByProductId1Async(productId1, showHidden);
    }

    public virtual Task<RelatedProduct> GetRelatedProductByIdAsync(int relatedProductId)
    {
        return _inner.GetRelatedProductByIdAsync(relatedProductId);
    }

    public virtual Task InsertRelatedProductAsync(RelatedProduct relatedProduct)
    {
        return _inner.InsertRelatedProductAsync(relatedProduct);
    }

    public virtual Task UpdateRelatedProductAsync(RelatedProduct relatedProduct)
    {
        return _inner.UpdateRelatedProductAsync(relatedProduct);
    }

    /// <summary>
    /// The caller's source list is handed on without filtering, so the match between productId1 and
    /// productId2 is decided entirely by the inner service.
    /// </summary>
    public virtual RelatedProduct FindRelatedProduct(IList<RelatedProduct> source, int productId1, int productId2)
    {
        return _inner.FindRelatedProduct(source, productId1, productId2);
    }

    public virtual Task DeleteCrossSellProductAsync(CrossSellProduct crossSellProduct)
    {
        return _inner.DeleteCrossSellProductAsync(crossSellProduct);
    }

    public virtual Task<IList<CrossSellProduct>> GetCrossSellProductsByProductId1Async(int productId1, bool showHidden = false)
    {
        return _inner.GetCrossSellProductsByProductId1Async(productId1, showHidden);
    }

    public virtual Task<CrossSellProduct> GetCrossSellProductByIdAsync(int crossSellProductId)
    {
        return _inner.GetCrossSellProductByIdAsync(crossSellProductId);
    }

    public virtual Task InsertCrossSellProductAsync(CrossSellProduct crossSellProduct)
    {
        return _inner.InsertCrossSellProductAsync(crossSellProduct);
    }

    /// <summary>
    /// The cart list and numberOfProducts are passed on unchanged, so any cap on the result size
    /// comes from the inner service.
    /// </summary>
    public virtual Task<IList<Product>> GetCrossSellProductsByShoppingCartAsync(IList<ShoppingCartItem> cart, int numberOfProducts)
    {
        return _inner.GetCrossSellProductsByShoppingCartAsync(cart, numberOfProducts);
    }

    public virtual CrossSellProduct FindCrossSellProduct(IList<CrossSellProduct> source, int productId1, int productId2)
    {
        return _inner.FindCrossSellProduct(source, productId1, productId2);
    }

    /// <summary>
    /// Tier prices filtered by customer and store, and the unfiltered list by product id, are
    /// separate calls. An override of one does not alter the other.
    /// </summary>
    public virtual Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store)
    {
        return _inner.GetTierPricesAsync(product, customer, store);
    }

    public virtual Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId)
    {
        return _inner.GetTierPricesByProductAsync(productId);
    }

    public virtual Task DeleteTierPriceAsync(TierPrice tierPrice)
    {
        return _inner.DeleteTierPriceAsync(tierPrice);
    }

    public virtual Task<TierPrice> GetTierPriceByIdAsync(int tierPriceId)
    {
        return _inner.GetTierPriceByIdAsync(tierPriceId);
    }

    public virtual Task InsertTierPriceAsync(TierPrice tierPrice)
    {
        return _inner.InsertTierPriceAsync(tierPrice);
    }

    public virtual Task UpdateTierPriceAsync(TierPrice tierPrice)
    {
        return _inner.UpdateTierPriceAsync(tierPrice);
    }

    /// <summary>
    /// The preferred tier price is forwarded directly and is not derived here from
    /// GetTierPricesAsync, so overriding that method does not change this result.
    /// </summary>
    public virtual Task<TierPrice> GetPreferredTierPriceAsync(Product product, Customer customer, Store store, int quantity)
    {
        return _inner.GetPreferredTierPriceAsync(product, customer, store, quantity);
    }

    public virtual Task DeleteProductPictureAsync(ProductPicture productPicture)
    {
        return _inner.DeleteProductPictureAsync(productPicture);
    }

    /// <summary>
    /// Picture members forward to the inner service one to one. Insert, update and delete are not
    /// routed through each other.
    /// </summary>
    public virtual Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId)
    {
        return _inner.GetProductPicturesByProductIdAsync(productId);
    }

    public virtual Task<ProductPicture> GetProductPictureByIdAsync(int productPictureId)
    {
        return _inner.GetProductPictureByIdAsync(productPictureId);
    }

    public virtual Task InsertProductPictureAsync(ProductPicture productPicture)
    {
        return _inner.InsertProductPictureAsync(productPicture);
    }

    public virtual Task UpdateProductPictureAsync(ProductPicture productPicture)
    {
        return _inner.UpdateProductPictureAsync(productPicture);
    }

    /// <summary>
    /// The dictionary from the inner service is returned as is. Its keys and arrays come entirely
    /// from that service's handling of productsIds.
    /// </summary>
    public virtual Task<IDictionary<int, int[]>> GetProductsImagesIdsAsync(int[] productsIds)
    {
        return _inner.GetProductsImagesIdsAsync(productsIds);
    }

    /// <summary>
    /// A null discountId is forwarded as null. Paging defaults again request everything in a single
    /// page.
    /// </summary>
    public virtual Task<IPagedList<Product>> GetProductsWithAppliedDiscountAsync(int? discountId = null, bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return _inner.GetProductsWithAppliedDiscountAsync(discountId, showHidden, pageIndex, pageSize);
    }

    public virtual Task DeleteProductVideoAsync(ProductVideo productVideo)
    {
        return _inner.DeleteProductVideoAsync(productVideo);
    }

    /// <summary>
    /// Video members mirror the picture members and forward the same way.
    /// </summary>
    public virtual Task<IList<ProductVideo>> GetProductVideosByProductIdAsync(int productId)
    {
        return _inner.GetProductVideosByProductIdAsync(productId);
    }

    public virtual Task<ProductVideo> GetProductVideoByIdAsync(int productVideoId)
    {
        return _inner.GetProductVideoByIdAsync(productVideoId);
    }

    public virtual Task InsertProductVideoAsync(ProductVideo productVideo)
    {
        return _inner.InsertProductVideoAsync(productVideo);
    }

    public virtual Task UpdateProductVideoAsync(ProductVideo productVideo)
    {
        return _inner.UpdateProductVideoAsync(productVideo);
    }

    /// <summary>
    /// Warehouse inventory records are read and written only through these forwarding calls.
    /// Overriding AdjustInventoryAsync does not change them.
    /// </summary>
    public virtual Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId)
    {
        return _inner.GetAllProductWarehouseInventoryRecordsAsync(productId);
    }

    public virtual Task DeleteProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        return _inner.DeleteProductWarehouseInventoryAsync(pwi);
    }

    public virtual Task InsertProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        return _inner.InsertProductWarehouseInventoryAsync(pwi);
    }

    public virtual Task UpdateProductWarehouseInventoryAsync(ProductWarehouseInventory pwi)
    {
        return _inner.UpdateProductWarehouseInventoryAsync(pwi);
    }

    /// <summary>
    /// combinationId here is a nullable int, while GetStockQuantityHistoryAsync takes a plain int
    /// that defaults to 0. Each value is forwarded in its own form.
    /// </summary>
    public virtual Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity, int warehouseId = 0, string message = "", int? combinationId = null)
    {
        return _inner.AddStockQuantityHistoryEntryAsync(product, quantityAdjustment, stockQuantity, warehouseId, message, combinationId);
    }

    public virtual Task<IPagedList<StockQuantityHistory>> GetStockQuantityHistoryAsync(Product product, int warehouseId = 0, int combinationId = 0, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return _inner.GetStockQuantityHistoryAsync(product, warehouseId, combinationId, pageIndex, pageSize);
    }

    /// <summary>
    /// Clearing discount mappings goes straight to the inner service and does not call
    /// DeleteDiscountProductMappingAsync, so an override of that delete is not reached from here.
    /// </summary>
    public virtual Task ClearDiscountProductMappingAsync(Discount discount)
    {
        return _inner.ClearDiscountProductMappingAsync(discount);
    }

    public virtual Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId)
    {
        return _inner.GetAllDiscountsAppliedToProductAsync(productId);
    }

    public virtual Task<DiscountProductMapping> GetDiscountAppliedToProductAsync(int productId, int discountId)
    {
        return _inner.GetDiscountAppliedToProductAsync(productId, discountId);
    }

    public virtual Task InsertDiscountProductMappingAsync(DiscountProductMapping discountProductMapping)
    {
        return _inner.InsertDiscountProductMappingAsync(discountProductMapping);
    }

    public virtual Task DeleteDiscountProductMappingAsync(DiscountProductMapping discountProductMapping)
    {
        return _inner.DeleteDiscountProductMappingAsync(discountProductMapping);
    }

    /// <summary>
    /// productPrice and totalWeight are nullable and forwarded as given. The nullable decimal
    /// result is returned unchanged.
    /// </summary>
    public virtual Task<decimal?> GetBaseProductPriceAsync(Product product, decimal? productPrice, decimal? totalWeight = null)
    {
        return _inner.GetBaseProductPriceAsync(product, productPrice, totalWeight);
    }

    /// <summary>
    /// The 3D object members at the end follow the same one-to-one forwarding, and the get, insert,
    /// update and delete calls never call one another.
    /// </summary>
    public virtual Task<Product3dObject> GetProduct3dObjectAsync(Product product)
    {
        return _inner.GetProduct3dObjectAsync(product);
    }

    public virtual Task DeleteProduct3dObjectAsync(Product3dObject product3dObject)
    {
        return _inner.DeleteProduct3dObjectAsync(product3dObject);
    }

    public virtual Task InsertProduct3dObjectAsync(Product3dObject product3dObject)
    {
        return _inner.InsertProduct3dObjectAsync(product3dObject);
    }

    public virtual Task UpdateProduct3dObjectAsync(Product3dObject product3dObject)
    {
        return _inner.UpdateProduct3dObjectAsync(product3dObject);
    }
}
