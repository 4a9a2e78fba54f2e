// Stand-in of the host's copy product service: copies a product row with its attribute mappings, values and
// combinations, tier prices, warehouse inventory, specification attributes and (when asked) its pictures.
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

public partial interface ICopyProductService
{
    Task<Product> CopyProductAsync(Product product, string newName, bool isPublished = true, bool copyMultimedia = true, bool copyAssociatedProducts = true);
}

public partial class CopyProductService : ICopyProductService
{
    private readonly IProductService _productService;
    private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<ProductSpecificationAttribute> _productSpecificationAttributeRepository;
    private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
    private readonly IRepository<TierPrice> _tierPriceRepository;

    public CopyProductService(IProductService productService,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductAttributeValue> productAttributeValueRepository,
        IRepository<ProductPicture> productPictureRepository,
        IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<TierPrice> tierPriceRepository)
    {
        _productService = productService;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
        _productAttributeValueRepository = productAttributeValueRepository;
        _productPictureRepository = productPictureRepository;
        _productSpecificationAttributeRepository = productSpecificationAttributeRepository;
        _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
        _tierPriceRepository = tierPriceRepository;
    }

    /// <summary>A new row with the same column values, Id left 0.</summary>
    private static T CopyRow<T>(T source) where T : Nop.Core.BaseEntity, new()
    {
        var copy = new T();
        foreach (var property in typeof(T).GetProperties().Where(property => property.CanRead && property.CanWrite && property.Name != nameof(Nop.Core.BaseEntity.Id)))
            property.SetValue(copy, property.GetValue(source));

        return copy;
    }

    /// <summary>Copies the product; associated products (copyAssociatedProducts) are not part of the stand-in.</summary>
    public virtual async Task<Product> CopyProductAsync(Product product, string newName, bool isPublished = true, bool copyMultimedia = true, bool copyAssociatedProducts = true)
    {
        ArgumentNullException.ThrowIfNull(product);

        // The copy takes each readable and writable property of the source row. Unlike
        // nopCommerce, it gives the copy no slug, localized values, categories, manufacturers, or
        // related and cross-sell products.
        var copy = CopyRow(product);
        copy.Name = newName;
        copy.Published = isPublished;
        copy.Deleted = false;
        copy.CreatedOnUtc = copy.UpdatedOnUtc = DateTime.UtcNow;
        await _productService.InsertProductAsync(copy);

        //attribute mappings and values, remembering the new identifiers for the combinations' XML
        var mappingIds = new Dictionary<int, int>();
        var valueIds = new Dictionary<int, int>();
        var mappings = await _productAttributeMappingRepository.GetAllAsync(query => query.Where(mapping => mapping.ProductId == product.Id));
        foreach (var mapping in mappings)
        {
            var mappingCopy = CopyRow(mapping);
            mappingCopy.ProductId = copy.Id;
            await _productAttributeMappingRepository.InsertAsync(mappingCopy);
            mappingIds[mapping.Id] = mappingCopy.Id;

            var values = await _productAttributeValueRepository.GetAllAsync(query => query.Where(value => value.ProductAttributeMappingId == mapping.Id));
            foreach (var value in values)
            {
                var valueCopy = CopyRow(value);
                valueCopy.ProductAttributeMappingId = mappingCopy.Id;
                await _productAttributeValueRepository.InsertAsync(valueCopy);
                valueIds[value.Id] = valueCopy.Id;
            }
        }

        var combinations = await _productAttributeCombinationRepository.GetAllAsync(query => query.Where(combination => combination.ProductId == product.Id));
        foreach (var combination in combinations)
        {
            var combinationCopy = CopyRow(combination);
            combinationCopy.ProductId = copy.Id;
            combinationCopy.AttributesXml = RenumberAttributesXml(combination.AttributesXml, mappingIds, valueIds);
            await _productAttributeCombinationRepository.InsertAsync(combinationCopy);
        }

        foreach (var tierPrice in await _tierPriceRepository.GetAllAsync(query => query.Where(tierPrice => tierPrice.ProductId == product.Id)))
        {
            var tierPriceCopy = CopyRow(tierPrice);
            tierPriceCopy.ProductId = copy.Id;
            await _tierPriceRepository.InsertAsync(tierPriceCopy);
        }

        foreach (var record in await _productWarehouseInventoryRepository.GetAllAsync(query => query.Where(record => record.ProductId == product.Id)))
        {
            var recordCopy = CopyRow(record);
            recordCopy.ProductId = copy.Id;
            await _productWarehouseInventoryRepository.InsertAsync(recordCopy);
        }

        foreach (var specification in await _productSpecificationAttributeRepository.GetAllAsync(query => query.Where(mapping => mapping.ProductId == product.Id)))
        {
            var specificationCopy = CopyRow(specification);
            specificationCopy.ProductId = copy.Id;
            await _productSpecificationAttributeRepository.InsertAsync(specificationCopy);
        }

        //the copy shows the same pictures
        if (copyMultimedia)
        {
            // The copy links to the same Picture rows through new ProductPicture records.
            // nopCommerce instead inserts each picture's binary as a new picture and also copies
            // the product's videos.
            foreach (var productPicture in await _productPictureRepository.GetAllAsync(query => query.Where(picture => picture.ProductId == product.Id)))
            {
                var productPictureCopy = CopyRow(productPicture);
                productPictureCopy.ProductId = copy.Id;
                await _productPictureRepository.InsertAsync(productPictureCopy);
            }
        }

        return copy;
    }

    private static string RenumberAttributesXml(string attributesXml, IDictionary<int, int> mappingIds, IDictionary<int, int> valueIds)
    {
        if (string.IsNullOrWhiteSpace(attributesXml))
            return attributesXml;

        var document = XDocument.Parse(attributesXml);
        foreach (var attribute in document.Root?.Elements("ProductAttribute") ?? [])
        {
            if (int.TryParse((string)attribute.Attribute("ID"), out var mappingId) && mappingIds.TryGetValue(mappingId, out var newMappingId))
                attribute.SetAttributeValue("ID", newMappingId);

            foreach (var value in attribute.Elements("ProductAttributeValue").Elements("Value"))
            {
                if (int.TryParse(value.Value.Trim(), out var valueId) && valueIds.TryGetValue(valueId, out var newValueId))
                    value.Value = newValueId.ToString();
            }
        }

        return document.ToString(SaveOptions.DisableFormatting);
    }
}
