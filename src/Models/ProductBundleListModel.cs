/*
 * Holds one page of bundle rows for a grid through the inherited paged list model.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models
{
    public record ProductBundleListModel : BasePagedListModel<ProductBundleModel>
    {
    }
}
