/*
 * Validates the speed filters settings model by requiring a non-empty widget zone and non-empty
 * values for six selector properties. Each rule's localized error message is requested in the
 * constructor, so all seven lookups start when the validator is built.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SpeedFilters.Models.Admin;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SpeedFilters.Validators.Admin
{
    /// <summary>
    /// Represents <see cref="SpeedFiltersSettingsModel"/> validator
    /// </summary>
    public class SpeedFiltersSettingsValidator : BaseNopValidator<SpeedFiltersSettingsModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedFiltersSettingsValidator"/> class
        /// </summary>
        public SpeedFiltersSettingsValidator(ILocalizationService localizationService)
        {
            // The widget zone gets its own localized message, unlike the selector rules below,
            // which all report the same generic failure text.
            RuleFor(model => model.WidgetZone)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.MelveVo.SpeedFilters.Configure.WidgetZone.Fail"));

            // NotEmpty rejects null, empty and whitespace-only strings, so a blank selector fails
            // here and in each rule that follows.
            RuleFor(model => model.SelectorForListPanel)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));

            RuleFor(model => model.SelectorForGridPanel)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));

            RuleFor(model => model.SelectorForPager)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));

            RuleFor(model => model.SelectorForSortOptions)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));

            RuleFor(model => model.SelectorForViewOptions)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));

            RuleFor(model => model.SelectorForProductPageSize)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.Fail"));
        }
    }
}
