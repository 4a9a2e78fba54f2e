// Stand-in of the host's product entity: one row of the Product table.
namespace Nop.Core.Domain.Catalog;

public partial class Product : BaseEntity, ILocalizedEntity
{
    public int ProductTypeId { get; set; }

    public string Name { get; set; }

    public string ShortDescription { get; set; }

    public string AdminComment { get; set; }

    public string Sku { get; set; }

    public string Gtin { get; set; }

    public int VendorId { get; set; }

    public bool VisibleIndividually { get; set; }

    public bool IsGiftCard { get; set; }

    public bool IsDownload { get; set; }

    public bool IsRecurring { get; set; }

    public bool IsRental { get; set; }

    public int ManageInventoryMethodId { get; set; }

    public bool UseMultipleWarehouses { get; set; }

    public int WarehouseId { get; set; }

    public int StockQuantity { get; set; }

    public int MinStockQuantity { get; set; }

    public int LowStockActivityId { get; set; }

    public int NotifyAdminForQuantityBelow { get; set; }

    public int BackorderModeId { get; set; }

    public bool AllowBackInStockSubscriptions { get; set; }

    public int OrderMinimumQuantity { get; set; }

    public string AllowedQuantities { get; set; }

    public bool DisableBuyButton { get; set; }

    public bool DisableWishlistButton { get; set; }

    public decimal Price { get; set; }

    public decimal OldPrice { get; set; }

    public decimal ProductCost { get; set; }

    public decimal Weight { get; set; }

    public DateTime? AvailableStartDateTimeUtc { get; set; }

    public DateTime? AvailableEndDateTimeUtc { get; set; }

    public bool Published { get; set; }

    public bool Deleted { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }

    public ProductType ProductType
    {
        get => (ProductType)ProductTypeId;
        set => ProductTypeId = (int)value;
    }

    public ManageInventoryMethod ManageInventoryMethod
    {
        get => (ManageInventoryMethod)ManageInventoryMethodId;
        set => ManageInventoryMethodId = (int)value;
    }

    public LowStockActivity LowStockActivity
    {
        get => (LowStockActivity)LowStockActivityId;
        set => LowStockActivityId = (int)value;
    }

    public BackorderMode BackorderMode
    {
        get => (BackorderMode)BackorderModeId;
        set => BackorderModeId = (int)value;
    }
}

public enum ProductType
{
    SimpleProduct = 5,
    GroupedProduct = 10
}

public enum ManageInventoryMethod
{
    DontManageStock = 0,
    ManageStock = 1,
    ManageStockByAttributes = 2
}

public enum LowStockActivity
{
    Nothing = 0,
    DisableBuyButton = 1,
    Unpublish = 2
}

/// <summary>
/// There are only two modes here; nopCommerce also has AllowQtyBelow0AndNotifyCustomer = 2, which
/// stays unnamed here when cast from BackorderModeId.
/// </summary>
public enum BackorderMode
{
    NoBackorders = 0,
    AllowQtyBelow0 = 1
}

/// <summary>
/// There is only Position here; nopCommerce also defines sortings by name, price and creation date.
/// </summary>
public enum ProductSortingEnum
{
    Position = 0
}
