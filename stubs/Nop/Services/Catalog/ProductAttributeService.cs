// Stand-in of the host's product attribute service: attribute mappings, values and combinations of products.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

public partial interface IProductAttributeService
{
    Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId);

    Task DeleteProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping);

    Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);

    Task DeleteProductAttributeCombinationAsync(ProductAttributeCombination combination);
}

public partial class ProductAttributeService : IProductAttributeService
{
    private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    public ProductAttributeService(IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    public virtual async Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId)
    {
        // The stub reads the repository on every call, whereas nopCommerce caches these mappings
        // per product.
        return await _productAttributeMappingRepository.GetAllAsync(query => query
            .Where(mapping => mapping.ProductId == productId)
            .OrderBy(mapping => mapping.DisplayOrder)
            .ThenBy(mapping => mapping.Id));
    }

    /// <summary>Deletes the mapping and its values.</summary>
    public virtual async Task DeleteProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping)
    {
        ArgumentNullException.ThrowIfNull(productAttributeMapping);

        var values = await _productAttributeValueRepository.GetAllAsync(query => query
            .Where(value => value.ProductAttributeMappingId == productAttributeMapping.Id));
        if (values.Any())
            await _productAttributeValueRepository.DeleteAsync(values);

        await _productAttributeMappingRepository.DeleteAsync(productAttributeMapping);
    }

    public virtual async Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId)
    {
        return await _productAttributeCombinationRepository.GetAllAsync(query => query
            .Where(combination => combination.ProductId == productId)
            .OrderBy(combination => combination.Id));
    }

    public virtual async Task DeleteProductAttributeCombinationAsync(ProductAttributeCombination combination)
    {
        await _productAttributeCombinationRepository.DeleteAsync(combination);
    }
}
