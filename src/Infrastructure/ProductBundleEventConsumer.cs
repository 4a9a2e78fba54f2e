using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.ProductBundles.Infrastructure
{
    /// <summary>
    /// Event consumer that cleans up and rebuilds bundles when products, inventory or order items change.
    /// </summary>
    public class ProductBundleEventConsumer :
        IConsumer<EntityUpdatedEvent<Product>>,
        IConsumer<EntityDeletedEvent<Product>>,
        IConsumer<EntityInsertedEvent<ProductWarehouseInventory>>,
        IConsumer<EntityUpdatedEvent<ProductWarehouseInventory>>,
        IConsumer<EntityDeletedEvent<ProductWarehouseInventory>>,
        IConsumer<EntityInsertedEvent<OrderItem>>
    {
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        private readonly IProductBundleService _productBundleService;
        private readonly IProductService _productService;
        private readonly ProductBundlesSettings _settings;
        private readonly TestDataPlugin _vsn;// Used to obtain the license status.

        public ProductBundleEventConsumer(
            ZENDATRALogger zendatraLogger,
            ILogger logger,
            IOrderService orderService,
            IProductBundleService bundleService,
            IProductService productService,
            ProductBundlesSettings settings,
            TestDataPlugin vsn)
        {
            _zendatraLogger = zendatraLogger;
            _logger = logger;
            _orderService = orderService;
            _productBundleService = bundleService;
            _productService = productService;
            _settings = settings;
            _vsn = vsn;

        }

        /// <summary>
        /// When a product is updated, recalculate the bundles that depend on it.
        /// </summary>
        public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
        {
            if (eventMessage?.Entity == null)
                return;

            await HandleInventoryChangedAsync(eventMessage.Entity.Id, eventMessage.Entity);
        }

        /// <summary>
        /// When a product is deleted, its bundle is removed and the bundles using it are recalculated.
        /// </summary>
        public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
        {
            if (eventMessage?.Entity == null || !_settings.Enabled)
                return;


            var product = eventMessage.Entity;

            // 1. If this product was the parent of a bundle, delete that bundle.
            var bundle = await _productBundleService.GetBundleByProductIdAsync(product.Id);

            if (bundle != null)
            {
                await _productBundleService.DeleteBundleAsync(bundle);
                await LogMessageAsync(
                    $"Bundle {product.Id} deleted bundle #{bundle.Id} as the product was deleted.");
            }

            // 2. If this product was a component of other bundles, rebuild those bundles.
            var bundles = await _productBundleService.GetBundlesByComponentIdAsync(product.Id);

            if (!bundles.Any())
                return;

            await _productBundleService.RecalculateByProductIdsAsync(new[] { product.Id });

            var affectedBundles = await _productService.GetProductsByIdsAsync(bundles.Select(item => item.ProductId).ToArray());
            var affectedBundleNames = string.Join(", ", affectedBundles.Select(bundleProduct =>
            {
                return string.IsNullOrEmpty(bundleProduct.Sku)
                    ? "ID: " + bundleProduct.Id
                    : bundleProduct.Sku;
            }));

            await _logger.WarningAsync($"Product as component of product bundle was deleted: {product.Name} (ID: {product.Id}). Bundle products need to be removed manually by deleting bundle(s): {affectedBundleNames}");
        }

        /// <summary>
        /// When the warehouse inventory record is inserted, validate bundles that use this item as a component and recalculate if necessary.
        /// </summary>
        public async Task HandleEventAsync(EntityInsertedEvent<ProductWarehouseInventory> eventMessage)
        {
            if (eventMessage?.Entity == null)
                return;

            await HandleInventoryChangedAsync(eventMessage.Entity.ProductId);
        }

        /// <summary>
        /// When the warehouse inventory record is updated, validate bundles that use this item as a component and recalculate if necessary.
        /// </summary>
        public async Task HandleEventAsync(EntityUpdatedEvent<ProductWarehouseInventory> eventMessage)
        {
            if (eventMessage?.Entity == null)
                return;

            await HandleInventoryChangedAsync(eventMessage.Entity.ProductId);
        }

        /// <summary>
        /// When the warehouse inventory record is deleted, validate bundles that use this item as a component and recalculate if necessary.
        /// </summary>
        public async Task HandleEventAsync(EntityDeletedEvent<ProductWarehouseInventory> eventMessage)
        {
            if (eventMessage?.Entity == null)
                return;

            await HandleInventoryChangedAsync(eventMessage.Entity.ProductId);
        }

        /// <summary>
        /// When an order item is inserted, add the bundle contents to its attribute description.
        /// </summary>
        public async Task HandleEventAsync(EntityInsertedEvent<OrderItem> eventMessage)
        {
            var orderItem = eventMessage?.Entity;
            if (orderItem == null)
                return;

            if (!_settings.Enabled || !_settings.AddContentsToOrderItems)
                return;

            var bundle = await _productBundleService.GetBundleByProductIdAsync(orderItem.ProductId);
            if (bundle == null)
                return;

            // Skip contents injection entirely if license is expired or the trial
            // is over. The order proceeds normally without bundle contents annotation.
            {
                try
                {
                    var status = await _vsn.GetLicenseStatusAsync();
                    if (status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    try { await _logger.ErrorAsync(ex.Message, ex); } catch { }
                    return;
                }
            }

            // Resolve the per-order language for content template
            var order = await _orderService.GetOrderByIdAsync(orderItem.OrderId);
            var contentsText = await _productBundleService.FormatContentsAsync(bundle, order?.CustomerLanguageId ?? 0);

            if (string.IsNullOrEmpty(contentsText))
                return;

            // Avoid duplicate append if somehow this runs twice (e.g. retry)
            if (orderItem.AttributeDescription?.Contains(contentsText) == true)
                return;

            orderItem.AttributeDescription = string.IsNullOrEmpty(orderItem.AttributeDescription)
                ? contentsText
                : orderItem.AttributeDescription + "<br />" + contentsText;

            await _orderService.UpdateOrderItemAsync(orderItem);
        }


        /// <summary>
        /// Recalculates bundle data when something modifies a product or inventory that the bundle depends on.
        /// Used by the product update and ProductWarehouseInventory event handlers.
        /// </summary>
        /// <param name="productId">The product Id.</param>
        /// <param name="updatedInstance">Updated instance of product when event is triggered from update process.</param>
        private async Task HandleInventoryChangedAsync(int productId, Product updatedInstance = null)
        {
            if (!_settings.Enabled)
                return;

            // Only proceed if this product is a bundle parent or bundle component.
            if (!await _productBundleService.IsBundleOrComponentAsync(productId))
                return;

            // If this product is currently being written by the recalculation
            // context, skip it.
            var ctx = BundleRecalculationContext.Current;
            if (ctx != null && ctx.IsWriting(productId))
                return;

            // If we're inside a deferring recalculation context, collect the
            // affected product instead of recalculating inline.
            if (ctx != null && ctx.IsDeferring)
            {
                ctx.AddAffected(productId);
                return;
            }

            await _productBundleService.RecalculateByProductIdsAsync(new[] { productId }, updatedInstance);
        }



        /// <summary>
        /// Writes debug information
        /// </summary>
        private async Task LogMessageAsync(string message)
        {
            if (_settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }
    }
}
