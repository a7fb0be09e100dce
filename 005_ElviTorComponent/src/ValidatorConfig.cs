/*
 * Checks a JSON object against rules keyed by property name. Required keys must be present, and
 * null values are refused where NotNull is set. Nested objects go to a child validator chosen
 * through typeDics. Integers must fall within MinValue and MaxValue, and other values are checked
 * for emptiness and for membership in a '|' separated option list. The caller chooses whether
 * failures are collected in a list or thrown at the first one. ConfigValidatorAttribute carries
 * the per-key rules, and VueField is a separate display setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElviTor.Component.Exceptions;
using ElviTor.Libs;
using Newtonsoft.Json.Linq;

namespace ElviTor.Component
{
    public class ValidatorConfig
    {
        /// <summary>
        /// BaseValidator holds the rules per JSON key, ChildValidator maps a type name to the
        /// validator for nested objects, and typeDics maps a key to that type name.
        /// </summary>
        public Dictionary<string, ConfigValidatorAttribute> BaseValidator = new Dictionary<string, ConfigValidatorAttribute>();
        public Dictionary<string, ValidatorConfig> ChildValidator = new Dictionary<string, ValidatorConfig>();
        public Dictionary<string, string> typeDics = new Dictionary<string, string>();
        /// <summary>
        /// Holds the dotted path used in messages, "this" at the root.
        /// </summary>
        internal string PropertyName { get; set; } = "this";
        /// <summary>
        /// When errors is given, every failure is appended and checking continues; when errors is
        /// null, the first failure throws ValidatorException.
        /// </summary>
        public void Validator(JObject config, List<string> errors = null)
        {

            ///Filter:验证必填项是否存在
            var requiredKeys = BaseValidator.Where(t => t.Value.Required).Select(t => t.Key).ToList();
            // Required only checks that the key exists; a key present with a null value passes
            // here and is left to the NotNull check.
            foreach (var item in requiredKeys)
            {
                if (!config.ContainsKey(item))
                {
                    var message = "必须字段：" + item + "不存在！";
                    if (errors != null)
                    {
                        errors.Add(message);
                    }
                    else
                    {
                        throw new ValidatorException(message);
                    }
                }
            }
            ///进行各种方式的验证
            foreach (var item in config)
            {
                // Keys without an entry in BaseValidator are skipped, and a rule for a key absent
                // from config only matters through Required.
                var key = item.Key;
                if (BaseValidator.ContainsKey(key))
                {
                    var validator = BaseValidator[key];
                    if (item.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        if (validator.NotNull)
                        {
                            var message = "字段：[" + PropertyName + "." + key + "]不可为空！";
                            if (errors != null)
                            {
                                errors.Add(message);
                            }
                            else
                            {
                                throw new ValidatorException(message);
                            }
                        }
                    }
                    else if (item.Value.Type == Newtonsoft.Json.Linq.JTokenType.Object)
                    {
                        /// Filter:过滤掉子类型的验证
                        var type = typeDics[key];
                        // Looking up typeDics or ChildValidator throws KeyNotFoundException when
                        // the key or type has no entry, even when errors is given.
                        var childValidator = ChildValidator[type];
                        // The child gets the parent's map so deeper objects can resolve their
                        // types too. Its PropertyName becomes the dotted path, such as
                        // "this.proxy", and both changes stay on the shared child instance.
                        childValidator.ChildValidator = this.ChildValidator;
                        childValidator.PropertyName = this.PropertyName + "." + key;
                        childValidator.Validator(item.Value as JObject, errors);

                    }
                    else if (item.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        // Integers are read as long, so values outside the int-range defaults of
                        // MinValue and MaxValue are reported; for example, 3000000000 is above
                        // 2147483647.
                        var val = item.Value.ToObject<long>();
                        /// Filter:过滤掉数据类型不规范类型的验证
                        if (val > validator.MaxValue || val < validator.MinValue)
                        {
                            var message = string.Format("字段：[{0}.{1}]，值：[{2}]不在规定范围[{3}~{4}]内！", PropertyName, key, val, validator.MinValue, validator.MaxValue);
                            if (errors != null)
                            {
                                errors.Add(message);
                            }
                            else
                            {
                                throw new ValidatorException(message);
                            }
                        }
                    }
                    else
                    {
                        // Strings, floats, booleans and arrays land here and are checked by their
                        // ToString text.
                        var val = item.Value.ToString();
                        /// Filter:选项验证和是否空验证
                        if (validator.NotNull && string.IsNullOrEmpty(val))
                        {
                            var message = "字段：[" + PropertyName + "." + key + "]不可为空！";
                            if (errors != null)
                            {
                                errors.Add(message);
                            }
                            else
                            {
                                throw new ValidatorException(message);
                            }
                        }
                        /// 过滤掉字符串类型的其他验证
                        if (!string.IsNullOrEmpty(validator.SelectList))
                        {
                            // With MultiSelect, each '|' separated part must be in the list, so
                            // "a|c" checked against "a|b" reports "c". Otherwise the whole value
                            // must match one entry. An empty value fails either way unless the
                            // list has an empty entry.
                            string[] select = validator.SelectList.Split('|');
                            if (validator.MultiSelect)
                            {
                                foreach (var part in val.Split('|'))
                                {
                                    if (!select.Contains(part))
                                    {
                                        var message = "字段:[" + PropertyName + "." + key + "]，输入：[" + part + "] 为不允许的输入！允许值：[" + validator.SelectList + "]";
                                        if (errors != null)
                                        {
                                            errors.Add(message);
                                        }
                                        else
                                        {
                                            throw new ValidatorException(message);
                                        }
                                    }
                                }

                            }
                            else if (!select.Contains(val))
                            {
                                var message = "字段:[" + PropertyName + "." + key + "]，输入：[" + val + "] 为不允许的输入！允许值：[" + validator.SelectList + "]";
                                if (errors != null)
                                {
                                    errors.Add(message);
                                }
                                else
                                {
                                    throw new ValidatorException(message);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Display settings: show defaults to visible and style to empty.
    /// </summary>
    public class VueField
    {
        //实体属性必须public
        public bool show { get; set; } = true;//true: show,false: hidden
        public string style { get; set; } = "";
    }
    public class ConfigValidatorAttribute : Attribute
    {
        //字段范围：string,int[-2147483648,2147483647],float
        public bool Required { get; set; }
        public bool NotNull { get; set; }
        /// <summary>
        /// | split
        /// </summary>
        public string SelectList { get; set; } = "";
        public bool MultiSelect { get; set; }
        /// <summary>
        /// The limits are long but default to the int range, so a rule with no limits set checks
        /// int bounds.
        /// </summary>
        public long MinValue { get; set; } = int.MinValue;
        public long MaxValue { get; set; } = int.MaxValue;
    }
}
