// The example host standing in for the shop: the admin product pages, whose actions raise what the
// plug-in listens to (product updated or deleted, warehouse stock changed); the edit page renders the
// admin product widget zone.
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework;

namespace Host.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
public class ProductController : Controller
{
    private readonly INotificationService _notificationService;
    private readonly IProductService _productService;
    private readonly IRepository<Product> _productRepository;

    public ProductController(INotificationService notificationService,
        IProductService productService,
        IRepository<Product> productRepository)
    {
        _notificationService = notificationService;
        _productService = productService;
        _productRepository = productRepository;
    }

    /// <summary>GET /Admin/Product/List</summary>
    public async Task<IActionResult> List()
    {
        // Every product is loaded and rendered in one page here. The nopCommerce admin product
        // list instead fills its grid from a separate paged search request.
        var products = await _productRepository.GetAllAsync(query => query.OrderBy(product => product.Id));

        return View(products);
    }

    /// <summary>GET /Admin/Product/Edit/{id}</summary>
    public async Task<IActionResult> Edit(int id)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null)
            return NotFound();

        return View(new AdminProductEditPageModel
        {
            Product = product,
            WarehouseInventory = await _productService.GetAllProductWarehouseInventoryRecordsAsync(id),
            WidgetModel = new ProductModel { Id = product.Id, Name = product.Name, Sku = product.Sku, Published = product.Published }
        });
    }

    /// <summary>POST /Admin/Product/Edit/{id}: updates the product through IProductService.UpdateProductAsync.</summary>
    [HttpPost]
    public async Task<IActionResult> Edit(int id, ProductEditForm form)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null)
            return NotFound();

        product.Name = form.Name ?? string.Empty;
        product.Sku = form.Sku;
        product.Price = form.Price;
        product.StockQuantity = form.StockQuantity;
        product.ManageInventoryMethodId = form.ManageInventoryMethodId;
        product.Published = form.Published;
        product.Deleted = form.Deleted;
        product.UpdatedOnUtc = DateTime.UtcNow;
        // The form fields are copied and saved, and nothing else happens. The nopCommerce admin
        // product edit also adds a stock quantity history entry when the stock changes, but this
        // stub records none.
        await _productService.UpdateProductAsync(product);

        _notificationService.SuccessNotification($"Product #{id} was updated.");

        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>POST /Admin/Product/Delete/{id}: deletes the product through IProductService.DeleteProductAsync.</summary>
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null)
            return NotFound();

        await _productService.DeleteProductAsync(product);
        _notificationService.SuccessNotification($"Product #{id} was deleted.");

        return RedirectToAction(nameof(List));
    }

    /// <summary>
    /// POST /Admin/Product/SetWarehouseStock/{id} (warehouseId, stockQuantity, reservedQuantity, delete):
    /// inserts, updates or deletes the product's stock row of the warehouse through IProductService.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> SetWarehouseStock(int id, int warehouseId, int stockQuantity, int reservedQuantity, bool delete)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null)
            return NotFound();

        var row = (await _productService.GetAllProductWarehouseInventoryRecordsAsync(id))
            .FirstOrDefault(item => item.WarehouseId == warehouseId);

        if (delete)
        {
            if (row != null)
            {
                await _productService.DeleteProductWarehouseInventoryAsync(row);
                _notificationService.SuccessNotification($"The stock row of warehouse {warehouseId} was deleted.");
            }
        }
        else if (row != null)
        {
            row.StockQuantity = stockQuantity;
            row.ReservedQuantity = reservedQuantity;
            await _productService.UpdateProductWarehouseInventoryAsync(row);
            _notificationService.SuccessNotification($"The stock row of warehouse {warehouseId} was updated.");
        }
        else
        {
            await _productService.InsertProductWarehouseInventoryAsync(new ProductWarehouseInventory
            {
                ProductId = id,
                WarehouseId = warehouseId,
                StockQuantity = stockQuantity,
                ReservedQuantity = reservedQuantity
            });
            _notificationService.SuccessNotification($"The stock row of warehouse {warehouseId} was added.");
        }

        return RedirectToAction(nameof(Edit), new { id });
    }
}
