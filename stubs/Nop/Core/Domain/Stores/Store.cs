// Stand-in of the host's store entity (only named by IProductService signatures).
namespace Nop.Core.Domain.Stores;

public partial class Store : BaseEntity
{
    public string Name { get; set; }
}
