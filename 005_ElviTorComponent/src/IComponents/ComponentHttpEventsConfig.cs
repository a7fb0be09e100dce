/*
 * Holds one HTTP event setup: its name, an app name, a status and event key configurations looked
 * up by string key.
 */
using System.Collections.Generic;
using ElviTor.Libs;

namespace ElviTor.Component.IComponents
{
    public class ComponentHttpEventsConfig
    {
        public string http_name { get; set; } = string.Empty;
        public string app_name { get; set; }
        public Dictionary<string, EventKeyConfig> event_configs { get; set; } = new Dictionary<string, EventKeyConfig>();
        public int status { get; set; }
    }
}
