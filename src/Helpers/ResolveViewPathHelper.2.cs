/*
 * Resolves the relative path of a view or CSS file, preferring a copy in the working theme's
 * folder over a default one, and caches each answer in the static cache keyed by theme name and
 * file. GetViewPathAsync adds the view extension and then defers to GetThemesPathAsync. Each
 * lookup probes the file provider in a fixed order, and it runs only on a cache miss, so a file
 * added later is not picked up while the cached entry lives.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Data;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using Nop.Web.Framework.Themes;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The comparison ignores case, so "List.CSHTML" is kept as it is, while "List" becomes
            // "List.cshtml".
            if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            {
                viewname += ".cshtml";
            }
            return await GetThemesPathAsync(viewname);
        }
        public static async Task<string> GetThemesPathAsync(string file)
        {
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // Because the theme name is part of the key, switching themes gives a separate cached
            // path.
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey,
                currentThemeName, file);

            return await cacheManager.GetAsync(cacheKey, () => {
                // check whether file exists in current theme folder
                var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                var _path = $"Themes/{currentThemeName}/Views/{file}";
                // Probe order is the site theme's Views, the site Views, the plugin folder's theme
                // Views, then the plugin Views.
                if (!_fileProvider.FileExists(_fileProvider.MapPath(_path)))
                {
                    _path = $"Views/{file}";
                    if (!_fileProvider.FileExists(_fileProvider.MapPath(_path)))
                    {
                        _path = $"{PluginLog.Folder}/Themes/{currentThemeName}/Views/{file}";
                        if (!_fileProvider.FileExists(_fileProvider.MapPath(_path)))
                        {
                            // This last candidate is returned without checking that it exists.
                            _path = $"{PluginLog.Folder}/Views/{file}";
                        }
                    }
                }


                return _path;
            });
        }
        public static async Task<string> GetThemesPathCSSAsync(string file)
        {
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey,
                currentThemeName, $"{PluginLog.SystemName}/{file}");

            return await cacheManager.GetAsync(cacheKey, () => {
                // check whether file exists in current theme folder
                var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                var _path = $"{PluginLog.Folder}/Themes/{currentThemeName}/Content/css/{file}";
                if (!_fileProvider.FileExists(_fileProvider.MapPath(_path)))
                {
                    // Folder and file are joined with no separator, so the file must start with
                    // one unless Folder ends with one.
                    _path = $"{PluginLog.Folder}{file}";
                }

                return _path;
            });
        }
    }
}
