// Stand-in of the host's shop product page model (passed to the page's widget zones).
using Nop.Web.Framework.Models;

namespace Nop.Web.Models.Catalog;

public record ProductDetailsModel : BaseNopEntityModel
{
    public string Name { get; set; }

    public string Sku { get; set; }
}
