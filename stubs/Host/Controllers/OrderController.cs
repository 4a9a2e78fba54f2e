// The example host standing in for the shop: the order page, showing each item with its attribute description.
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Catalog;

namespace Host.Controllers;

public class OrderController : Controller
{
    private readonly IProductService _productService;
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;

    public OrderController(IProductService productService,
        IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository)
    {
        _productService = productService;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
    }

    /// <summary>GET /Order/Details/{id}</summary>
    public async Task<IActionResult> Details(int id)
    {
        var order = await _orderRepository.GetByIdAsync(id);
        // Any order is shown by its id here, while nopCommerce's order details page also requires
        // the order to belong to the current customer.
        if (order == null)
            return NotFound();

        var items = await _orderItemRepository.GetAllAsync(query =>
            query.Where(item => item.OrderId == id).OrderBy(item => item.Id));
        var products = await _productService.GetProductsByIdsAsync(items.Select(item => item.ProductId).Distinct().ToArray());

        return View(new OrderPageModel
        {
            Order = order,
            Items = items,
            Products = products.ToDictionary(product => product.Id)
        });
    }
}
