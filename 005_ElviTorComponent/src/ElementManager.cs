/*
 * Stores element settings as JSON strings by key and deserializes them on request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElviTor.Component
{
    public class ElementManager
    {
        public Dictionary<string, string> Configs { get; set; } = new Dictionary<string, string>();
        public T GetElementConfig<T>(string key)
        {
            var config = GetElementConfig(key);
            // A missing key and an empty string both give default(T), which is null for reference
            // types; malformed JSON throws from the deserializer.
            if (!string.IsNullOrEmpty(config))
            {
                return JsonConvert.DeserializeObject<T>(config);
            }
            return default(T);
        }
        public string GetElementConfig(string key)
        {
            if (Configs.ContainsKey(key))
            {
                return Configs[key];
            }
            return string.Empty;
        }
    }

}
