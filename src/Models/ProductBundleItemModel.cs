/*
 * Holds one component row of a bundle for an admin grid, with the entity Id inherited from
 * BaseNopEntityModel.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models;

/// <summary>
/// Represents a product bundle item model
/// </summary>
public record ProductBundleItemModel : BaseNopEntityModel
{
    #region Properties

    public int ComponentProductId { get; set; }

    public string ProductName { get; set; }

    public string Sku { get; set; }

    public int Quantity { get; set; }

    public int DisplayOrder { get; set; }

    /// <summary>
    /// Stock, EnoughFor and Price are strings, so any number formatting happens before they are
    /// set.
    /// </summary>
    public string Stock { get; set; }
        public string EnoughFor { get; set; }

        public string Price { get; set; }
        public string Notes { get; set; }


        #endregion
}
