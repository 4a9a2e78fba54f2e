// The example host standing in for the shop: the shop product page, with the widget zones of the
// active widget plug-ins and a form that places an order for the product.
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Messages;
using Nop.Web.Models.Catalog;

namespace Host.Controllers;

public class ProductController : Controller
{
    private readonly INotificationService _notificationService;
    private readonly IProductService _productService;
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IWorkContext _workContext;
    private readonly WidgetZones _widgetZones;

    public ProductController(INotificationService notificationService,
        IProductService productService,
        IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IWorkContext workContext,
        WidgetZones widgetZones)
    {
        _notificationService = notificationService;
        _productService = productService;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _workContext = workContext;
        _widgetZones = widgetZones;
    }

    /// <summary>GET /Product/Details/{id}</summary>
    public async Task<IActionResult> Details(int id)
    {
        var product = await _productService.GetProductByIdAsync(id);
        // Only deletion hides the product here, while nopCommerce also checks publishing, access
        // rights and store mapping.
        if (product == null || product.Deleted)
            return NotFound();

        return View(new ShopProductPageModel
        {
            Product = product,
            DetailsModel = new ProductDetailsModel { Id = product.Id, Name = product.Name, Sku = product.Sku },
            WidgetZones = await _widgetZones.GetActiveZonesAsync()
        });
    }

    /// <summary>
    /// POST /Product/PlaceOrder/{id} (quantity): inserts the order and its item through the repositories,
    /// then takes the quantity from the stock through IProductService.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> PlaceOrder(int id, int quantity)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null || product.Deleted)
            return NotFound();

        if (quantity < 1)
        {
            _notificationService.ErrorNotification("The quantity must be at least 1.");
            return RedirectToAction(nameof(Details), new { id });
        }

        var customer = await _workContext.GetCurrentCustomerAsync();
        var language = await _workContext.GetWorkingLanguageAsync();
        // Unlike nopCommerce, which places orders through its order processing from the shopping
        // cart with tax, discounts and shipping, this stub inserts the order directly with the
        // total as price times quantity, so 2 at 10.00 gives 20.00.
        var order = new Order
        {
            CustomerId = customer?.Id ?? 0,
            CustomerLanguageId = language?.Id ?? 0,
            OrderTotal = product.Price * quantity,
            CreatedOnUtc = DateTime.UtcNow
        };
        await _orderRepository.InsertAsync(order);

        var orderItem = new OrderItem
        {
            OrderId = order.Id,
            ProductId = product.Id,
            Quantity = quantity,
            UnitPriceExclTax = product.Price,
            PriceExclTax = product.Price * quantity,
            AttributesXml = string.Empty,
            AttributeDescription = string.Empty
        };
        await _orderItemRepository.InsertAsync(orderItem);

        await _productService.AdjustInventoryAsync(product, -quantity, orderItem.AttributesXml,
            $"The stock quantity has been reduced by placing order #{order.Id}");

        _notificationService.SuccessNotification($"Order #{order.Id} was placed.");

        return RedirectToAction("Details", "Order", new { id = order.Id });
    }
}
