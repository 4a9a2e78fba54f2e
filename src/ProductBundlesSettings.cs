/*
 * Holds the plugin's stored configuration, loaded and saved through the settings service.
 * InstallAsync writes defaults for every property. The task and widget routing read Enabled, and
 * UpdateAsync compares Version with the release version.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.ProductBundles;

public class ProductBundlesSettings : ISettings
{
    public bool Enabled { get; set; }

    public int DefaultPriceModeId { get; set; }

    public decimal DefaultDiscountPercent { get; set; }

    public bool DefaultSetOldPriceToSum { get; set; }

    public string MultipackNamePattern { get; set; }

    public string MultipackSkuPattern { get; set; }


    public bool ShowContentsOnProductPage { get; set; }

    public string ProductPageWidgetZone { get; set; }

    public int ContentsPictureSize { get; set; }

    public bool ShowSavings { get; set; }


    public bool AddContentsToOrderItems { get; set; }


    public int NumberOfItemsSpecificationAttributeId { get; set; }



    public bool showDebugInfo { get; set; }


    public string SerialNumber { get; set; } 



    /// <summary>
    /// Only UpdateAsync raises this, and only when the stored value is lower than the current
    /// release.
    /// </summary>
    public int Version {  get; set; }



}
