/*
 * Defines the data shapes for variables, variable pickers, argument values and saved variable
 * sets, mostly plain properties read and written with Newtonsoft.Json. ArgValueConfig holds the
 * one piece of logic. Its ToCombine turns a stored argument into a runtime value in one of several
 * ways: it compiles text, evaluates an expression through the run manager, converts a string
 * through VarsManager.CreateVarDefaultValue for the declared vType, or parses an embedded
 * InputType JSON object. The run manager and identify values are only passed on to those helpers,
 * so the result depends on what those helpers see at call time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElviTor.Component.IComponents;
using ElviTor.Libs;

namespace ElviTor.Component
{
    /// <summary>
    /// 变量配置
    /// </summary>
    public class VarConfig
    {
        public string Name { get; set; }
        public string Desc { get; set; }
        public string vType { get; set; }
        public string sType { get; set; }
        public string Value { get; set; }
        public string AccessType { get; set; } = "PRIVATE";
        public string Remark { get; set; } = "";
        public string Id { get; set; } = string.Empty;
        public List<string> Path { get; set; } = new List<string>();
        /// <summary>
        /// Copies by serializing to JSON and reading it back, so the copy gets its own Path list
        /// and editing the copy leaves this object unchanged.
        /// </summary>
        public VarConfig ToDeepCopy()
        {
            return JsonConvert.DeserializeObject<VarConfig>(JsonConvert.SerializeObject(this));
        }
        public override string ToString()
        {
            // For example, Name "a", sType "x" and Value "1" give "a:<x>1".
            return Name + ":<" + sType + ">" + Value;
        }
    }
    public class VarAutoCompleteConfig
    {

        public string Name { get; set; }
        public string FullName { get; set; }
        public Dictionary<string, string> childs { get; set; } = new Dictionary<string, string>();
    }
    public class VarSelectConfig
    {
        public List<VarSelectValueConfig> Vars { get; set; } = new List<VarSelectValueConfig>();
        public VarSelectValueConfig Var { get; set; } = new VarSelectValueConfig();
        public string Type { get; set; } = "Category"; /// Category ,Item
        public string VType { get; set; } = "Component"; /// Component ,Value
        public VarSelectConfig()
        {

        }
        /// <summary>
        /// Sets only Type; Childs has no initializer and stays null until it is assigned.
        /// </summary>
        public VarSelectConfig(string type)
        {
            this.Type = type;
        }

        public string Name { get; set; }
        public List<VarSelectConfig> Childs { get; set; }
    }
    public class VarSelectValueConfig
    {

        public string Name { get; set; }
        public string FullName { get; set; }
        public string Value { get; set; } = string.Empty;


    }
    /// <summary>
    /// 参数配置
    /// </summary>
    public class ArgConfig : VarConfig
    {

        /// <summary>
        /// 变量定义类型 T 为文本类型 ，V 为变量选择类型 ，# 为表达式类型
        /// </summary>
        public string Type { get; set; } = "T";
        /// <summary>
        /// 变量值，可以是文本类型， V 表示当前值在 其他组件配置返回的变量
        /// </summary>
        public string Value { get; set; } = string.Empty;
        /// <summary>
        /// 如果是 V 变量选择类型的 此配置是 ${} 变量配置
        /// </summary>
        public string value { get; set; } = string.Empty;

    }
    /// <summary>
    /// Stores an argument with its mode in Type, the raw input in Value, a variable or expression
    /// in the lowercase value, and a target type name in vType.
    /// </summary>
    public class ArgValueConfig
    {
        /// <summary>
        /// 变量定义类型 T 为文本类型 ，V 为变量选择类型 ，# 为表达式类型
        /// </summary>
        public string Type { get; set; } = "T";

        /// <summary>
        /// 变量值，可以是文本类型， V 表示当前值在 其他组件配置返回的变量
        /// </summary>
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// 如果是 V 变量选择类型的 此配置是 ${} 变量配置
        /// </summary>
        public string value { get; set; } = string.Empty;
        /// <summary>
        /// 变量类型，新的变量类型判断以表达式判断
        /// </summary>
        public string vType { get; set; } = string.Empty;

        public override string ToString()
        {
            return Value.ToString();
        }
        
        /// <summary>
        /// 根据兼容待遇返回参数
        /// </summary>
        public object ToCombine(BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            // In text mode the lowercase value, when set, takes precedence over Value.
            if (this.Type == "T")
            {
                if (!string.IsNullOrEmpty(this.value))
                {
                    return this.value.ToCompileText(baseManager, identify);
                }
                else
                {
                    // Value is treated as an embedded InputType only when it begins with '{', ends
                    // with '}', contains "type" and has a 'T' or '#' character anywhere. Otherwise
                    // the raw string is returned, so "hello" comes back unchanged.
                    if (this.Value.StartsWith("{") && this.Value.EndsWith("}") && this.Value.Contains("type"))
                    {
                        if (this.Value.Contains("T") || this.Value.Contains("#"))
                        {
                            return JsonConvert.DeserializeObject<InputType>(this.Value).ToGetBaseObject(baseManager, identify);
                        }
                    }
                    return this.Value;
                }
            }
            else
            {
                /// 需要验证表达式 ， # 表达式 ， ？ = 泛型表达式
                object conditionResult = null;
                // otype is non-null when vType names a type the variable manager knows. It decides
                // below whether a string is converted to that type.
                var otype = baseManager.Vars.GetVarType(vType);
                if (this.Type == "#" && !string.IsNullOrEmpty(this.value))
                {
                    // Expression mode evaluates value. For vType "System.String", a string or null
                    // result is returned as is. A non-string result is returned for any vType.
                    // Only a string result for a non-string vType goes on to conversion.
                    conditionResult = this.value.ToExecuteCondition(baseManager, identify).ToObject();
                    if (vType == "System.String")
                    {
                        if (conditionResult is string || conditionResult == null)
                        {
                            return conditionResult;
                        }
                    }
                    if (!(conditionResult is string))
                    {/// 如果表达式内不是字符串类型，可以直接赋值
                        return conditionResult;
                    }
                }
                else if(string.IsNullOrEmpty(this.value)&&!string.IsNullOrEmpty(this.Value)&&otype!=null)
                {
                    // With no expression but a literal Value and a known type, Value is handed to
                    // CreateVarDefaultValue; for example, vType "System.Int32" with Value "5"
                    // passes "5".
                    return VarsManager.CreateVarDefaultValue(this.vType, this.Value);
                }
                        ///基础类型 默认可以赋值
                if(otype!=null|| conditionResult is string)
                {
                    // Reached with a string expression result, or with a known type when value is
                    // set but Type is not "#". In the second case conditionResult is null and an
                    // empty string is converted. For example, Type "#", vType "System.Int32" and
                    // an expression result of "5" convert "5".
                    return VarsManager.CreateVarDefaultValue(this.vType, (conditionResult ?? string.Empty).ToString());

                }
                // Covers unknown types without a string result: the same InputType JSON check as
                // in text mode, then the raw Value.
                if (this.Value.StartsWith("{") && this.Value.EndsWith("}") && this.Value.Contains("type"))
                {
                    if (this.Value.Contains("T") || this.Value.Contains("#"))
                    {
                        return JsonConvert.DeserializeObject<InputType>(this.Value).ToGetBaseObject(baseManager, identify);
                    }
                }
                return this.Value;
            }
        }
    }
    #region 配置 持久化保存数据结构
    /// <summary>
    /// 配置 持久化保存数据结构
    /// </summary>
    public class VarPersistenceConfig
    {

        public string key { get; set; }
        /// <summary>
        /// version defaults to "1.0.0" when it is not set; vars is keyed by one string per
        /// variable.
        /// </summary>
        public string version { get; set; } = "1.0.0";
        public Dictionary<string, VarConfig> vars { get; set; } = new Dictionary<string, VarConfig>();
        public bool is_complex { get; set; }
        public DateTime export_time { get; set; }
    }
    #endregion
}
