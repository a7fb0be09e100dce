using System.Collections.Concurrent;
using ElviTor.Component.Configs;
using Newtonsoft.Json;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// A component's texts per language, loaded from its Resources/&lt;language&gt;.json files.
    /// </summary>
    public class ComponentResource
    {
        public ConcurrentDictionary<string, ConcurrentDictionary<string, string>> AllResources { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        /// <summary>
        /// Fills a language from a flat JSON object of key/text pairs.
        /// </summary>
        public void ToLoadLanguage(string language, string json)
        {
            var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            AllResources[language] = new ConcurrentDictionary<string, string>(texts);
        }

        /// <summary>
        /// The text in the current language, or null when there is none.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (AllResources.TryGetValue(CommonConfigs.CurrentLanguage, out var texts) && texts.TryGetValue(key, out var text))
                    return text;
                return null;
            }
        }
    }
}
