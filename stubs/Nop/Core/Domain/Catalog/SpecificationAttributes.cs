// Stand-in of the host's specification attributes, their options and their mappings to products.
namespace Nop.Core.Domain.Catalog;

public partial class SpecificationAttribute : BaseEntity, ILocalizedEntity
{
    public string Name { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class SpecificationAttributeOption : BaseEntity, ILocalizedEntity
{
    public int SpecificationAttributeId { get; set; }

    public string Name { get; set; }

    public int DisplayOrder { get; set; }
}

public partial class ProductSpecificationAttribute : BaseEntity
{
    public int ProductId { get; set; }

    public int AttributeTypeId { get; set; }

    public int SpecificationAttributeOptionId { get; set; }

    public string CustomValue { get; set; }

    public bool AllowFiltering { get; set; }

    public bool ShowOnProductPage { get; set; }

    public int DisplayOrder { get; set; }

    public SpecificationAttributeType AttributeType
    {
        get => (SpecificationAttributeType)AttributeTypeId;
        set => AttributeTypeId = (int)value;
    }
}

/// <summary>
/// nopCommerce also has CustomHtmlText = 20 and Hyperlink = 30, which this enum lacks.
/// </summary>
public enum SpecificationAttributeType
{
    Option = 0,
    CustomText = 10
}
