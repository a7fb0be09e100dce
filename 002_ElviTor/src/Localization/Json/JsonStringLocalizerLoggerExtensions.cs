/*
 * Writes a Debug log entry, event id 1, naming the key, the location searched and the culture.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Localization.Json
{
    internal static class JsonStringLocalizerLoggerExtensions
    {
        /// <summary>
        /// LoggerMessage.Define parses the template once; the exception argument is always passed
        /// as null.
        /// </summary>
        private static readonly Action<ILogger, string, string, CultureInfo, Exception> _searchedLocation =
            LoggerMessage.Define<string, string, CultureInfo>(LogLevel.Debug, new EventId(1), "JsonStringLocalizer '{Key}'_'{LocationSearched}'_'{Culture}'.");

        public static void SearchedLocation(this ILogger logger, string key, string searchedLocation, CultureInfo culture)
        {
            _searchedLocation(logger, key, searchedLocation, culture, null);
        }
    }
}
