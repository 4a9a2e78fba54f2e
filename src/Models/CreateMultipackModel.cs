/*
 * Carries the form data for creating a multipack from a product: quantity, name, SKU, price mode
 * and discount percent. Display labels come from the nopCommerce locale resource keys on the
 * attributes. The constructor sets AvailablePriceModes to an empty list, so it is not null after
 * construction.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

/// <summary>
/// Represents a create multipack model
/// </summary>
public record CreateMultipackModel : BaseNopModel
{
    #region Ctor

    public CreateMultipackModel()
    {
        // The list starts empty and must be filled before rendering if any price mode is to be
        // offered for selection.
        AvailablePriceModes = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    public int ProductId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Multipack.Fields.Quantity")]
    public int Quantity { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Multipack.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Multipack.Fields.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Multipack.Fields.PriceModeId")]
    public int PriceModeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Multipack.Fields.DiscountPercent")]
    public decimal DiscountPercent { get; set; }

    /// <summary>
    /// SourceName and SourceSku have no display resource key, unlike the editable fields above
    /// them.
    /// </summary>
    public string SourceName { get; set; }

    public string SourceSku { get; set; }

    public string NamePattern { get; set; }

    public string SkuPattern { get; set; }

    public string Description { get; set; }

    public IList<SelectListItem> AvailablePriceModes { get; set; }

    #endregion
}
