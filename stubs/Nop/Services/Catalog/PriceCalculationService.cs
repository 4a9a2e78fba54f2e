// Stand-in of the host's price calculation service: prices are rounded to two decimals.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Catalog;

public partial interface IPriceCalculationService
{
    Task<decimal> RoundPriceAsync(decimal value, Currency currency = null);
}

public partial class PriceCalculationService : IPriceCalculationService
{
    public virtual Task<decimal> RoundPriceAsync(decimal value, Currency currency = null)
    {
        return Task.FromResult(Math.Round(value, 2, MidpointRounding.AwayFromZero));
    }
}
