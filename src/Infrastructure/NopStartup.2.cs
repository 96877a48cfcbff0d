/*
 * Registers the plugin's data provider, filter provider, service, factory and settings validator
 * with the dependency container when the engine starts. Configure adds no middleware.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SpeedFilters.Data;
using MelveVo.Plugin.Misc.SpeedFilters.Factories;
using MelveVo.Plugin.Misc.SpeedFilters.Models.Admin;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using MelveVo.Plugin.Misc.SpeedFilters.Validators.Admin;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {

            // Transient registration, so every resolution creates a new data provider instance.
            services.AddTransient<MsSqlAdvancedNopDataProvider>();
            // Scoped registrations share one instance per request scope.
            services.AddScoped<SpeedFiltersProvider>();
            services.AddScoped<ISpeedFiltersService, SpeedFiltersService>();
            services.AddScoped<ISpeedFiltersFactory, SpeedFiltersFactory>();


            // The settings model validator is resolved through the FluentValidation IValidator
            // interface.
            services.AddTransient<IValidator<SpeedFiltersSettingsModel>, SpeedFiltersSettingsValidator>();


        }
        public void Configure(IApplicationBuilder application)
        {
            
        }
        /// <summary>
        /// The engine runs startup classes sorted by this value, so this registration runs after
        /// startups with lower numbers.
        /// </summary>
        public int Order => 11;
    }
}
