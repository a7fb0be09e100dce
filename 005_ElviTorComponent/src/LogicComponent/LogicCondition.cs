/*
 * Combines a list of ABCCondition checks into one boolean using the logic keyword "and" or "or",
 * and converts the whole set to and from JSON. The JSON constructor deserializes into a separate
 * instance and copies its four properties over.
 */
using ElviTor.IComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElviTor.Component.LogicComponent
{
    public class LogicCondition
    {
        public string logic { get; set; } = string.Empty;

        public List<ABCCondition> conditions { get; set; } = new List<ABCCondition>();

        public string input_var { get; set; } = string.Empty;

        public string output_var { get; set; } = string.Empty;

        public LogicCondition()
        {
        }

        public LogicCondition(string json)
        {
            var parsed = JsonConvert.DeserializeObject<LogicCondition>(json);
            this.conditions = parsed.conditions;
            this.input_var = parsed.input_var;
            this.output_var = parsed.output_var;
            this.logic = parsed.logic;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Every condition is evaluated with no short-circuit, and only true results are collected.
        /// "and" needs all of them true, so an empty list yields true; "or" needs at least one. Any
        /// other logic value, including "AND", yields false.
        /// </summary>
        public bool ToConditionBoolean(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            List<bool> trueResults = new List<bool>();
            bool isTrue = false;
            foreach (var c in conditions)
            {
                bool res = c.ToConditionBoolean(baseManager, logic, identify);
                if (res)
                {
                    trueResults.Add(res);
                }
            }
            if (logic == "and")
            {
                isTrue = trueResults.Count() == conditions.Count ? true : false;
            }
            else if (logic == "or")
            {
                isTrue = trueResults.Count() > 0 ? true : false;
            }
            return isTrue;
        }
    }
}
