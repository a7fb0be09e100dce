using System;
using Microsoft.Extensions.Localization;
using Localization.Json;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Registration helpers that add the JSON-backed localizer services to a DI container.
    /// </summary>
    public static class JsonLocalizationServiceCollectionExtensions
    {
        /// <summary>
        /// Configures Json localization.
        /// </summary>
        /// <param name="services">The service collection to register on.</param>
        /// <returns>Reference of <see cref="IServiceCollection"/> after registration json localization.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="services"/> is null.</exception>
        public static IServiceCollection AddJsonLocalization(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Registers the options services, so IOptions<JsonLocalizationOptions> resolves even
            // when no setup action is given.
            services.AddOptions();

            AddJsonLocalizationServices(services);

            return services;
        }

        /// <summary>
        /// Configures Json localization.
        /// </summary>
        /// <param name="services">The service collection to register on.</param>
        /// <param name="setupAction">The <see cref="JsonLocalizationOptions"/> to configure the services with.</param>
        /// <returns>Reference of <see cref="IServiceCollection"/> after registration json localization.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="services"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="setupAction"/> is null.</exception>
        public static IServiceCollection AddJsonLocalization(this IServiceCollection services, Action<JsonLocalizationOptions> setupAction)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (setupAction == null)
            {
                throw new ArgumentNullException(nameof(setupAction));
            }

            // Configure registers the options services itself, so no separate AddOptions call is
            // needed on this path.
            AddJsonLocalizationServices(services, setupAction);

            return services;
        }

        internal static void AddJsonLocalizationServices(IServiceCollection services)
        {
            // TryAdd keeps any earlier registration of these service types, and calling this twice
            // adds no duplicates.
            services.TryAddSingleton<IStringLocalizerFactory, JsonStringLocalizerFactory>();
            // The open generic StringLocalizer<> is resolved per request and draws its inner
            // localizer from the factory registered above.
            services.TryAddTransient(typeof(IStringLocalizer<>), typeof(Microsoft.Extensions.Localization.StringLocalizer<>));
            // The global:: prefix keeps this type apart from the Microsoft StringLocalizer<> named
            // on the previous line.
            services.TryAddTransient(typeof(IStringLocalizer), typeof(global::Localization.Json.StringLocalizer));
        }

        internal static void AddJsonLocalizationServices(IServiceCollection services, Action<JsonLocalizationOptions> setupAction)
        {
            AddJsonLocalizationServices(services);
            // Runs after the services are added; the setup action runs when the options are first
            // resolved.
            services.Configure(setupAction);
        }
    }
}
