/*
 * Carries the add-on's settings between the admin configuration page and its controller as a
 * record derived from BaseNopModel, so two instances compare by value. Each editable setting has a
 * NopResourceDisplayName key, and the localized text stored under that key becomes the field's
 * label. The properties without that attribute hold status and lookup values that are shown next
 * to the form. The three list properties supply the dropdown choices. The constructor only creates
 * those lists; the code here never fills them or sets the status values.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

/// <summary>
/// Represents a configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    public ConfigurationModel()
    {
        // The lists start out empty instead of null, so a view can enumerate them before anything
        // fills them.
        AvailablePriceModes = new List<SelectListItem>();
        AvailableWidgetZones = new List<SelectListItem>();
        AvailableSpecificationAttributes = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// This is an int, not an enum, so it can take a dropdown's selected value directly once
    /// binding converts that value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.DefaultPriceModeId")]
    public int DefaultPriceModeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.DefaultDiscountPercent")]
    public decimal DefaultDiscountPercent { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.DefaultSetOldPriceToSum")]
    public bool DefaultSetOldPriceToSum { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.MultipackNamePattern")]
    public string MultipackNamePattern { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.MultipackSkuPattern")]
    public string MultipackSkuPattern { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.ShowContentsOnProductPage")]
    public bool ShowContentsOnProductPage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.ProductPageWidgetZone")]
    public string ProductPageWidgetZone { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.ContentsPictureSize")]
    public int ContentsPictureSize { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.ShowSavings")]
    public bool ShowSavings { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.AddContentsToOrderItems")]
    public bool AddContentsToOrderItems { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.NumberOfItemsSpecificationAttributeId")]
    public int NumberOfItemsSpecificationAttributeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ProductBundles.Settings.SerialNumber")]
    public string SerialNumber { get; set; }

    /// <summary>
    /// From here down, no property has a display-name key, so none of them gets a label from the
    /// resources.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>
    /// This is kept as text and shown as given; it is not parsed as a date.
    /// </summary>
    public string TrialPeriodEnd { get; set; }

    public bool IsDecoratorActive { get; set; }

    public int BundlesCount { get; set; }

    public string NumberOfItemsAttributeName { get; set; }

    /// <summary>
    /// Each SelectListItem holds its value as a string. Binding converts the selected value to the
    /// type of the setting it fills.
    /// </summary>
    public IList<SelectListItem> AvailablePriceModes { get; set; }

    public IList<SelectListItem> AvailableWidgetZones { get; set; }

    public IList<SelectListItem> AvailableSpecificationAttributes { get; set; }

    #endregion
}
