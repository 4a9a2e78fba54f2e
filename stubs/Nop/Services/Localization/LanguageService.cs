// Stand-in of the host's language service.
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

public interface ILanguageService
{
    Task<Language> GetLanguageByIdAsync(int languageId);

    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false);
}

public class LanguageService : ILanguageService
{
    private readonly IRepository<Language> _languageRepository;

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    public Task<Language> GetLanguageByIdAsync(int languageId)
    {
        return _languageRepository.GetByIdAsync(languageId);
    }

    public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false)
    {
        return _languageRepository.GetAllAsync(query => query
            .Where(language => showHidden || language.Published)
            .OrderBy(language => language.DisplayOrder).ThenBy(language => language.Id));
    }
}
