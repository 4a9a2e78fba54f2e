// Stand-in of the host's work context: sign-in is not rebuilt, so the current customer is the admin
// (the first active customer row), there is no vendor, and the working language and currency are the
// first published language and the primary store currency.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Services.Directory;

namespace Nop.Core;

public interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();

    Task<Vendor> GetCurrentVendorAsync();

    Task<Language> GetWorkingLanguageAsync();

    Task<Currency> GetWorkingCurrencyAsync();
}

public class WorkContext : IWorkContext
{
    private readonly CurrencySettings _currencySettings;
    private readonly ICurrencyService _currencyService;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<Language> _languageRepository;

    private Customer _customer;
    private Language _language;
    private Currency _currency;

    public WorkContext(CurrencySettings currencySettings,
        ICurrencyService currencyService,
        IRepository<Customer> customerRepository,
        IRepository<Language> languageRepository)
    {
        _currencySettings = currencySettings;
        _currencyService = currencyService;
        _customerRepository = customerRepository;
        _languageRepository = languageRepository;
    }

    public async Task<Customer> GetCurrentCustomerAsync()
    {
        _customer ??= (await _customerRepository.GetAllAsync(query =>
            query.Where(customer => customer.Active).OrderBy(customer => customer.Id))).FirstOrDefault();

        return _customer;
    }

    public Task<Vendor> GetCurrentVendorAsync()
    {
        return Task.FromResult<Vendor>(null);
    }

    public async Task<Language> GetWorkingLanguageAsync()
    {
        _language ??= (await _languageRepository.GetAllAsync(query =>
            query.Where(language => language.Published).OrderBy(language => language.Id))).FirstOrDefault();

        return _language;
    }

    public async Task<Currency> GetWorkingCurrencyAsync()
    {
        _currency ??= await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);

        return _currency;
    }
}
