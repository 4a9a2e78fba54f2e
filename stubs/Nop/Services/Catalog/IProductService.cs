// Stand-in of the host's product service contract, declared with every member the plug-in's
// ProductServiceDecoratorBase forwards.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Catalog;

public partial interface IProductService
{
    Task DeleteProductAsync(Product product);

    Task DeleteProductsAsync(IList<Product> products);

    Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync();

    Task<IList<Product>> GetCategoryFeaturedProductsAsync(int categoryId, int storeId = 0);

    Task<IList<Product>> GetManufacturerFeaturedProductsAsync(int manufacturerId, int storeId = 0);

    Task<IPagedList<Product>> GetProductsMarkedAsNewAsync(int storeId = 0, int pageIndex = 0, int pageSize = 2147483647);

    Task<Product> GetProductByIdAsync(int productId);

    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);

    Task InsertProductAsync(Product product);

    Task InsertProductsAsync(IList<Product> products);

    Task UpdateProductAsync(Product product);

    Task UpdateProductsAsync(IList<Product> products);

    Task<int> GetNumberOfProductsInCategoryAsync(IList<int> categoryIds = null, int storeId = 0);

    Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = 2147483647, IList<int> categoryIds = null, IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null, bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, decimal? priceMin = null, decimal? priceMax = null, int productTagId = 0, string keywords = null, bool searchDescriptions = false, bool searchManufacturerPartNumber = true, bool searchSku = true, bool searchProductTags = false, int languageId = 0, IList<SpecificationAttributeOption> filteredSpecOptions = null, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false, bool? overridePublished = null);

    Task<IPagedList<Product>> GetProductsByProductAttributeIdAsync(int productAttributeId, int pageIndex = 0, int pageSize = 2147483647);

    Task<IList<Product>> GetAssociatedProductsAsync(int parentGroupedProductId, int storeId = 0, int vendorId = 0, bool showHidden = false);

    Task<IPagedList<Product>> GetLowStockProductsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = 2147483647, bool getOnlyTotalCount = false);

    Task<IPagedList<ProductAttributeCombination>> GetLowStockProductCombinationsAsync(int? vendorId = null, bool? loadPublishedOnly = true, int pageIndex = 0, int pageSize = 2147483647, bool getOnlyTotalCount = false);

    Task<Product> GetProductBySkuAsync(string sku);

    Task<IList<Product>> GetProductsBySkuAsync(string[] skuArray, int vendorId = 0);

    Task<int> GetNumberOfProductsByVendorIdAsync(int vendorId);

    int[] ParseRequiredProductIds(Product product);

    bool ProductIsAvailable(Product product, DateTime? dateTime = null);

    int[] ParseAllowedQuantities(Product product);

    Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);

    int GetRentalPeriods(Product product, DateTime startDate, DateTime endDate);

    Task<string> FormatStockMessageAsync(Product product, string attributesXml);

    Task<string> FormatSkuAsync(Product product, string attributesXml = null);

    Task<string> FormatMpnAsync(Product product, string attributesXml = null);

    Task<string> FormatGtinAsync(Product product, string attributesXml = null);

    string FormatRentalDate(Product product, DateTime date);

    Task<bool> HasAnyDownloadableProductAsync(int[] productIds);

    Task<bool> HasAnyGiftCardProductAsync(int[] productIds);

    Task<bool> HasAnyRecurringProductAsync(int[] productIds);

    Task<string[]> GetNotExistingProductsAsync(string[] productSku);

    Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");

    Task BookReservedInventoryAsync(Product product, int warehouseId, int quantity, string message = "");

    Task<int> ReverseBookedInventoryAsync(Product product, ShipmentItem shipmentItem, string message = "");

    Task DeleteRelatedProductAsync(RelatedProduct relatedProduct);

    Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false);

    Task<RelatedProduct> GetRelatedProductByIdAsync(int relatedProductId);

    Task InsertRelatedProductAsync(RelatedProduct relatedProduct);

    Task UpdateRelatedProductAsync(RelatedProduct relatedProduct);

    RelatedProduct FindRelatedProduct(IList<RelatedProduct> source, int productId1, int productId2);

    Task DeleteCrossSellProductAsync(CrossSellProduct crossSellProduct);

    Task<IList<CrossSellProduct>> GetCrossSellProductsByProductId1Async(int productId1, bool showHidden = false);

    Task<CrossSellProduct> GetCrossSellProductByIdAsync(int crossSellProductId);

    Task InsertCrossSellProductAsync(CrossSellProduct crossSellProduct);

    Task<IList<Product>> GetCrossSellProductsByShoppingCartAsync(IList<ShoppingCartItem> cart, int numberOfProducts);

    CrossSellProduct FindCrossSellProduct(IList<CrossSellProduct> source, int productId1, int productId2);

    Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store);

    Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId);

    Task DeleteTierPriceAsync(TierPrice tierPrice);

    Task<TierPrice> GetTierPriceByIdAsync(int tierPriceId);

    Task InsertTierPriceAsync(TierPrice tierPrice);

    Task UpdateTierPriceAsync(TierPrice tierPrice);

    Task<TierPrice> GetPreferredTierPriceAsync(Product product, Customer customer, Store store, int quantity);

    Task DeleteProductPictureAsync(ProductPicture productPicture);

    Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId);

    Task<ProductPicture> GetProductPictureByIdAsync(int productPictureId);

    Task InsertProductPictureAsync(ProductPicture productPicture);

    Task UpdateProductPictureAsync(ProductPicture productPicture);

    Task<IDictionary<int, int[]>> GetProductsImagesIdsAsync(int[] productsIds);

    Task<IPagedList<Product>> GetProductsWithAppliedDiscountAsync(int? discountId = null, bool showHidden = false, int pageIndex = 0, int pageSize = 2147483647);

    Task DeleteProductVideoAsync(ProductVideo productVideo);

    Task<IList<ProductVideo>> GetProductVideosByProductIdAsync(int productId);

    Task<ProductVideo> GetProductVideoByIdAsync(int productVideoId);

    Task InsertProductVideoAsync(ProductVideo productVideo);

    Task UpdateProductVideoAsync(ProductVideo productVideo);

    Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId);

    Task DeleteProductWarehouseInventoryAsync(ProductWarehouseInventory pwi);

    Task InsertProductWarehouseInventoryAsync(ProductWarehouseInventory pwi);

    Task UpdateProductWarehouseInventoryAsync(ProductWarehouseInventory pwi);

    Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity, int warehouseId = 0, string message = "", int? combinationId = null);

    Task<IPagedList<StockQuantityHistory>> GetStockQuantityHistoryAsync(Product product, int warehouseId = 0, int combinationId = 0, int pageIndex = 0, int pageSize = 2147483647);

    Task ClearDiscountProductMappingAsync(Discount discount);

    Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId);

    Task<DiscountProductMapping> GetDiscountAppliedToProductAsync(int productId, int discountId);

    Task InsertDiscountProductMappingAsync(DiscountProductMapping discountProductMapping);

    Task DeleteDiscountProductMappingAsync(DiscountProductMapping discountProductMapping);

    Task<decimal?> GetBaseProductPriceAsync(Product product, decimal? productPrice, decimal? totalWeight = null);

    Task<Product3dObject> GetProduct3dObjectAsync(Product product);

    Task DeleteProduct3dObjectAsync(Product3dObject product3dObject);

    Task InsertProduct3dObjectAsync(Product3dObject product3dObject);

    Task UpdateProduct3dObjectAsync(Product3dObject product3dObject);
}
