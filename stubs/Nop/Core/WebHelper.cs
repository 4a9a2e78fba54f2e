// Stand-in of the host's web helper: the store location is the current request's scheme://host/.
using Microsoft.AspNetCore.Http;

namespace Nop.Core;

public interface IWebHelper
{
    /// <returns>The store's URL ending in "/"</returns>
    string GetStoreLocation();
}

public class WebHelper : IWebHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public WebHelper(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public string GetStoreLocation()
    {
        var request = _httpContextAccessor.HttpContext?.Request;
        if (request is null || !request.Host.HasValue)
            return "http://localhost/";

        return $"{request.Scheme}://{request.Host}{request.PathBase}/";
    }
}
