/*
 * Holds the shared state of one component run and resolves variables against two scopes. The host
 * assigns the callback delegates and resources, while the manager properties start as fresh
 * instances. When an IdConfig carries a positive ComplexWebFlowId, variable lookups and writes
 * first use the sub-flow tables in Vars, keyed by that id as a string (id 7 uses key "7"), and
 * then fall back to the main-flow tables. SetVarValue runs every value through ConverVarType
 * before choosing where to store it.
 */
using ElviTor.Common;
using ElviTor.Libs;
using ElviTor.Libs.Models;
using Jint.Native;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// Each field and property is public and settable, so any component holding this instance sees
    /// the same managers, variables and objects.
    /// </summary>
    public class BaseComponentRunManager
    {

        //AppUI专用事件
        public Func<FormEventConfig, BaseResult> AppUIOnEventFunc;

        //AppUI专用事件
        public Func<FormEventConfig, object> AppUIPropertiesFunc;

        //AppUI专用事件
        public Func<string, bool, object, IdConfig, object> AppUIStartEventFlowFunc;

        //AppUI专用事件
        public Func<string, IdConfig,int, object> AppUIControlEventFlowFunc;

        /// <summary>
        /// OnHttpConfig forwards its argument here and discards the returned string.
        /// </summary>
        public Func<ComponentHttpEventsConfig,string> OnHttpConfigFunc;


        /// <summary>
        /// 日志打印
        /// </summary>
        public ComponentLogger Logger { get; set; }


        /// <summary>
        /// 浏览器对象
        /// </summary>
        public BrowserOperate Browser { get; set; }

        /// <summary>
        /// 应用程序资源
        /// </summary>
        public Dictionary<string, StaticFiles> AppResources { get; set; }


        /// <summary>
        /// 编译变量函数
        /// </summary>
        public Func<string,BaseComponentRunManager,IdConfig, bool, int, string> ToCompileTextFunc { get; set; }

        /// <summary>
        /// 编译条件函数
        /// </summary>
        public Func<string, BaseComponentRunManager, IdConfig, bool, int, JsValue> ToCompileConditionFunc { get; set; }

        /// <summary>
        /// 变量管理
        /// </summary>
        public VarsManager Vars { get; set; } = new VarsManager();

        /// <summary>
        /// 元素管理
        /// </summary>
        public ElementManager Element { get; set; } = new ElementManager();

        /// <summary>
        /// 系统管理
        /// </summary>
        public SystemManager System { get; set; } = new SystemManager();

        /// <summary>
        /// 窗口管理
        /// </summary>
        public DialogManager Dialog { get; set; } = new DialogManager();


        /// <summary>
        /// AI管理
        /// </summary>
        public CybevikAIManager AI { get; set; } = new CybevikAIManager();

        /// <summary>
        /// 系统监听器
        /// </summary>
        public SystemWatcherManager Watchers { get; set; } = new SystemWatcherManager();

        /// <summary>
        /// 组件同步等待管理器,处理组件之间的通讯
        /// </summary>
        public ComponentSyncWaitManager ComponentSyncWaitManager { get; set; } = new ComponentSyncWaitManager();


        /// <summary>
        /// 获取变量名
        /// </summary>
        /// <param name="key"></param>
        /// <param name="identify"></param>
        /// <returns></returns>
        public string GetVarName(string key, IdConfig identify)
        {
            // The sub-flow scope is used only for a positive id and a non-empty key. If that flow
            // has a config list but no entry with this Id, the result is empty and the main-flow
            // list is not searched.
            if (identify.ComplexWebFlowId>0 && !string.IsNullOrEmpty(key))
            {
                if (Vars.ComplexVarConfigs.ContainsKey(identify.ComplexWebFlowId.ToString()))
                {
                    // The first config whose Id matches supplies the Name; no match gives an empty
                    // string.
                    return Vars.ComplexVarConfigs[identify.ComplexWebFlowId.ToString()].Where(u => u.Id == key)?.FirstOrDefault()?.Name ?? string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(key))
            {
                return Vars.VarsConfigs.Where(u => u.Id == key)?.FirstOrDefault()?.Name ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same scope rules as GetVarName but returns the matching config's vType.
        /// </summary>
        public string GetVarTypeByKey(string key, IdConfig identify)
        {
            if (identify.ComplexWebFlowId>0&&!string.IsNullOrEmpty(key))
            {
                if (Vars.ComplexVarConfigs.ContainsKey(identify.ComplexWebFlowId.ToString()))
                {
                    return Vars.ComplexVarConfigs[identify.ComplexWebFlowId.ToString()].Where(u => u.Id == key)?.FirstOrDefault()?.vType ?? string.Empty;
                }
            }
            if (!string.IsNullOrEmpty(key))
            {
                return Vars.VarsConfigs.Where(u => u.Id == key)?.FirstOrDefault()?.vType ?? string.Empty;
            }
            return string.Empty;
        }


        /// <summary>
        /// Matches on Name rather than Id, with the same scope rules and empty-string result.
        /// </summary>
        public string GetVarTypeByName(string name,IdConfig identify)
        {
            if (identify.ComplexWebFlowId>0&&!string.IsNullOrEmpty(name))
            {
                if (Vars.ComplexVarConfigs.ContainsKey(identify.ComplexWebFlowId.ToString()))
                {
                    return Vars.ComplexVarConfigs[identify.ComplexWebFlowId.ToString()].Where(u => u.Name == name)?.FirstOrDefault()?.vType ?? string.Empty;
                }
            }
            if (!string.IsNullOrEmpty(name))
            {
                return Vars.VarsConfigs.Where(u => u.Name == name)?.FirstOrDefault()?.vType ?? string.Empty;
            }
            return string.Empty;
        }


        /// <summary>
        /// Unlike the config lookups, a name missing from the sub-flow table falls through to the
        /// main-flow table. A sub-flow variable therefore hides a main-flow one with the same name.
        /// Stored nulls and missing names both come back as an empty string.
        /// </summary>
        public object GetVarValue(string name, IdConfig identify)
        {
            if (identify.ComplexWebFlowId>0 && !string.IsNullOrEmpty(name))
            {
                if (Vars.ComplexVars.ContainsKey(identify.ComplexWebFlowId.ToString()))
                {
                    if (Vars.ComplexVars[identify.ComplexWebFlowId.ToString()].ContainsKey(name))
                    {
                        return Vars.ComplexVars[identify.ComplexWebFlowId.ToString()][name] ?? string.Empty;
                    }
                }
            }
            if (!string.IsNullOrEmpty(name)&&Vars.Vars.ContainsKey(name))
            {
                return Vars.Vars[name] ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// 变量类型
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vType">变量类型</param>
        /// <param name="value">变量值</param>
        public void SetVarValue(string name, string vType, dynamic value, IdConfig identify)
        {
            // Conversion happens before any routing, so a parse failure throws before anything is
            // written.
            value = ConverVarType(vType, value);
            if (identify.ComplexWebFlowId>0 && !string.IsNullOrEmpty(name))
            {
                // Once this branch is entered it always returns, so the main-flow write below is
                // not reached for this call. Example: with id 3 and name "STATIC.count", and with
                // "count" present in Vars, Vars["count"] is set and the debug callback fires.
                if (Vars.ComplexVars.ContainsKey(identify.ComplexWebFlowId.ToString()) || name.Contains("STATIC."))
                {
                    // "STATIC." writes to the main-flow variable without the prefix, and only when
                    // that variable already exists; otherwise the name, prefix included, is stored
                    // in the sub-flow table, or dropped when the sub-flow has none.
                    if (name.Contains("STATIC.")&&Vars.Vars.ContainsKey(name.Replace("STATIC.","")))
                    {
                        name = name.Replace("STATIC.", "");
                        Vars.Vars[name] = value;
                        Vars.DebugVarChangeAct?.Invoke(identify.ComplexWebFlowId, name, "", value, "");
                    }
                    else if (name.StartsWith("ARG.") && Vars.ComplexArgs.ContainsKey(identify.ComplexWebFlowId.ToString()))
                    {
                        // Strips the prefix and writes into that sub-flow's argument table, which
                        // needs no existing entry. Unlike the STATIC path, no debug callback
                        // fires.
                        name = name.Replace("ARG.", "");
                        Vars.ComplexArgs[identify.ComplexWebFlowId.ToString()][name] = value;
                    }
                    else if (Vars.ComplexVars.ContainsKey(identify.ComplexWebFlowId.ToString()))
                    {
                        // Adds or overwrites the entry under the full name. This write does not
                        // raise DebugVarChangeAct.
                        Vars.ComplexVars[identify.ComplexWebFlowId.ToString()][name] = value;
                    }
                    return;

                }
            }
            // The main-flow write only updates variables that already exist; unknown names are
            // ignored without error.
            if (!string.IsNullOrEmpty(name)&&Vars.Vars.ContainsKey(name.Replace("STATIC.","")))
            {
                if (name.StartsWith("STATIC."))
                {
                    name = name.Replace("STATIC.", "");
                }
                Vars.Vars[name] = value;
                Vars.DebugVarChangeAct?.Invoke(identify.ComplexWebFlowId, name, "", value, "");
            }
        }



        /// <summary>
        /// 变量类型转换
        /// </summary>
        /// <param name="vType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static dynamic ConverVarType(string vType, dynamic value)
        {
            // An empty vType or a null value leaves the value untouched, so null never reaches the
            // conversions below.
            if (!string.IsNullOrEmpty(vType))
            {
                if (value == null)
                {
                    return value;
                }
            }
            else
            {
                return value;
            }
            // Resolved before the type checks but used only in the final fallback branch; it stays
            // null when no lookup function is registered.
            var templType = VarsManager.GetComponentsVarTypeFunc?.Invoke(vType);

            if (vType == "System.String")
            {
                // Any non-null value becomes its ToString text.
                value = value?.ToString() ?? "";

            }
            else if (vType == "System.Byte[]" && !(value is byte[]))
            {
                // Non-byte[] values, such as a JS array, are round-tripped through JSON as
                // numbers. Each number is then cast to a byte, so [1, 2.7] becomes {1, 2}.
                value = JsonConvert.DeserializeObject<List<double>>(JsonConvert.SerializeObject(value));
                var bytes = new byte[value.Count];
                for(int i=0;i<value.Count;i++)
                {
                    bytes[i] = (byte)value[i];
                }
                value = bytes;
            }
            else if (vType == "System.Int32" && value is string)
            {
                // int.Parse uses the current culture and throws on non-numeric or out-of-range
                // text, as do the long and double parses below.
                value = int.Parse(value);
            }
            else if (vType == "System.Int64" && value is string)
            {
                value = long.Parse(value);
            }
            else if (vType == "System.Double" && value is string)
            {
                value = double.Parse(value);
            }

            else
            {
                // Only int, long and double values are cast here, and a double is truncated toward
                // zero (3.9 becomes 3). Other inputs, including strings for non-numeric types, go
                // to the component-type fallback or are returned unchanged.
                if (vType == "System.Int32" && (value is int || value is long || value is double))
                {
                    value = (int)value;
                }
                else if (vType == "System.Int64" && (value is int || value is long || value is double))
                {
                    value = (long)value;
                }
                else if (vType == "System.Double" && (value is int || value is long || value is double))
                {
                    value = (double)value;
                }

                else if (templType != null)
                {
                    //尝试使用组件变量类型
                    value = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), templType);
                }
            }
            return value;
        }
        /// <summary>
        /// 关闭所有对象
        /// </summary>
        public void CloseAllObjects()
        {

            // Only IBaseObject entries whose TryClose reports success are removed; anything else
            // stays in Vars.Objects.
            foreach (var obj in Vars.Objects)
            {
                if (obj.Value is IBaseObject baseObject && baseObject.TryClose())
                {
                    Vars.Objects.TryRemove(obj.Key, out _);
                }
            }
        }

        /// <summary>
        /// TryGetValue leaves obj null when the name is absent, so a missing object returns null.
        /// </summary>
        public object GetObject(string objectName,IdConfig identify)
        {
            Vars.Objects.TryGetValue(objectName,out dynamic obj);
            return obj;
        }
        /// <summary>
        /// 获取对象
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="flow_event_key"></param>
        /// <returns></returns>
        public object GetObject(string objectName,string flow_event_key="")
        {
            // Looks the object up by name alone and returns null when it is absent.
            if (Vars.Objects.ContainsKey(objectName))
            {
                return Vars.Objects[objectName];
            }
            return null;
        }


        /// <summary>
        /// 是否是调试模式
        /// </summary>
        public bool IsDebug
        {
            get; set;
        }
        /// <summary>
        /// 复杂流程配置文件
        /// </summary>
        public Dictionary<string, string> ComplexFlowConfigs { get; set; }



        /// <summary>
        /// Passes the HTTP event config straight to the host callback.
        /// </summary>
        public void OnHttpConfig(ComponentHttpEventsConfig componentConfig)
        {
            OnHttpConfigFunc.Invoke(componentConfig);
        }
    }
}
