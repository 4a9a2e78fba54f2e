// Stand-in of the host's smaller catalog entities that IProductService takes or returns.
namespace Nop.Core.Domain.Catalog;

public partial class TierPrice : BaseEntity
{
    /// <summary>
    /// The host's tier price also has a customer role and start and end dates; this stub has none
    /// of them.
    /// </summary>
    public int ProductId { get; set; }

    public int StoreId { get; set; }

    public int Quantity { get; set; }

    public decimal Price { get; set; }
}

public partial class ProductPicture : BaseEntity
{
    public int ProductId { get; set; }

    public int PictureId { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class RelatedProduct : BaseEntity
{
    public int ProductId1 { get; set; }

    public int ProductId2 { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class CrossSellProduct : BaseEntity
{
    public int ProductId1 { get; set; }

    public int ProductId2 { get; set; }
}

public partial class ProductVideo : BaseEntity
{
    public int ProductId { get; set; }

    public int VideoId { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class Product3dObject : BaseEntity
{
    public int ProductId { get; set; }
}

public partial class BackInStockSubscription : BaseEntity
{
    public int ProductId { get; set; }

    public int CustomerId { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
