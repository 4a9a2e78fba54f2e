// Stand-in of the host's specification attribute service: attributes, their options and the product mappings.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

public partial interface ISpecificationAttributeService
{
    Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);

    Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesByNameAsync(string name, int pageIndex = 0, int pageSize = int.MaxValue);

    Task<IList<SpecificationAttribute>> GetAllSpecificationAttributesAsync();

    Task InsertSpecificationAttributeAsync(SpecificationAttribute specificationAttribute);

    Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId);

    Task InsertSpecificationAttributeOptionAsync(SpecificationAttributeOption specificationAttributeOption);

    Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0);

    Task InsertProductSpecificationAttributeAsync(ProductSpecificationAttribute productSpecificationAttribute);

    Task DeleteProductSpecificationAttributeAsync(ProductSpecificationAttribute productSpecificationAttribute);
}

public partial class SpecificationAttributeService : ISpecificationAttributeService
{
    private readonly IRepository<ProductSpecificationAttribute> _productSpecificationAttributeRepository;
    private readonly IRepository<SpecificationAttribute> _specificationAttributeRepository;
    private readonly IRepository<SpecificationAttributeOption> _specificationAttributeOptionRepository;

    public SpecificationAttributeService(IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<SpecificationAttribute> specificationAttributeRepository,
        IRepository<SpecificationAttributeOption> specificationAttributeOptionRepository)
    {
        _productSpecificationAttributeRepository = productSpecificationAttributeRepository;
        _specificationAttributeRepository = specificationAttributeRepository;
        _specificationAttributeOptionRepository = specificationAttributeOptionRepository;
    }

    public virtual async Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId)
    {
        return await _specificationAttributeRepository.GetByIdAsync(specificationAttributeId);
    }

    /// <summary>Attributes whose name contains the given text.</summary>
    public virtual async Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesByNameAsync(string name, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        name = name?.Trim() ?? string.Empty;

        var attributes = await _specificationAttributeRepository.GetAllAsync(query => query
            .Where(attribute => attribute.Name.Contains(name))
            .OrderBy(attribute => attribute.DisplayOrder)
            .ThenBy(attribute => attribute.Id));

        return new PagedList<SpecificationAttribute>(attributes, pageIndex, pageSize);
    }

    public virtual async Task<IList<SpecificationAttribute>> GetAllSpecificationAttributesAsync()
    {
        return await _specificationAttributeRepository.GetAllAsync(query => query
            .OrderBy(attribute => attribute.DisplayOrder)
            .ThenBy(attribute => attribute.Id));
    }

    public virtual async Task InsertSpecificationAttributeAsync(SpecificationAttribute specificationAttribute)
    {
        await _specificationAttributeRepository.InsertAsync(specificationAttribute);
    }

    public virtual async Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId)
    {
        return await _specificationAttributeOptionRepository.GetAllAsync(query => query
            .Where(option => option.SpecificationAttributeId == specificationAttributeId)
            .OrderBy(option => option.DisplayOrder)
            .ThenBy(option => option.Id));
    }

    public virtual async Task InsertSpecificationAttributeOptionAsync(SpecificationAttributeOption specificationAttributeOption)
    {
        await _specificationAttributeOptionRepository.InsertAsync(specificationAttributeOption);
    }

    /// <summary>The mappings of one product, or of every product when productId is 0.</summary>
    public virtual async Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0)
    {
        // Only the product filter exists here, without nopCommerce's option, filtering,
        // product-page and group filters. A negative productId matches no mapping in this stub,
        // whereas nopCommerce filters by product only when productId is above 0 and otherwise
        // returns every mapping.
        return await _productSpecificationAttributeRepository.GetAllAsync(query => query
            .Where(mapping => productId == 0 || mapping.ProductId == productId)
            .OrderBy(mapping => mapping.DisplayOrder)
            .ThenBy(mapping => mapping.Id));
    }

    public virtual async Task InsertProductSpecificationAttributeAsync(ProductSpecificationAttribute productSpecificationAttribute)
    {
        await _productSpecificationAttributeRepository.InsertAsync(productSpecificationAttribute);
    }

    public virtual async Task DeleteProductSpecificationAttributeAsync(ProductSpecificationAttribute productSpecificationAttribute)
    {
        await _productSpecificationAttributeRepository.DeleteAsync(productSpecificationAttribute);
    }
}
