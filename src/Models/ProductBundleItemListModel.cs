using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

/// <summary>
/// Represents a list of product bundle items
/// </summary>
public record ProductBundleItemListModel : BasePagedListModel<ProductBundleItemModel>
{
}
