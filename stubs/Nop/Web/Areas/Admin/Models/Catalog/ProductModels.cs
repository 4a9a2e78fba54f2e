// Stand-in of the host's admin product models: a product row, and the "add related products" popup's search, list and post.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog;

public record ProductModel : BaseNopEntityModel
{
    public string Name { get; set; }

    public string Sku { get; set; }

    public bool Published { get; set; }
}

public record AddRelatedProductSearchModel : BaseSearchModel
{
    /// <summary>Part of the product name or SKU.</summary>
    public string SearchProductName { get; set; }
}

public record AddRelatedProductListModel : BasePagedListModel<ProductModel>
{
}

public record AddRelatedProductModel : BaseNopModel
{
    public int ProductId { get; set; }

    public IList<int> SelectedProductIds { get; set; } = new List<int>();
}
