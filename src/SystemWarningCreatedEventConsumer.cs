/*
 * Adds an entry to the admin system-warning list when speed filters are enabled and a fresh
 * TestDataPlugin reports itself expired or not registered.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.SpeedFilters
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly SpeedFiltersSettings _speedFiltersSettings;

        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService
            , SpeedFiltersSettings speedFiltersSettings)
        {
            _localizationService = localizationService;
            _speedFiltersSettings = speedFiltersSettings;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            // With filters disabled no check runs and no warning is added.
            if (!_speedFiltersSettings.EnableSpeedFilters)
                return;

            var error = "";

            // IsExpired is read first, and IsRegisted is consulted only when that is false; either
            // failing case loads the same localized message.
            var testDataPlugin = new Logger.TestDataPlugin();
            if (testDataPlugin.IsExpired)
            {
                error = await _localizationService.GetResourceAsync("plugins.misc.speedfilters.adminerror");
             }
            else if (!testDataPlugin.IsRegisted)
            {
                error = await _localizationService.GetResourceAsync("plugins.misc.speedfilters.adminerror");
            }

            // An empty error means both checks passed, so nothing is added.
            if (string.IsNullOrEmpty(error))
                return;

            // The text is prefixed with PluginLog.SystemName and a dash, and DontEncode has it
            // shown without HTML encoding, so the localized resource may carry markup.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,

                Text = Logger.PluginLog.SystemName + " - " + error,
                DontEncode = true
            });
        }
    }
}
