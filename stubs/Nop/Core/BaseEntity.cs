// Stand-in of the host's base entity: every table row has an integer identity Id.
namespace Nop.Core;

public abstract partial class BaseEntity
{
    public int Id { get; set; }
}

/// <summary>Marks an entity whose properties may have localized values.</summary>
public interface ILocalizedEntity
{
}
