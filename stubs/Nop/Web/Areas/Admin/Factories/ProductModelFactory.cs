// Stand-in of the host's admin product model factory: the "add related products" popup's search and its product list.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Models.Extensions;

namespace Nop.Web.Areas.Admin.Factories;

public interface IProductModelFactory
{
    Task<AddRelatedProductSearchModel> PrepareAddRelatedProductSearchModelAsync(AddRelatedProductSearchModel searchModel);

    Task<AddRelatedProductListModel> PrepareAddRelatedProductListModelAsync(AddRelatedProductSearchModel searchModel);
}

public class ProductModelFactory : IProductModelFactory
{
    private readonly IRepository<Product> _productRepository;

    public ProductModelFactory(IRepository<Product> productRepository)
    {
        _productRepository = productRepository;
    }

    /// <summary>
    /// This stub only sets the grid page size and returns the model. nopCommerce also fills the
    /// category, manufacturer, store, vendor and product type lists that the popup filters by.
    /// </summary>
    public Task<AddRelatedProductSearchModel> PrepareAddRelatedProductSearchModelAsync(AddRelatedProductSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.SetGridPageSize();

        return Task.FromResult(searchModel);
    }

    /// <summary>A page of the products that are not deleted and whose name or SKU contains the searched text.</summary>
    public async Task<AddRelatedProductListModel> PrepareAddRelatedProductListModelAsync(AddRelatedProductSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var text = searchModel.SearchProductName?.Trim();
        var products = await _productRepository.GetAllAsync(query =>
        {
            query = query.Where(product => !product.Deleted);
            if (!string.IsNullOrEmpty(text))
                query = query.Where(product => product.Name.Contains(text) || product.Sku.Contains(text));

            return query.OrderBy(product => product.Name).ThenBy(product => product.Id);
        });

        var page = new PagedList<Product>(products, searchModel.Page - 1, searchModel.PageSize);

        return await new AddRelatedProductListModel().PrepareToGridAsync(searchModel, page, () => ToModels(page));
    }

    private static async IAsyncEnumerable<ProductModel> ToModels(IEnumerable<Product> products)
    {
        foreach (var product in products)
        {
            yield return new ProductModel
            {
                Id = product.Id,
                Name = product.Name,
                Sku = product.Sku,
                Published = product.Published
            };
        }

        await Task.CompletedTask;
    }
}
