using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Services.Caching;
using Nop.Core;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Provides methods related to 'ProductBundleService' functionality.
/// </summary>
public partial class ProductBundleService : IProductBundleService
{
    // Loads the bundle data; failures are logged and yield null
    private async Task<BundleData> TryLoadDataAsync()
    {
        BundleData result;

        try
        {
            result = await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await WriteLogAsync("" + ex.Message);
            if (!IsIgnorableException(ex))
            {
                try
                {
                    await _logger.ErrorAsync("" + ex.Message, ex, null);
                }
                catch
                {
                    // Ignore errors here
                }
            }
            result = null;
        }
        
        return result;
    }
}
