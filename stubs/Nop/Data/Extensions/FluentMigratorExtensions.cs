// Stand-in of the host's migration helpers: a table made from the entity's column properties and its
// NopEntityBuilder, and a foreign key to another entity's table.
using System.Data;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Model;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

public static class FluentMigratorExtensions
{
    /// <summary>
    /// Creates the entity's table unless it exists: one column a column property (Id the identity primary key,
    /// strings, byte arrays and nullable types nullable, the rest not null with default 0 / the current time),
    /// then the columns its NopEntityBuilder declares, each replacing the default column of the same name.
    /// </summary>
    public static void CreateTableIfNotExists<TEntity>(this MigrationBase migration) where TEntity : BaseEntity
    {
        var entityType = typeof(TEntity);
        var tableName = NameCompatibilityManager.GetTableName(entityType);
        if (migration.Schema.Table(tableName).Exists())
            return;

        var table = (CreateTableExpressionBuilder)migration.Create.Table(tableName);
        foreach (var property in EntityColumns.GetColumnProperties(entityType))
            AddColumn(table, NameCompatibilityManager.GetColumnName(entityType, property.Name), property);

        if (FindEntityBuilder(entityType) is { } builder)
        {
            builder.MapEntity(table);

            // a column declared again by the builder replaces the default one, in its place
            var merged = new List<ColumnDefinition>();
            foreach (var column in table.Expression.Columns)
            {
                var index = merged.FindIndex(known => string.Equals(known.Name, column.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    merged[index] = column;
                else
                    merged.Add(column);
            }

            table.Expression.Columns.Clear();
            foreach (var column in merged)
                table.Expression.Columns.Add(column);
        }
    }

    /// <summary>A foreign key from this column to the primary entity's table (its Id unless named).</summary>
    public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(
        this ICreateTableColumnOptionOrWithColumnSyntax column, string primaryTableName = null,
        string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity
    {
        primaryTableName ??= NameCompatibilityManager.GetTableName(typeof(TPrimary));
        primaryColumnName ??= nameof(BaseEntity.Id);

        return column.ForeignKey(primaryTableName, primaryColumnName).OnDelete(onDelete);
    }

    private static void AddColumn(CreateTableExpressionBuilder table, string name, PropertyInfo property)
    {
        var underlying = Nullable.GetUnderlyingType(property.PropertyType);
        var type = underlying ?? property.PropertyType;
        var column = table.WithColumn(name);

        if (property.Name == nameof(BaseEntity.Id))
        {
            column.AsInt32().PrimaryKey().Identity();
            return;
        }

        ICreateTableColumnOptionOrWithColumnSyntax typed;
        object defaultValue = 0;
        if (type == typeof(int))
            typed = column.AsInt32();
        else if (type == typeof(long))
            typed = column.AsInt64();
        else if (type == typeof(short))
            typed = column.AsInt16();
        else if (type == typeof(byte))
            typed = column.AsByte();
        else if (type == typeof(bool))
        {
            typed = column.AsBoolean();
            defaultValue = false;
        }
        else if (type == typeof(decimal))
            typed = column.AsDecimal(18, 4);
        else if (type == typeof(double))
            typed = column.AsDouble();
        else if (type == typeof(float))
            typed = column.AsFloat();
        else if (type == typeof(DateTime))
        {
            typed = column.AsDateTime();
            defaultValue = SystemMethods.CurrentUTCDateTime;
        }
        else if (type == typeof(DateTimeOffset))
        {
            typed = column.AsDateTimeOffset();
            defaultValue = SystemMethods.CurrentDateTimeOffset;
        }
        else if (type == typeof(Guid))
        {
            typed = column.AsGuid();
            defaultValue = null;
        }
        else if (type == typeof(byte[]))
            typed = column.AsBinary(int.MaxValue);
        else
            typed = column.AsString(int.MaxValue);

        if (underlying is not null || !type.IsValueType)
            typed.Nullable();
        else if (defaultValue is SystemMethods method)
            typed.NotNullable().WithDefault(method);
        else if (defaultValue is not null)
            typed.NotNullable().WithDefaultValue(defaultValue);
        else
            typed.NotNullable();
    }

    /// <summary>The entity's NopEntityBuilder, looked for in the entity's assembly and then in every loaded one.</summary>
    private static IEntityBuilder FindEntityBuilder(Type entityType)
    {
        var builderType = typeof(NopEntityBuilder<>).MakeGenericType(entityType);
        var assemblies = new[] { entityType.Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic && assembly != entityType.Assembly));

        foreach (var assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(type => type is not null).ToArray();
            }

            var found = types.FirstOrDefault(type => !type.IsAbstract && builderType.IsAssignableFrom(type));
            if (found is not null)
                return (IEntityBuilder)Activator.CreateInstance(found);
        }

        return null;
    }
}
