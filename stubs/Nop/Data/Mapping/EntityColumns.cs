// Stand-in of the host's entity mapping rule: the columns of an entity are its public read/write
// properties of simple types (enum properties wrap an int column and are no columns themselves).
using System.Reflection;
using Nop.Core;

namespace Nop.Data.Mapping;

public static class EntityColumns
{
    private static readonly HashSet<Type> _columnTypes = new()
    {
        typeof(int), typeof(long), typeof(short), typeof(byte), typeof(bool), typeof(decimal), typeof(double),
        typeof(float), typeof(string), typeof(DateTime), typeof(DateTimeOffset), typeof(Guid), typeof(byte[])
    };

    /// <summary>The column properties of the entity type, Id first.</summary>
    public static IReadOnlyList<PropertyInfo> GetColumnProperties(Type entityType)
    {
        return entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite
                && property.GetMethod!.IsPublic && property.SetMethod!.IsPublic
                && property.GetIndexParameters().Length == 0
                && _columnTypes.Contains(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType))
            .OrderBy(property => property.Name == nameof(BaseEntity.Id) ? 0 : 1)
            .ToList();
    }
}
