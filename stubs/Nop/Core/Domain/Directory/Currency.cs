// Stand-in of the host's currency entity and currency settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Directory;

public partial class Currency : BaseEntity
{
    public string Name { get; set; }

    public string CurrencyCode { get; set; }

    public decimal Rate { get; set; }

    /// <summary>.NET custom numeric format of an amount, e.g. "$0.00"; empty: the amount and the code.</summary>
    public string CustomFormatting { get; set; }

    public bool Published { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class CurrencySettings : ISettings
{
    /// <summary>Defaults to the US Dollar row that the stand-in's migration inserts first.</summary>
    public int PrimaryStoreCurrencyId { get; set; } = 1;
}
