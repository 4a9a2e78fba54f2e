// Stand-in of the host's discount entities (only named by IProductService signatures).
namespace Nop.Core.Domain.Discounts;

public partial class Discount : BaseEntity
{
    public string Name { get; set; }
}

public partial class DiscountProductMapping : BaseEntity
{
    public int DiscountId { get; set; }

    public int EntityId { get; set; }
}
