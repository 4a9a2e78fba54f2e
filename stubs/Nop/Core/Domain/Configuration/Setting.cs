// Stand-in of the host's setting row: one property of a settings class, by name "{class}.{property}" (lowercase).
namespace Nop.Core.Domain.Configuration;

public partial class Setting : BaseEntity
{
    public string Name { get; set; }

    public string Value { get; set; }

    public int StoreId { get; set; }
}
