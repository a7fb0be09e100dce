using System.Collections.Generic;
using System.IO;
using ElviTor.Libs;
using Newtonsoft.Json;

namespace ElviTor.ComponentRun
{
    /// <summary>
    /// Descriptor of a built component: what the editor lists, with the package bytes.
    /// </summary>
    public class ComponentConfigFile
    {
        public string DevName { get; set; } = "";
        public string Key { get; set; } = "";
        public string Version { get; set; } = "";
        public string Category { get; set; } = "";
        public string Tags { get; set; } = "";
        public decimal SortId { get; set; }
        public int UserId { get; set; }
        public ComponentType ComponentType { get; set; } = ComponentType.Component;
        public string ComponentInput { get; set; } = "";
        public string ComponentOutput { get; set; } = "";
        public string ComponentDefaultConfig { get; set; } = "";

        /// <summary>
        /// Texts per language, from the package's Resources.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Languages { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, string> Datas { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, Dictionary<string, byte[]>> FileBytes { get; set; } = new Dictionary<string, Dictionary<string, byte[]>>();

        /// <summary>
        /// Writes the descriptor as JSON to the path with ".hyyc" added.
        /// </summary>
        public void ToWriteComponentConfigFile(string pathWithoutExtension)
        {
            File.WriteAllText(pathWithoutExtension + ".hyyc", JsonConvert.SerializeObject(this));
        }
    }
}
