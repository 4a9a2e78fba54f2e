// Stand-in of the host's currency service: amounts in the primary store currency are converted by the target currency's rate.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

public partial interface ICurrencyService
{
    Task<Currency> GetCurrencyByIdAsync(int currencyId);

    Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
}

public partial class CurrencyService : ICurrencyService
{
    private readonly CurrencySettings _currencySettings;
    private readonly IRepository<Currency> _currencyRepository;

    public CurrencyService(CurrencySettings currencySettings,
        IRepository<Currency> currencyRepository)
    {
        _currencySettings = currencySettings;
        _currencyRepository = currencyRepository;
    }

    public virtual async Task<Currency> GetCurrencyByIdAsync(int currencyId)
    {
        return await _currencyRepository.GetByIdAsync(currencyId);
    }

    public virtual async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
    {
        ArgumentNullException.ThrowIfNull(targetCurrency);

        // A missing primary currency or a zero primary rate counts as rate 1 here; the host throws
        // on a zero rate.
        var primaryRate = (await GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId))?.Rate ?? 1m;
        if (primaryRate == 0m)
            primaryRate = 1m;

        return amount * targetCurrency.Rate / primaryRate;
    }
}
