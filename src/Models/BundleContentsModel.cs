using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ProductBundles.Models
{
    /// <summary>
    /// Represents the bundle contents and savings summary for a product page
    /// </summary>
    public record BundleContentsModel : BaseNopModel
    {
        public BundleContentsModel()
        {
            Items = new List<BundleContentsItemModel>();
        }

        /// <summary>
        /// Gets or sets the bundle product identifier
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the picture size used in this block
        /// </summary>
        public int PictureSize { get; set; }

        /// <summary>
        /// Gets or sets the contained items
        /// </summary>
        public IList<BundleContentsItemModel> Items { get; set; }

        /// <summary>
        /// Gets or sets the formatted savings text
        /// </summary>
        public string SavingsText { get; set; }
    }
}
