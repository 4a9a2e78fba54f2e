// Stand-in of the host's localization service: locale resources and localized entity properties of
// the stand-in database.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Logging;

namespace Nop.Services.Localization;

public interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);

    /// <param name="languageId">The language; 0 for the working language</param>
    /// <returns>The text; when there is none: defaultValue if given, else empty with returnEmptyIfNotFound, else the key</returns>
    Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true,
        string defaultValue = "", bool returnEmptyIfNotFound = false);

    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
        where TEntity : BaseEntity, ILocalizedEntity;

    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);

    Task DeleteLocaleResourcesAsync(string resourceNamePrefix);

    Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
}

public class LocalizationService : ILocalizationService
{
    private readonly ILanguageService _languageService;
    private readonly ILogger _logger;
    private readonly IRepository<LocaleStringResource> _resourceRepository;
    private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
    private readonly IWorkContext _workContext;

    public LocalizationService(ILanguageService languageService,
        ILogger logger,
        IRepository<LocaleStringResource> resourceRepository,
        IRepository<LocalizedProperty> localizedPropertyRepository,
        IWorkContext workContext)
    {
        _languageService = languageService;
        _logger = logger;
        _resourceRepository = resourceRepository;
        _localizedPropertyRepository = localizedPropertyRepository;
        _workContext = workContext;
    }

    public async Task<string> GetResourceAsync(string resourceKey)
    {
        return await GetResourceAsync(resourceKey, 0);
    }

    public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true,
        string defaultValue = "", bool returnEmptyIfNotFound = false)
    {
        var name = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
        if (languageId <= 0)
            languageId = await GetWorkingLanguageIdAsync();

        var resource = await _resourceRepository.Table
            .Where(resource => resource.LanguageId == languageId && resource.ResourceName.ToLower() == name)
            .OrderBy(resource => resource.Id)
            .FirstOrDefaultAsync();
        // A row with an empty value is returned as found; the host treats an empty value as
        // missing and goes on to the fallbacks.
        if (resource is not null)
            return resource.ResourceValue;

        if (logIfNotFound)
            await _logger.WarningAsync($"Resource string ({resourceKey}) is not found. Language ID = {languageId}");

        if (!string.IsNullOrEmpty(defaultValue))
            return defaultValue;

        // The key comes back as passed; the host returns it trimmed and lowercased.
        return returnEmptyIfNotFound ? string.Empty : resourceKey ?? string.Empty;
    }

    public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
        where TEntity : BaseEntity, ILocalizedEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not name a property.", nameof(keySelector));

        var ownValue = returnDefaultValue ? keySelector.Compile()(entity) : default;
        // An explicit 0 means the working language here; in the host only null does, and 0 skips
        // the localized lookup and returns the entity's own value.
        var id = languageId ?? 0;
        if (id <= 0)
            id = await GetWorkingLanguageIdAsync();

        if (ensureTwoPublishedLanguages && (await _languageService.GetAllLanguagesAsync()).Count < 2)
            return ownValue;

        // The key group is the declared type's name; the host uses the entity's runtime type name.
        var keyGroup = typeof(TEntity).Name;
        var key = property.Name;
        var localized = await _localizedPropertyRepository.Table
            .Where(row => row.EntityId == entity.Id && row.LanguageId == id && row.LocaleKeyGroup == keyGroup && row.LocaleKey == key)
            .OrderBy(row => row.Id)
            .FirstOrDefaultAsync();
        if (string.IsNullOrEmpty(localized?.LocaleValue))
            return ownValue;

        if (typeof(TPropType) == typeof(string))
            return (TPropType)(object)localized.LocaleValue;

        return (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(localized.LocaleValue);
    }

    public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        var languageIds = languageId is > 0
            ? new List<int> { languageId.Value }
            : (await _languageService.GetAllLanguagesAsync(true)).Select(language => language.Id).ToList();

        foreach (var id in languageIds)
        {
            var existing = (await _resourceRepository.GetAllAsync(query => query.Where(resource => resource.LanguageId == id)))
                .GroupBy(resource => resource.ResourceName.ToLowerInvariant())
                .ToDictionary(group => group.Key, group => group.First());

            foreach (var (name, value) in resources)
            {
                // Existing rows are updated in place; the host deletes the rows with these names
                // and inserts new ones for each matching language.
                if (existing.TryGetValue(name.ToLowerInvariant(), out var resource))
                {
                    if (resource.ResourceValue == value)
                        continue;

                    resource.ResourceValue = value;
                    await _resourceRepository.UpdateAsync(resource, false);
                }
                else
                {
                    var added = new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value };
                    await _resourceRepository.InsertAsync(added, false);
                    existing[name.ToLowerInvariant()] = added;
                }
            }
        }
    }

    public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
    {
        var prefix = (resourceNamePrefix ?? string.Empty).ToLowerInvariant();
        var resources = await _resourceRepository.GetAllAsync(query =>
            query.Where(resource => resource.ResourceName.ToLower().StartsWith(prefix)));

        await _resourceRepository.DeleteAsync(resources, false);
    }

    public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
    {
        var names = resourceNames.Select(name => name.ToLowerInvariant()).ToList();
        var resources = (await _resourceRepository.GetAllAsync(query =>
                query.Where(resource => languageId == null || resource.LanguageId == languageId)))
            .Where(resource => names.Contains(resource.ResourceName.ToLowerInvariant()))
            .ToList();

        await _resourceRepository.DeleteAsync(resources, false);
    }

    private async Task<int> GetWorkingLanguageIdAsync()
    {
        return (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;
    }
}
