// Stand-in of the host's tax service: the stand-in has no taxes, so a price stays as it is at a rate of 0.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Tax;

public partial interface ITaxService
{
    Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price);
}

public partial class TaxService : ITaxService
{
    public virtual Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price)
    {
        return Task.FromResult((price, decimal.Zero));
    }
}
