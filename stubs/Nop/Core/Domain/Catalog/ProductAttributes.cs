// Stand-in of the host's product attribute entities: mappings of attributes to products, their values and combinations.
namespace Nop.Core.Domain.Catalog;

public partial class ProductAttributeMapping : BaseEntity
{
    /// <summary>
    /// The host's mapping also has an attribute control type, a text prompt and validation limits,
    /// which this stub lacks.
    /// </summary>
    public int ProductId { get; set; }

    public int ProductAttributeId { get; set; }

    public bool IsRequired { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class ProductAttributeValue : BaseEntity
{
    public int ProductAttributeMappingId { get; set; }

    public int AttributeValueTypeId { get; set; }

    public int AssociatedProductId { get; set; }

    public string Name { get; set; }

    public decimal PriceAdjustment { get; set; }

    public int Quantity { get; set; }

    public int DisplayOrder { get; set; }

    public AttributeValueType AttributeValueType
    {
        get => (AttributeValueType)AttributeValueTypeId;
        set => AttributeValueTypeId = (int)value;
    }
}

public partial class ProductAttributeCombination : BaseEntity
{
    public int ProductId { get; set; }

    public string AttributesXml { get; set; }

    public string Sku { get; set; }

    public int StockQuantity { get; set; }
}

public enum AttributeValueType
{
    Simple = 0,
    AssociatedToProduct = 10
}
