// Stand-in of the host's shipment item entity (only named by IProductService signatures).
namespace Nop.Core.Domain.Shipping;

public partial class ShipmentItem : BaseEntity
{
    public int ShipmentId { get; set; }

    public int OrderItemId { get; set; }

    public int Quantity { get; set; }

    public int WarehouseId { get; set; }
}
