// The example host standing in for the shop: the models of its own pages.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Menu;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Models.Catalog;

namespace Host.Models;

/// <summary>A widget zone to render with the model handed to its widgets.</summary>
public record WidgetZoneModel(string Zone, object AdditionalData);

public class ShopProductPageModel
{
    public Product Product { get; set; }

    public ProductDetailsModel DetailsModel { get; set; }

    public IList<string> WidgetZones { get; set; } = new List<string>();
}

public class OrderPageModel
{
    public Order Order { get; set; }

    public IList<OrderItem> Items { get; set; } = new List<OrderItem>();

    public IDictionary<int, Product> Products { get; set; } = new Dictionary<int, Product>();
}

public class AdminProductEditPageModel
{
    public Product Product { get; set; }

    public IList<ProductWarehouseInventory> WarehouseInventory { get; set; } = new List<ProductWarehouseInventory>();

    public ProductModel WidgetModel { get; set; }
}

/// <summary>The fields the admin product edit form posts.</summary>
public class ProductEditForm
{
    public string Name { get; set; }

    public string Sku { get; set; }

    public decimal Price { get; set; }

    public int StockQuantity { get; set; }

    public int ManageInventoryMethodId { get; set; }

    public bool Published { get; set; }

    public bool Deleted { get; set; }
}

public class AdminHomePageModel
{
    public AdminMenuItem Menu { get; set; }

    public IList<SystemWarningModel> Warnings { get; set; } = new List<SystemWarningModel>();
}
