// Stand-in of the host's setting service: a settings class's properties are Setting rows named
// "{class}.{property}" (lowercase); values in invariant culture, lists and other complex values as JSON.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

public static class NopSettingsDefaults
{
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", "Nop.setting.");
}

public interface ISettingService
{
    Task<T> LoadSettingAsync<T>() where T : ISettings, new();

    Task SaveSettingAsync<T>(T settings) where T : ISettings, new();

    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new();

    Task DeleteSettingAsync<T>() where T : ISettings, new();

    Task ClearCacheAsync();
}

public class SettingService : ISettingService
{
    private static readonly JsonSerializerOptions _jsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly IRepository<Setting> _settingRepository;
    private readonly IStaticCacheManager _staticCacheManager;

    public SettingService(IRepository<Setting> settingRepository, IStaticCacheManager staticCacheManager)
    {
        _settingRepository = settingRepository;
        _staticCacheManager = staticCacheManager;
    }

    public async Task<T> LoadSettingAsync<T>() where T : ISettings, new()
    {
        var settings = new T();
        var prefix = GetKey(typeof(T), string.Empty);
        // There is no store parameter: rows of every store are read, and for each lowercased name
        // the row with the highest Id wins, where the host prefers the given store's row and falls
        // back to store 0.
        var rows = await _settingRepository.GetAllAsync(query => query.Where(setting => setting.Name.StartsWith(prefix)));
        var values = rows.GroupBy(setting => setting.Name.ToLowerInvariant())
            .ToDictionary(group => group.Key, group => group.OrderBy(setting => setting.Id).Last().Value);

        foreach (var property in GetSettingProperties(typeof(T)))
        {
            if (values.TryGetValue(GetKey(typeof(T), property.Name), out var value) && value is not null)
                property.SetValue(settings, ConvertFromString(value, property.PropertyType));
        }

        return settings;
    }

    public async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
    {
        foreach (var property in GetSettingProperties(typeof(T)))
            await SetSettingAsync(GetKey(typeof(T), property.Name), ConvertToString(property.GetValue(settings), property.PropertyType));
    }

    public async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new()
    {
        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not name a property.", nameof(keySelector));

        await SetSettingAsync(GetKey(typeof(T), property.Name), ConvertToString(property.GetValue(settings), property.PropertyType));
    }

    public async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        // Every row whose name starts with the class prefix is deleted, including names the class
        // no longer has as properties; the host deletes only the rows named after the class's
        // current properties.
        var prefix = GetKey(typeof(T), string.Empty);
        var rows = await _settingRepository.GetAllAsync(query => query.Where(setting => setting.Name.StartsWith(prefix)));
        await _settingRepository.DeleteAsync(rows);
    }

    public Task ClearCacheAsync()
    {
        // settings are read from the database each time; only the key the host names is dropped
        return _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
    }

    private async Task SetSettingAsync(string key, string value)
    {
        var setting = (await _settingRepository.GetAllAsync(query => query.Where(setting => setting.Name == key)
            .OrderBy(setting => setting.Id))).FirstOrDefault();

        if (setting is null)
        {
            await _settingRepository.InsertAsync(new Setting { Name = key, Value = value, StoreId = 0 });
        }
        else if (setting.Value != value)
        {
            setting.Value = value;
            await _settingRepository.UpdateAsync(setting);
        }
    }

    private static string GetKey(Type settingsType, string propertyName)
    {
        return $"{settingsType.Name}.{propertyName}".ToLowerInvariant();
    }

    private static IEnumerable<PropertyInfo> GetSettingProperties(Type settingsType)
    {
        return settingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0);
    }

    private static bool IsPlain(Type type, out TypeConverter converter)
    {
        converter = TypeDescriptor.GetConverter(type);

        return type == typeof(string) || converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
    }

    private static object ConvertFromString(string value, Type type)
    {
        if (type == typeof(string))
            return value;

        if (IsPlain(type, out var converter))
            return string.IsNullOrEmpty(value) && Nullable.GetUnderlyingType(type) is not null
                ? null
                : converter.ConvertFromInvariantString(value);

        return JsonSerializer.Deserialize(value, type, _jsonOptions);
    }

    private static string ConvertToString(object value, Type type)
    {
        if (type == typeof(string))
            return (string)value ?? string.Empty;

        if (IsPlain(type, out var converter))
            return value is null ? string.Empty : converter.ConvertToInvariantString(value);

        return JsonSerializer.Serialize(value, type, _jsonOptions);
    }
}
