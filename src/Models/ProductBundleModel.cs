/*
 * Carries one bundle's grid row, with stock, price and price mode held as ready-formatted strings
 * rather than numbers.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models
{
    public record ProductBundleModel : BaseNopEntityModel
    {
        /// <summary>
        /// Kept apart from the Id that the base entity model supplies.
        /// </summary>
        public int ProductId { get; set; }

        public string Name { get; set; }

        public string Sku { get; set; }

        public int ComponentsCount { get; set; }

        public string Contents { get; set; }

        public string Stock { get; set; }

        public string Price { get; set; }

        public string PriceMode { get; set; }

        public bool Published { get; set; }
    }
}
