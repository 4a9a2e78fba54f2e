using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

/// <summary>
/// Represents a bundle that uses the product as a component
/// </summary>
public record UsedInBundleModel : BaseNopModel
{
    public int ProductId { get; set; }

    public string Name { get; set; }

    public string Sku { get; set; }

    public int Quantity { get; set; }
}
