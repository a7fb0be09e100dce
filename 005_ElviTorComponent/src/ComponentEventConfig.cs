/*
 * Keeps a component's named events or callbacks in a list and looks them up by Name. Add rejects a
 * repeated name with ValidatorException, while the indexer setter adds or replaces entries without
 * that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElviTor.Component.Exceptions;
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElviTor.Component
{
    public class ComponentEventConfigCollection
    {
        public List<ComponentEventConfig> EventConfigs { get; set; } = new List<ComponentEventConfig>();

        public ComponentEventConfig this[string eventName]
        {
            get
            {
                // Returns the first entry with a matching Name, or null when none matches.
                return EventConfigs.Where(u => u.Name == eventName).FirstOrDefault();
            }
            // Matches by the object itself, which is reference equality because the class has no
            // Equals override, and not by eventName.
            set
            {
                // An item already in the list replaces itself at its own position.
                if (EventConfigs.Contains(value))
                {
                    EventConfigs[EventConfigs.IndexOf(value)] = value;
                }
                else
                {
                    EventConfigs.Add(value);
                }
            }
        }
        public void Add(ComponentEventConfig config)
        {
            if (EventConfigs.Where(u => u.Name == config.Name).FirstOrDefault() != null)
            {
                throw new ValidatorException("事件/回调名称不能重复！");
            }

            EventConfigs.Add(config);
        }
        public int Count()
        {
            return EventConfigs.Count();
        }
    }
    public class ComponentEventConfig
    {
        public string Name { get; set; }
        public string Name_CN { get; set; }
        public string Remark { get; set; } = "";

        public int Type { get; set; } /// 0 bool , 1 Func, 2 string

        /// <summary>
        /// FuncComponentRun is left out of JSON, so a deserialized config has no callback until one
        /// is assigned.
        /// </summary>
        [JsonIgnore]
        [SwaggerExclude]
        public Func<object, object> FuncComponentRun { get; set; }

    }
}
