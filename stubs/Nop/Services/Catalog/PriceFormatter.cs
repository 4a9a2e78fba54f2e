// Stand-in of the host's price formatter: invariant text, "$12.50" through the currency's CustomFormatting
// ("$0.00"), or "12.50 EUR" for a currency without one.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Directory;

namespace Nop.Services.Catalog;

public partial interface IPriceFormatter
{
    Task<string> FormatPriceAsync(decimal price);

    Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency);
}

public partial class PriceFormatter : IPriceFormatter
{
    private readonly IWorkContext _workContext;

    public PriceFormatter(IWorkContext workContext)
    {
        _workContext = workContext;
    }

    /// <summary>Formats a price in the working currency.</summary>
    public virtual async Task<string> FormatPriceAsync(decimal price)
    {
        return await FormatPriceAsync(price, true, await _workContext.GetWorkingCurrencyAsync());
    }

    public virtual Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency)
    {
        price = Math.Round(price, 2, MidpointRounding.AwayFromZero);

        if (!showCurrency || targetCurrency is null)
            return Task.FromResult(price.ToString("0.00", CultureInfo.InvariantCulture));

        if (!string.IsNullOrEmpty(targetCurrency.CustomFormatting))
            return Task.FromResult(price.ToString(targetCurrency.CustomFormatting, CultureInfo.InvariantCulture));

        // A currency without CustomFormatting gets its code appended here, whereas nopCommerce
        // formats such a currency with its DisplayLocale culture when one is set.
        return Task.FromResult($"{price.ToString("0.00", CultureInfo.InvariantCulture)} {targetCurrency.CurrencyCode}");
    }
}
