/*
 * Forwards every lookup to one inner localizer, which the factory builds for an empty base name
 * and the assembly folder.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;

namespace Localization.Json
{
    internal class StringLocalizer : IStringLocalizer
    {

        private IStringLocalizer _localizer;
        public StringLocalizer(IHostingEnvironment env, IStringLocalizerFactory factory)
        {
            // The inner localizer is built once per instance, so each transient StringLocalizer
            // asks the factory again.
            _localizer = factory.Create(string.Empty, PathHelpers.GetApplicationRoot());
        }

        /// <summary>
        /// Missing keys and argument formatting behave exactly as the inner localizer decides.
        /// </summary>
        public LocalizedString this[string name]
        {
            get { return _localizer[name]; }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get { return _localizer[name, arguments]; }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            return _localizer.GetAllStrings(includeParentCultures);
        }
    }
}
