/*
 * Plain configuration data. InputDataConfig is a mutable tree node holding a key, a display name,
 * a type name, a string value and child nodes. NoConfig and OperaConfig have no members.
 */
using System.Collections.Generic;
using ElviTor.Component.Common;

namespace ElviTor.Component.IComponents
{
    public class InputDataConfig
    {
        public InputDataConfig()
        {
        }

        /// <summary>
        /// Sets the four scalar fields only. Childs still starts as an empty list.
        /// </summary>
        public InputDataConfig(string key, string name, string type, string value)
        {
            this.Key = key;
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        /// <summary>
        /// 字段名称
        /// </summary>
        public string Key { get; set; } = string.Empty;


        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name { get; set; } = string.Empty;


        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; } = "String";


        /// <summary>
        /// 当前值
        /// </summary>
        public string Value { get; set; } = string.Empty;


        /// <summary>
        /// 集合子项
        /// </summary>
        public List<InputDataConfig> Childs { get; set; } = new List<InputDataConfig>();

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Writes the type in brackets followed by the display name. For example, Type
            // "Integer" with Name "a" gives "[Integer]a". Key and Value are not included.
            return $@"[{this.Type}]{this.Name}";
        }
    }

    /// <summary>
    /// 基本配置
    /// </summary>
    public class NoConfig
    {
    }



    /// <summary>
    /// 操作API配置参数
    /// </summary>
    public class OperaConfig
    {

    }


}
