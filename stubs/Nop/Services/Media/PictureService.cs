// Stand-in of the host's picture service: a picture's URL is its VirtualPath under the host's web root;
// a product without pictures shows the host's default image.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

public partial interface IPictureService
{
    Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);

    Task<(string Url, Picture picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0);

    Task<string> GetDefaultPictureUrlAsync(int targetSize = 0);
}

public partial class PictureService : IPictureService
{
    /// <summary>The host's default image, served from its web root.</summary>
    private const string DefaultPictureUrl = "/images/default-image.png";

    private readonly IRepository<Picture> _pictureRepository;
    private readonly IRepository<ProductPicture> _productPictureRepository;

    public PictureService(IRepository<Picture> pictureRepository,
        IRepository<ProductPicture> productPictureRepository)
    {
        _pictureRepository = pictureRepository;
        _productPictureRepository = productPictureRepository;
    }

    public virtual async Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0)
    {
        var productPictures = await _productPictureRepository.GetAllAsync(query => query
            .Where(productPicture => productPicture.ProductId == productId)
            .OrderBy(productPicture => productPicture.DisplayOrder)
            .ThenBy(productPicture => productPicture.Id));
        if (recordsToReturn > 0)
            productPictures = productPictures.Take(recordsToReturn).ToList();

        var pictures = (await _pictureRepository.GetByIdsAsync(productPictures.Select(productPicture => productPicture.PictureId).Distinct().ToArray()))
            .ToDictionary(picture => picture.Id);

        return productPictures
            .Where(productPicture => pictures.ContainsKey(productPicture.PictureId))
            .Select(productPicture => pictures[productPicture.PictureId])
            .ToList();
    }

    /// <summary>The stand-in keeps no resized copies: targetSize is accepted and the one file is served.</summary>
    public virtual async Task<(string Url, Picture picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0)
    {
        var url = string.IsNullOrEmpty(picture?.VirtualPath) ? await GetDefaultPictureUrlAsync(targetSize) : picture.VirtualPath;

        return (url, picture);
    }

    public virtual Task<string> GetDefaultPictureUrlAsync(int targetSize = 0)
    {
        return Task.FromResult(DefaultPictureUrl);
    }
}
