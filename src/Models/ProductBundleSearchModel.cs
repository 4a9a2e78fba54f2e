/*
 * Holds the name and SKU filters for the bundle list, with paging inherited from BaseSearchModel,
 * plus two flags, IsLicenseValid and CanEdit, that have no display resource key.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

public record ProductBundleSearchModel : BaseSearchModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.List.SearchName")]
    public string SearchName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.List.SearchSku")]
    public string SearchSku { get; set; }

    public bool IsLicenseValid { get; set; }

    public bool CanEdit { get; set; }

    #endregion
}
