/*
 * Builds JsonStringLocalizer instances for the localization framework, each pointed at the
 * options' ResourcesPath under a root folder. Instances are cached by folder plus resource name,
 * so every request for the same pair shares one localizer and its per-culture file cache.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Localization.Json
{
    /// <summary>
    /// Creates localizers that read JSON files under ResourcesPath; one localizer per type or
    /// location is kept.
    /// </summary>
    public class JsonStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly ConcurrentDictionary<string, JsonStringLocalizer> _localizerCache = new ConcurrentDictionary<string, JsonStringLocalizer>();
        private readonly string _resourcesRelativePath;
        private readonly ResourcesType _resourcesType;
        private readonly ILoggerFactory _loggerFactory;

        public JsonStringLocalizerFactory(IOptions<JsonLocalizationOptions> localizationOptions, ILoggerFactory loggerFactory)
        {
            // A null ResourcesPath puts the JSON files directly in the root folder.
            _resourcesRelativePath = localizationOptions.Value.ResourcesPath ?? string.Empty;
            _resourcesType = localizationOptions.Value.ResourcesType;
            _loggerFactory = loggerFactory;
        }

        public IStringLocalizer Create(Type resourceSource)
        {
            // Only the short type name is used, so same-named types in different namespaces share
            // files. CultureBased gives every type the same empty name, and therefore one shared
            // localizer.
            var resourceName = _resourcesType == ResourcesType.TypeBased ? resourceSource.Name : string.Empty;
            return GetLocalizer(PathHelpers.GetApplicationRoot(), resourceName);
        }

        public IStringLocalizer Create(string baseName, string location)
        {
            // baseName is ignored; location, when given, is the root folder itself.
            return GetLocalizer(location ?? PathHelpers.GetApplicationRoot(), string.Empty);
        }

        private JsonStringLocalizer GetLocalizer(string root, string resourceName)
        {
            var resourcesPath = Path.Combine(root, _resourcesRelativePath);
            // The key joins folder and resource name, so a type-based and a culture-based request
            // never share a localizer.
            return _localizerCache.GetOrAdd(resourcesPath + "|" + resourceName,
                _ => new JsonStringLocalizer(resourcesPath, resourceName, _loggerFactory.CreateLogger<JsonStringLocalizer>()));
        }
    }
}
