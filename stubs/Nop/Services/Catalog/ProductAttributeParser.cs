// Stand-in of the host's product attribute parser. The host's attributes XML reads
// <Attributes><ProductAttribute ID="mappingId"><ProductAttributeValue><Value>valueId</Value></ProductAttributeValue></ProductAttribute></Attributes>;
// a <Quantity> element beside <Value> overrides the value's quantity.
using System.Globalization;
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

public partial interface IProductAttributeParser
{
    Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
}

public partial class ProductAttributeParser : IProductAttributeParser
{
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    public ProductAttributeParser(IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    public virtual async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0)
    {
        var selected = ParseSelectedValues(attributesXml)
            .Where(item => productAttributeMappingId == 0 || item.MappingId == productAttributeMappingId)
            .ToList();
        if (!selected.Any())
            return new List<ProductAttributeValue>();

        var valueIds = selected.Select(item => item.ValueId).Distinct().ToArray();
        var values = (await _productAttributeValueRepository.GetByIdsAsync(valueIds)).ToDictionary(value => value.Id);

        var result = new List<ProductAttributeValue>();
        foreach (var (mappingId, valueId, quantity) in selected)
        {
            if (!values.TryGetValue(valueId, out var value) || value.ProductAttributeMappingId != mappingId)
                continue;

            if (quantity.HasValue)
                value.Quantity = quantity.Value;

            result.Add(value);
        }

        return result;
    }

    /// <summary>The (mapping id, value id) pairs of an attributes XML.</summary>
    internal static HashSet<(int MappingId, int ValueId)> ParseValueIds(string attributesXml)
    {
        return ParseSelectedValues(attributesXml).Select(item => (item.MappingId, item.ValueId)).ToHashSet();
    }

    private static IList<(int MappingId, int ValueId, int? Quantity)> ParseSelectedValues(string attributesXml)
    {
        var result = new List<(int, int, int?)>();
        if (string.IsNullOrWhiteSpace(attributesXml))
            return result;

        // Malformed XML throws an XmlException here, whereas nopCommerce's parser catches parse
        // errors and yields no values.
        foreach (var attribute in XDocument.Parse(attributesXml).Root?.Elements("ProductAttribute") ?? [])
        {
            if (!int.TryParse((string)attribute.Attribute("ID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var mappingId))
                continue;

            foreach (var value in attribute.Elements("ProductAttributeValue"))
            {
                if (!int.TryParse(value.Element("Value")?.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var valueId))
                    continue;

                int? quantity = int.TryParse(value.Element("Quantity")?.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
                    ? parsed
                    : null;

                result.Add((mappingId, valueId, quantity));
            }
        }

        return result;
    }
}
