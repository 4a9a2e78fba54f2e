// Stand-in of the host's order entities: an order, its items, and a shopping cart item.
namespace Nop.Core.Domain.Orders;

public partial class Order : BaseEntity
{
    public int CustomerId { get; set; }

    public int CustomerLanguageId { get; set; }

    public decimal OrderTotal { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}

public partial class OrderItem : BaseEntity
{
    public int OrderId { get; set; }

    public int ProductId { get; set; }

    public int Quantity { get; set; }

    public decimal UnitPriceExclTax { get; set; }

    public decimal PriceExclTax { get; set; }

    public string AttributesXml { get; set; }

    public string AttributeDescription { get; set; }
}

public partial class ShoppingCartItem : BaseEntity
{
    /// <summary>
    /// Unlike the host's cart item, this one has no store or shopping cart type.
    /// </summary>
    public int CustomerId { get; set; }

    public int ProductId { get; set; }

    public int Quantity { get; set; }

    public string AttributesXml { get; set; }
}
