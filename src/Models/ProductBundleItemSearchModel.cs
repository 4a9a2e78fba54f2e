/*
 * Search criteria for bundle items, filtered by ProductId, with paging inherited from
 * BaseSearchModel.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

public record ProductBundleItemSearchModel : BaseSearchModel
{
    public int ProductId { get; set; }
}
