/*
 * Defines the data passed between a product bundle admin panel and its view: a panel record with
 * state flags, warnings, pricing inputs, select options, a nested item search model and a list of
 * UsedInBundleModel entries, plus a figures record of display texts with an optional stock count.
 * Neither record holds logic, so whatever builds them must fill every field.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

public record ProductBundlePanelModel : BaseNopModel
{
    /// <summary>
    /// Creates every list and the item search model up front so a view can enumerate them without
    /// null checks; Figures is not set here and stays null until assigned.
    /// </summary>
    public ProductBundlePanelModel()
    {
        Warnings = new List<string>();
        AvailablePriceModes = new List<SelectListItem>();
        UsedInBundles = new List<UsedInBundleModel>();
        ItemSearchModel = new ProductBundleItemSearchModel();
    }

    public int ProductId { get; set; }

    public bool IsBundle { get; set; }

    public int BundleId { get; set; }

    public bool PluginEnabled { get; set; }
    public bool IsDecoratorActive { get; set; }
    public bool IsLicenseValid { get; set; }
    public string LicenseMessage { get; set; }

    public bool HasEditPermission { get; set; }

    public bool CanEdit { get; set; }

    public IList<string> Warnings { get; set; }

    /// <summary>
    /// The label text comes from this locale resource key, not from the property name.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Panel.PriceModeId")]
    public int PriceModeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Panel.DiscountPercent")]
    public decimal DiscountPercent { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Panel.SetOldPriceToSum")]
    public bool SetOldPriceToSum { get; set; }

    /// <summary>
    /// Empty after construction until the caller adds the options to offer.
    /// </summary>
    public IList<SelectListItem> AvailablePriceModes { get; set; }

    public ProductBundleFiguresModel Figures { get; set; }

    public ProductBundleItemSearchModel ItemSearchModel { get; set; }

    public IList<UsedInBundleModel> UsedInBundles { get; set; }

    public bool CanCreateMultipack { get; set; }
    public string CannotCreateMultipackReason { get; set; }

    public bool CanMakeBundle { get; set; }
    public string CannotMakeBundleReason { get; set; }
}

public record ProductBundleFiguresModel : BaseNopModel
{
    public string StockText { get; set; }
    public string ComponentsSumText { get; set; }
    public string PriceText { get; set; }
    /// <summary>
    /// Nullable, so a missing count stays distinct from a stock of zero.
    /// </summary>
    public int? StockQuantity { get; set; }
}
