// Stand-in of the host's name mapping: table and column names of entities, as the INameCompatibility
// classes of the loaded assemblies map them (the type and property names otherwise).
using System.Reflection;

namespace Nop.Data.Mapping;

public interface INameCompatibility
{
    Dictionary<Type, string> TableNames { get; }

    Dictionary<(Type, string), string> ColumnName { get; }
}

public static class NameCompatibilityManager
{
    private static readonly object _lock = new();
    private static readonly HashSet<Assembly> _scannedAssemblies = new();
    private static readonly Dictionary<Type, string> _tableNames = new();
    private static readonly Dictionary<(Type, string), string> _columnNames = new();

    public static string GetTableName(Type type)
    {
        lock (_lock)
        {
            ScanNewAssemblies();

            return _tableNames.TryGetValue(type, out var name) ? name : type.Name;
        }
    }

    public static string GetColumnName(Type type, string propertyName)
    {
        lock (_lock)
        {
            ScanNewAssemblies();

            return _columnNames.TryGetValue((type, propertyName), out var name) ? name : propertyName;
        }
    }

    /// <summary>Reads the mappings of the INameCompatibility classes in assemblies loaded since the last call.</summary>
    private static void ScanNewAssemblies()
    {
        // This stub scans again on each call for assemblies loaded since the last one, unlike the
        // host, which reads the mappings once.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.IsDynamic || !_scannedAssemblies.Add(assembly))
                continue;

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(type => type is not null).ToArray();
            }

            // Classes without a parameterless constructor are skipped here, whereas the host
            // creates them through its engine.
            foreach (var type in types.Where(type => typeof(INameCompatibility).IsAssignableFrom(type)
                && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null))
            {
                var compatibility = (INameCompatibility)Activator.CreateInstance(type);
                foreach (var (entityType, name) in compatibility.TableNames)
                    _tableNames[entityType] = name;
                foreach (var (key, name) in compatibility.ColumnName)
                    _columnNames[key] = name;
            }
        }
    }
}
