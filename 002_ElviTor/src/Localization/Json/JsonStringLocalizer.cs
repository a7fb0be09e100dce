/*
 * Looks up localized texts in JSON files, one per culture, walking from the current UI culture up
 * through its parents until one file holds the name. Each culture's file is read on its first
 * lookup and then cached by culture name, so later edits to the file are not seen by this
 * instance. A missing file, or one whose content deserializes to null, counts as an empty table.
 * The indexers wrap the result in LocalizedString and set ResourceNotFound when no culture had the
 * name.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Localization.Json
{
    /// <summary>
    /// Reads flat JSON objects of name/text pairs, one file per culture, falling back through the
    /// parent cultures; a name found nowhere comes back as itself.
    /// </summary>
    public class JsonStringLocalizer : IStringLocalizer
    {
        /// <summary>
        /// Keyed by culture name only, since the folder and resource name are fixed per instance.
        /// Under concurrent first lookups GetOrAdd may run the loader more than once, but only one
        /// dictionary is kept.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<string, string>> _resourcesCache = new ConcurrentDictionary<string, Dictionary<string, string>>();
        private readonly string _resourcesPath;
        private readonly string _resourceName;
        private readonly ILogger _logger;

        public JsonStringLocalizer(string resourcesPath, string resourceName, ILogger logger)
        {
            _resourcesPath = resourcesPath;
            _resourceName = resourceName;
            _logger = logger;
        }

        public LocalizedString this[string name]
        {
            get
            {
                var value = GetString(name);
                // The location reported here is the resources folder, not the file the text came
                // from.
                return new LocalizedString(name, value ?? name, value == null, _resourcesPath);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var format = GetString(name);
                // With no entry the name itself becomes the format string, so "Hello {0}" with 5
                // gives "Hello 5". Stray braces in either string make string.Format throw
                // FormatException.
                return new LocalizedString(name, string.Format(format ?? name, arguments), format == null, _resourcesPath);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            var names = new List<string>();
            // Take(1) keeps only the current culture; with parents, fr-CA yields fr-CA and then
            // fr.
            foreach (var culture in Cultures(CultureInfo.CurrentUICulture).Take(includeParentCultures ? int.MaxValue : 1))
            {
                // Except drops names already taken from a more specific culture, so each name
                // appears once.
                names.AddRange(GetResources(culture).Keys.Except(names));
            }
            // Select is lazy, so each text is resolved by the indexer under the UI culture current
            // at enumeration time, not at this call.
            return names.Select(name => this[name]);
        }

        private string GetString(string name)
        {
            foreach (var culture in Cultures(CultureInfo.CurrentUICulture))
            {
                if (GetResources(culture).TryGetValue(name, out var value))
                    return value;
            }
            return null;
        }

        private static IEnumerable<CultureInfo> Cultures(CultureInfo culture)
        {
            // Stops at the invariant culture, whose Name is empty, so no file is ever looked up
            // for it.
            for (; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
                yield return culture;
        }

        private Dictionary<string, string> GetResources(CultureInfo culture)
        {
            return _resourcesCache.GetOrAdd(culture.Name, _ =>
            {
                // For resource name HomeController and culture en-US this gives
                // HomeController.en-US.json; with no resource name, en-US.json.
                var fileName = string.IsNullOrEmpty(_resourceName) ? $"{culture.Name}.json" : $"{_resourceName}.{culture.Name}.json";
                var path = Path.Combine(_resourcesPath, fileName);
                // Runs only while the culture is not yet cached, so it is logged once per culture.
                _logger.SearchedLocation(_resourceName, path, culture);
                // Malformed JSON throws here and nothing is cached, so the next lookup reads the
                // file again.
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            });
        }
    }
}
