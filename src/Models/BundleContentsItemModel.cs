using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models
{
    /// <summary>
    /// Represents a bundle item shown on the product page
    /// </summary>
    public record BundleContentsItemModel : BaseNopModel
    {
        /// <summary>
        /// Gets or sets the child product identifier
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the child product name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the child product URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the child product picture URL
        /// </summary>
        public string PictureUrl { get; set; }

        /// <summary>
        /// Gets or sets included quantity
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets the child SKU
        /// </summary>
        public string Sku { get; set; }
    }
}
