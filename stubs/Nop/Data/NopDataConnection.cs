// Stand-in of the host's data connection: linq2db over the SQLite file (Microsoft.Data.Sqlite), one per
// scope, with entity tables and columns mapped by NameCompatibilityManager and EntityColumns.
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using LinqToDB.Metadata;
using Microsoft.Data.Sqlite;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>The path of the SQLite database file.</summary>
public class NopDataSettings
{
    public NopDataSettings(string databaseFilePath)
    {
        DatabaseFilePath = databaseFilePath;
    }

    public string DatabaseFilePath { get; }

    public string ConnectionString => new SqliteConnectionStringBuilder
    {
        DataSource = DatabaseFilePath,
        ForeignKeys = true
    }.ToString();
}

public class NopDataConnection : DataConnection
{
    private static readonly Lazy<MappingSchema> _mappingSchema = new(() =>
    {
        var schema = new MappingSchema();
        schema.AddMetadataReader(new EntityMetadataReader());

        return schema;
    });

    public NopDataConnection(NopDataSettings settings)
        : base(new DataOptions()
            .UseSQLite(settings.ConnectionString, SQLiteProvider.Microsoft)
            .UseMappingSchema(_mappingSchema.Value))
    {
    }

    /// <summary>Maps every BaseEntity to its table; only its column properties are columns, Id is the identity key.</summary>
    private sealed class EntityMetadataReader : IMetadataReader
    {
        public MappingAttribute[] GetAttributes(Type type)
        {
            if (!typeof(BaseEntity).IsAssignableFrom(type))
                return [];

            return [new TableAttribute(NameCompatibilityManager.GetTableName(type)) { IsColumnAttributeRequired = true }];
        }

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (!typeof(BaseEntity).IsAssignableFrom(type) || memberInfo is not PropertyInfo
                || EntityColumns.GetColumnProperties(type).All(property => property.Name != memberInfo.Name))
                return [];

            var isId = memberInfo.Name == nameof(BaseEntity.Id);

            return [new ColumnAttribute(NameCompatibilityManager.GetColumnName(type, memberInfo.Name))
            {
                IsPrimaryKey = isId,
                IsIdentity = isId
            }];
        }

        public MemberInfo[] GetDynamicColumns(Type type)
        {
            return [];
        }

        public string GetObjectID()
        {
            return "." + nameof(EntityMetadataReader) + ".";
        }
    }
}
