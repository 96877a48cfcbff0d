/*
 * Resolves where a plugin view or stylesheet lives and prefers a copy under the current working
 * theme, caching each answer per theme and file in the static cache. GetViewPathAsync makes sure
 * the name ends in .cshtml and then hands off to GetThemesPathAsync, which checks four candidate
 * locations in order. GetThemesPathCSSAsync checks two. Both build keys from THEMES_PATH_CacheKey,
 * whose text starts with the plugin prefix, so the entity event consumers clear these entries
 * along with the rest.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Themes;

namespace MelveVo.Plugin.Misc.SpeedFilters.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The check ignores case, so "Filters.CSHTML" stays as it is, while "Filters" becomes
            // "Filters.cshtml".
            if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            {
                viewname = viewname + ".cshtml";
            }

            return await GetThemesPathAsync(viewname);
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync() ;
           
            var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The theme name and file fill the {0} and {1} slots, so each theme keeps its own
            // cached path for the same file.
            var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);

            // The factory runs only on a cache miss. Its last candidate is returned without an
            // existence check, so a path is always produced and cached.
            return await staticCacheManager.GetAsync(cacheKey, () =>
               {
                   var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();

                   // With theme "DefaultClean" and file "Filters.cshtml", the first candidate is
                   // "Themes/DefaultClean/Plugin/Filters.cshtml".
                   var viewLocation = "Themes/" + currentThemeName + @"/Plugin/" + file;
                   if (!fileProvider.FileExists(fileProvider.MapPath(viewLocation)))
                   {
                       viewLocation = @"\Plugin/" + file;
                       if (!fileProvider.FileExists(fileProvider.MapPath(viewLocation)))
                       {
                           // The next two candidates repeat the theme and non-theme lookups under
                           // PluginLog.Folder.
                           viewLocation = PluginLog.Folder + @"\Themes\" + currentThemeName + @"/Plugin/" + file;
                           if (!fileProvider.FileExists(fileProvider.MapPath(viewLocation)))
                           {
                               viewLocation = PluginLog.Folder + @"\Plugin/" + file;
                           }
                       }
                   }
                   return viewLocation;
               });
        }

        public static async Task<string> GetThemesPathCSSAsync(string file)
        {
            string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

            var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The file is prefixed with PluginLog.SystemName and "/", so a stylesheet entry never
            // collides with a view entry of the same file name under the shared key.
            var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, PluginLog.SystemName + @"/" + file);

            return await staticCacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();

                var viewLocation = PluginLog.Folder + @"\Themes\" + currentThemeName + @"/Plugin/" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(viewLocation)))
                {
                    // The fallback is plain concatenation with no separator added, so the file
                    // argument must carry any leading separator it needs.
                    viewLocation = PluginLog.Folder + file;
                }
                return viewLocation;
            });
        }
    }
}
