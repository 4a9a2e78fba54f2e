/*
 * Resolves the virtual path of a plugin view or stylesheet for the working theme by probing
 * candidate locations in order and returning the first that exists. Each result is cached under a
 * key built from the theme name and the file, so the probing runs once per theme and file, and a
 * file added later is not seen until that entry is dropped. Both methods resolve services through
 * EngineContext.Current, so the engine must already be initialized.
 */
using MelveVo.Plugin.Misc.ProductBundles.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Themes;

namespace MelveVo.Plugin.Misc.ProductBundles.Helpers;

/// <summary>
/// Provides helper methods for resolving view and style paths for the current theme.
/// </summary>
public class ResolveViewPathHelper {

    public static async Task<string> GetThemesPathAsync(string file) {
        string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
        var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ProductBundlesCacheKeys.THEMES_PATH_CacheKey, currentThemeName, file);
        return await staticCacheManager.GetAsync(cacheKey, () => {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            
            var currentViewPath = "/Themes/" + currentThemeName + "/Views/ProductBundles/" + file;
            // Precedence runs from a theme override in the site Themes folder, to the plugin's
            // Views folder, to a theme folder under PluginLog.Folder, and last to its Views
            // folder.
            if (!fileProvider.FileExists(fileProvider.MapPath(currentViewPath))) {
                currentViewPath = "/Plugins/MelveVo.Misc.ProductBundles/Views/" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(currentViewPath))) {
                    currentViewPath = PluginLog.Folder + "Themes/" + currentThemeName + "/Views/" + file;
                    if (!fileProvider.FileExists(fileProvider.MapPath(currentViewPath))) {
                        // This last candidate is returned without an existence check, so a missing
                        // file still yields this path.
                        currentViewPath = PluginLog.Folder + "Views/" + file;
                    }
                }
            }
            
            return currentViewPath;
        });
    }

    public static async Task<string> GetThemesStyleAsync(string file) {
        string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

        var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        // Prefixing the file with PluginLog.SystemName keeps style entries apart from view
        // entries, which use the same key and theme argument.
        var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ProductBundlesCacheKeys.THEMES_PATH_CacheKey, currentThemeName, PluginLog.SystemName + "/" + file);
        return await staticCacheManager.GetAsync(cacheKey, () => {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            
            var currentViewPath = PluginLog.Folder + "Themes/" + currentThemeName + "/Content/" + file;
            if (!fileProvider.FileExists(fileProvider.MapPath(currentViewPath))) {
                currentViewPath = PluginLog.Folder + "Content/" + file;
            }
            
            return currentViewPath;
        });
    }

}
