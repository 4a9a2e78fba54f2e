// Stand-in of the host's stock of one product in one warehouse (used when the product has UseMultipleWarehouses).
namespace Nop.Core.Domain.Catalog;

public partial class ProductWarehouseInventory : BaseEntity
{
    public int ProductId { get; set; }

    public int WarehouseId { get; set; }

    public int StockQuantity { get; set; }

    public int ReservedQuantity { get; set; }
}
