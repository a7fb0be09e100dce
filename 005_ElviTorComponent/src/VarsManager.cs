/*
 * Keeps the runtime variable store for component flows. It holds global variables loaded from
 * configs into Vars, compound variables and argument configs keyed by the compound id as decimal
 * text, temporary objects, and values passed between flows keyed by flow key. BeforeSetCurrentVars
 * merges these stores into a fresh CurrentVars scope for one run, and SetVar changes only entries
 * that are already present, reporting each change through DebugVarChangeAct. Values are built from
 * a type name and text by CreateVarDefaultValue, which needs the static GetComponentsVarTypeFunc
 * resolver; without it, only System.String values and InputType-shaped strings are produced, and
 * everything else comes out null. Variables can also be written to and read back from a JSON file.
 */
using ElviTor.Component.IComponents;
using ElviTor.Libs;
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ElviTor.Component;

namespace ElviTor.Component
{
    /// <summary>
    /// Compound stores (ComplexVars, ComplexVarConfigs, ComplexArgConfigs, ComplexArgs) use the
    /// compound id's ToString() as their key. For example, id 12 is stored under "12", and the
    /// inner dictionaries map variable or argument names to values.
    /// </summary>
    public class VarsManager
    {
        /// <summary>
        /// Replaced as a whole by LoadVars. BeforeSetCurrentVars filters it by AccessType "STATIC"
        /// or "PRIVATE", GetVarConfigName searches it by Id, and the other members search it by
        /// Name.
        /// </summary>
        public List<VarConfig> VarsConfigs { get; set; } = new List<VarConfig>();
        /// <summary>
        /// 静态变量
        /// </summary>
        public ConcurrentDictionary<string, object> StaticVars { get; set; } = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 普通变量
        /// </summary>
        public ConcurrentDictionary<string, object> Vars { get; set; } = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 复合变量
        /// </summary>
        public ConcurrentDictionary<string, List<VarConfig>> ComplexVarConfigs { get; set; } = new ConcurrentDictionary<string, List<VarConfig>>();
        /// <summary>
        /// Each inner dictionary is replaced as a whole by LoadComplexVars, and its entries are
        /// changed in place by SetVar.
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, object>> ComplexVars { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
        /// <summary>
        /// 复合变量参数配置
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, ArgValueConfig>> ComplexArgConfigs { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, ArgValueConfig>>();
        /// <summary>
        /// 复合参数值
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, object>> ComplexArgs { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
        /// <summary>
        /// 临时变量 引用类型
        /// </summary>
        public ConcurrentDictionary<string, object> Objects { get; private set; } = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 临时复合变量集合 引用类型
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, object>> ComplexObjects { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
        /// <summary>
        /// 事件流程|视图间传参
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, object>> FlowVars { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
        /// <summary>
        /// Only GetFlowVars takes this lock; SetFlowVars writes FlowVars without it.
        /// </summary>
        public object lobj = new object();
        /// <summary>
        /// Supplies the Exception and ExceptionType values that BeforeSetCurrentVars copies into
        /// every scope it builds.
        /// </summary>
        public CurrentVars CurrentVars { get; set; } = new CurrentVars();
        public VarsManager()
        {
        }

        public VarsManager(JToken jToken)
        {
        }

        /// <summary>
        /// Static and shared by all instances, so one resolver serves every VarsManager. It returns
        /// null for unknown names, and CreateVarDefaultValue then yields null.
        /// </summary>
        [JsonIgnore]
        public static Func<string, Type> GetComponentsVarTypeFunc { get; set; }
        /// <summary>
        /// Receives, in order: the compound id (0 for global Vars), the variable name, the old
        /// value, the new value, and an empty string.
        /// </summary>
        [JsonIgnore]
        public Action<int, string, object, object, string> DebugVarChangeAct;
        #region 流程变量

        /// <summary>
        /// Writes into the inner dictionary for config.FlowKey, creating it on first use. A later
        /// call with the same key replaces the stored value.
        /// </summary>
        public void SetFlowVars(IdConfig config, string key, object value)
        {
            if (FlowVars.ContainsKey(config.FlowKey))
            {
                if (FlowVars[config.FlowKey].ContainsKey(key))
                    FlowVars[config.FlowKey][key] = value;
                else
                    FlowVars[config.FlowKey].TryAdd(key, value);
            }
            else
            {
                // If another caller added this flow key first, TryAdd keeps that dictionary and
                // the value below goes into it.
                FlowVars.TryAdd(config.FlowKey, new ConcurrentDictionary<string, object>());
                FlowVars[config.FlowKey].TryAdd(key, value);
            }
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, so later SetFlowVars calls show up in it. An
        /// unknown flow key gives a new empty dictionary that is not kept in FlowVars.
        /// </summary>
        public ConcurrentDictionary<string, object> GetFlowVars(IdConfig config)
        {
            lock (lobj)
            {
                if (FlowVars.ContainsKey(config.FlowKey))
                {
                    return FlowVars[config.FlowKey];
                }
                return new ConcurrentDictionary<string, object>();
            }
        }
        #endregion
        #region 变量初始化操作

        /// <summary>
        /// Builds a new scope on each call from the stores in a fixed order. Because TryAdd keeps
        /// the first value for a name, earlier sources win over later ones, except compound
        /// variables, which overwrite. The complex branch runs only when ComplexWebFlowId &gt; 0
        /// and isForceFlowVars is false; otherwise only PRIVATE globals and the "0_" objects are
        /// added.
        /// </summary>
        public CurrentVars BeforeSetCurrentVars(BaseComponentRunManager baseManager, IdConfig identify, bool isForceFlowVars = false)
        {
            CurrentVars vars = new CurrentVars();
            vars.Clear();
            vars.STATIC.Clear();
            vars.UI.Clear();

            string event_key = identify.FlowEventKey;
            // 静态全局变量
            foreach (var item in VarsConfigs.Where(u => u.AccessType == "STATIC"))
            {
                // The indexer throws if a STATIC name is missing from Vars. LoadVars adds every
                // config name, even with a null value, so this holds after LoadVars has run with
                // the same list.
                vars.STATIC.TryAdd(item.Name, this.Vars[item.Name]);
            }
            vars.TryAdd("STATIC", vars.STATIC);

            // 当前流程变量 %NAME% 访问
            if (identify.ComplexWebFlowId > 0 && !isForceFlowVars)
            {
                // Compound stores are keyed by the id as text, so flow id 12 reads entries under
                // "12".
                var post_key = identify.ComplexWebFlowId.ToString();
                if (ComplexArgConfigs.ContainsKey(identify.ComplexWebFlowId.ToString()) && !isForceFlowVars)
                {
                    var currentComplexArgConfigs = ComplexArgConfigs.ContainsKey(post_key) ? ComplexArgConfigs[post_key] : new ConcurrentDictionary<string, ArgValueConfig>();
                    // Global Vars, Objects and the ARG scope are merged in only when this compound
                    // has at least one argument config; otherwise only its own variables and
                    // objects are added.
                    if (currentComplexArgConfigs.Count > 0)
                    {
                        foreach (var item in this.Vars)
                        {
                            vars.TryAdd(item.Key, item.Value);
                        }
                        foreach (var item in this.Objects)
                        {
                            vars.TryAdd(item.Key, item.Value);
                        }
                        ConcurrentDictionary<string, object> argValues = new ConcurrentDictionary<string, object>();
                        foreach (var item in currentComplexArgConfigs)
                        {
                            // Round-tripping through JSON gives ToCombine a separate
                            // ArgValueConfig instead of the instance stored in ComplexArgConfigs.
                            var fromArgConfig = JsonConvert.DeserializeObject<ArgValueConfig>(JsonConvert.SerializeObject(item.Value));
                            var argValue = fromArgConfig.ToCombine(baseManager, identify);
                            argValues.TryAdd(item.Key, argValue);
                        }
                        // Each call recomputes every argument and replaces the previous set for
                        // this compound id, so ARG reflects the values at this run's start.
                        ComplexArgs.AddOrUpdate(identify.ComplexWebFlowId.ToString(), argValues, (k, v) => argValues);

                        vars.ARG = ComplexArgs.ContainsKey(identify.ComplexWebFlowId.ToString()) ? ComplexArgs[identify.ComplexWebFlowId.ToString()] : new ConcurrentDictionary<string, object>();
                        vars.TryAdd("ARG", vars.ARG);
                    }
                }
                var complexVars = ComplexVars.ContainsKey(post_key) ? ComplexVars[post_key] : new ConcurrentDictionary<string, object>();
                foreach (var item in complexVars)
                {
                    // Compound variables override same-named globals added above. For example, a
                    // global "count" = 1 and a compound "count" = 5 leave 5 in the scope.
                    if (vars.ContainsKey(item.Key))
                    {
                        vars[item.Key] = item.Value;
                    }
                    else
                        vars.TryAdd(item.Key, item.Value);
                }
                // Objects are keyed by compound id plus event key. For example, id 12 with event
                // key "click" reads "12_click", and an empty event key reads "12".
                string event_temp_key = post_key + (!string.IsNullOrEmpty(event_key) ? $"_{event_key}" : "");
                var complexObjects = ComplexObjects.ContainsKey(event_temp_key) ? ComplexObjects[event_temp_key] : new ConcurrentDictionary<string, object>();
                foreach (var item in complexObjects)
                {
                    vars.TryAdd(item.Key, item.Value);
                }

                foreach (var item in VarsConfigs.Where(u => u.AccessType == "STATIC"))
                {
                    // TryAdd leaves names already placed in STATIC by the first pass unchanged.
                    vars.STATIC.TryAdd(item.Name, this.Vars[item.Name]);
                }
                vars.TryAdd("STATIC", vars.STATIC);
            }
            else
            {
                foreach (var item in VarsConfigs.Where(u => u.AccessType == "PRIVATE"))
                {
                    vars.TryAdd(item.Name, this.Vars[item.Name]);
                }

                // 组件间传参
                string event_temp_key = !string.IsNullOrEmpty(event_key) ? $"0_{event_key}" : "";
                if (!string.IsNullOrEmpty(event_temp_key) && this.ComplexObjects.ContainsKey(event_temp_key))
                {
                    foreach (var item in this.ComplexObjects[event_temp_key])
                    {
                        vars.TryAdd(item.Key, item.Value);
                    }
                }
            }

            // 动态临时变量
            foreach (var item in this.Objects)
            {
                vars.TryAdd(item.Key, item.Value);
            }
            // 视图|事件流程间传参
            var flow_vars = GetFlowVars(identify);
            foreach (var item in flow_vars)
            {
                vars.TryAdd(item.Key, item.Value);
            }

            // ENV, Exception and ExceptionType are added last, so a variable with one of these
            // names keeps its own value.
            vars.TryAdd("ENV", vars.ENV);
            vars.TryAdd("Exception", this.CurrentVars.Exception);
            vars.TryAdd("ExceptionType", this.CurrentVars.ExceptionType);
            return vars;
        }

        /// <summary>
        /// 加载局部变量
        /// </summary>
        public void LoadVars(List<VarConfig> varConfigs)
        {
            // A null or empty list returns early, leaving Vars and VarsConfigs as they were.
            if (varConfigs == null || varConfigs.Count == 0)
            {
                return;
            }
            foreach (var item in varConfigs)
            {
                try
                {
                    // A null config value becomes an empty string, so CreateVarDefaultValue builds
                    // a default instance of the type.
                    object defaultValue = CreateVarDefaultValue(item.vType, item.Value?.ToString() ?? "");
                    // TryAdd keeps the existing value if the name is already in Vars, so loading
                    // again does not reset values that were changed.
                    this.Vars.TryAdd(item.Name, defaultValue);
                }
                catch
                {
                    // A variable whose default cannot be created is logged and kept with a null
                    // value, since its config still becomes part of VarsConfigs.
                    Logger.Error($"Create {item.Name} error.", false);
                    this.Vars.TryAdd(item.Name, null);
                }
            }
            this.VarsConfigs = varConfigs;
        }
        /// <summary>
        /// 设置值
        /// </summary>
        public void SetVar(string key, object value, int complex_id = 0)
        {
            // A complex_id whose dictionary was never loaded falls through to the global branch.
            // For example, SetVar("x", 1, 7) with no "7" entry updates global "x" if it exists.
            if (complex_id > 0 && ComplexVars.ContainsKey(complex_id.ToString()))
            {
                var dic = ComplexVars[complex_id.ToString()];
                // Names that are not yet present are ignored; SetVar never creates a variable.
                if (dic.ContainsKey(key))
                {
                    var old = dic[key];
                    dic[key] = value;
                    DebugVarChangeAct?.Invoke(complex_id, key, old, value, "");
                }
            }
            else
            {
                if (this.Vars.ContainsKey(key))
                {
                    var old = this.Vars[key];
                    this.Vars[key] = value;
                    DebugVarChangeAct?.Invoke(0, key, old, value, "");
                }
            }
        }

        public object GetVarValue(string var_name)
        {
            if (this.Vars.ContainsKey(var_name))
            {
                return this.Vars[var_name];
            }
            return null;
        }
        public string GetVarConfigName(string key)
        {
            // Matches the config by Id and returns its Name, or an empty string when no config has
            // that Id.
            return this.VarsConfigs?.Where(u => u.Id == key)?.FirstOrDefault()?.Name ?? string.Empty;
        }

        /// <summary>
        /// 加载复合变量
        /// </summary>
        public void LoadComplexVars(int complex_id, Dictionary<string, VarConfig> varConfigs)
        {
            // An empty map returns early, leaving any previous variables and configs for this id
            // in place.
            if (varConfigs.Count == 0) return;
            // Each entry's default comes from its own vType and value text, and the results are
            // copied into a concurrent dictionary.
            Dictionary<string, object> defaultDic = varConfigs.ToDictionary(key => key.Key, value => CreateVarDefaultValue(value.Value.vType, value.Value.Value ?? ""));
            ConcurrentDictionary<string, object> concurrentDic = new ConcurrentDictionary<string, object>();
            foreach (var item in defaultDic)
            {
                concurrentDic.TryAdd(item.Key, item.Value);
            }
            // Both assignments replace the whole set for this id rather than merging with earlier
            // entries.
            this.ComplexVars[complex_id.ToString()] = concurrentDic;
            this.ComplexVarConfigs[complex_id.ToString()] = varConfigs.Values.ToList();
        }
        /// <summary>
        /// 加载复合参数
        /// </summary>
        public void LoadComplexArgConfigs(int complex_id, Dictionary<string, ArgValueConfig> complexArgConfigs)
        {
            // An empty map returns early and keeps any earlier argument configs for this id.
            if (complexArgConfigs.Count == 0) return;
            ConcurrentDictionary<string, ArgValueConfig> concurrentDic = new ConcurrentDictionary<string, ArgValueConfig>();
            foreach (var item in complexArgConfigs)
            {
                concurrentDic.TryAdd(item.Key, item.Value);
            }
            // Replaces all argument configs for this id. BeforeSetCurrentVars evaluates them on
            // its next call.
            this.ComplexArgConfigs[complex_id.ToString()] = concurrentDic;
        }
        /// <summary>
        /// 获取变量值
        /// </summary>
        public object GetComplexVarValue(int complex_id, string var_name)
        {
            // Returns null both for an unknown compound id and for a name missing inside it, which
            // cannot be told apart from a stored null.
            if (ComplexVars.ContainsKey(complex_id.ToString()))
            {
                var dic = ComplexVars[complex_id.ToString()];
                if (dic.ContainsKey(var_name))
                {
                    return dic[var_name];
                }
            }
            return null;
        }


        #endregion
        #region 变量导出导入
        /// <summary>
        /// 导出变量为JSON
        /// </summary>
        /// <param name="path">导出绝对路径</param>
        /// <param name="name">为*时代表导出全部</param>
        /// <param name="complex_id">是否导出复合变量</param>
        public void ToExportVar(string path, string name = "*", int complex_id = 0)
        {
            string directoryName = Path.GetDirectoryName(path);
            // Creates the missing target directory. A bare file name has no directory part, so
            // this step is skipped.
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            VarPersistenceConfig varPersistenceConfig = new VarPersistenceConfig();
            varPersistenceConfig.is_complex = complex_id > 0;
            varPersistenceConfig.export_time = DateTime.Now;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (complex_id == 0)
            {
                dic = this.Vars.ToDictionary(k => k.Key, v => v.Value);
            }
            else
            {
                // Indexing requires that LoadComplexVars has already run for this id; otherwise
                // the indexer throws.
                dic = this.ComplexVars[complex_id.ToString()].ToDictionary(k => k.Key, v => v.Value);
            }
            if (name != "*")
            {
                // Any name other than "*" keeps at most the one exact match, so an unknown name
                // exports an empty vars map.
                dic = dic.Where(u => u.Key == name).ToDictionary(k => k.Key, v => v.Value);
            }
            foreach (var item in dic)
            {
                VarConfig? varConfig = null;
                // Configs are looked up by name in the global VarsConfigs, or in the compound
                // variable's own configs for complex_id.
                var configs = complex_id == 0 ? this.VarsConfigs : this.ComplexVarConfigs[complex_id.ToString()];
                if (configs.Any(u => u.Name == item.Key))
                {
                    varConfig = configs.Where(u => u.Name == item.Key).FirstOrDefault();
                }
                // The stored config is deep-copied before its Value is overwritten, so the copy
                // written to the file does not change the config held in memory.
                varConfig = varConfig.ToDeepCopy();
                // Strings are stored as raw text and other values as JSON. For example, "abc"
                // stays abc and the number 5 becomes "5", matching how CreateVarDefaultValue reads
                // them back.
                if (item.Value is string)
                {
                    varConfig.Value = (string)item.Value;
                }
                else
                {
                    varConfig.Value = JsonConvert.SerializeObject(item.Value);
                }
                varPersistenceConfig.vars.Add(item.Key, varConfig);
            }
            var jsonBytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(varPersistenceConfig));
            // The file is overwritten with the UTF-8 JSON of the whole VarPersistenceConfig,
            // including the is_complex flag and export_time.
            File.WriteAllBytes(path, jsonBytes);
        }
        /// <summary>
        /// 导入变量为JSON
        /// </summary>
        /// <param name="path">初始化路径</param>
        public object ToImportVar(string path, string name = "*", int complex_id = 0)
        {
            if (!File.Exists(path))
            {
                // A missing file is reported as an exception instead of a null result.
                throw new Exception($"Export var {path} not found.");
            }
            string jsonStr = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(path));
            VarPersistenceConfig? varPersistenceConfig = null;
            try
            {
                varPersistenceConfig = JsonConvert.DeserializeObject<VarPersistenceConfig>(jsonStr);
            }
            catch
            {
                throw new Exception($"Import var {path} error");
            }
            // The variable under name, or the first stored one for "*", is converted and returned;
            // complex_id is not used here.
            foreach (var item in varPersistenceConfig.vars)
            {
                // Conversion uses the stored vType and text, so the value is rebuilt the same way
                // LoadVars builds defaults.
                if (name == "*" || item.Key == name) return CreateVarDefaultValue(item.Value.vType, item.Value.Value);
            }
            return null;
        }
        #endregion
        #region 变量类型相关操作
        /// <summary>
        /// 创建变量默认值
        /// </summary>
        public static object? CreateVarDefaultValue(string vType, string value)
        {
            // Text shaped like a JSON object that mentions "type" and contains "T" or "#" is read
            // as an InputType whatever vType says.
            if (value.StartsWith("{") && value.EndsWith("}") && value.Contains("type"))
            {
                if (value.Contains("T") || value.Contains("#"))
                {
                    return JsonConvert.DeserializeObject<InputType>(value);
                }
            }
            object? result = null;
            try
            {
                // System.String is returned as the text itself without JSON parsing, so an empty
                // value gives an empty string.
                if (vType == "System.String")
                {
                    return value;
                }
                Type? type = GetComponentsVarTypeFunc?.Invoke(vType);
                if (type != null)
                {
                    // Empty text gives the type's default instance through its parameterless
                    // constructor. An unresolved type, or no resolver at all, leaves the result
                    // null.
                    if (string.IsNullOrEmpty(value))
                    {
                        result = Activator.CreateInstance(type);
                        if (result is DateTime)
                        {
                            var date = (DateTime)result;
                            // A DateTime default would be MinValue, so it is replaced with the
                            // fixed date set on the next line.
                            if (date == DateTime.MinValue)
                            {
                                result = new DateTime(1970, 1, 1);
                            }
                        }
                    }
                    else
                    {
                        // Non-empty text is parsed as JSON into the resolved type. For example, if
                        // the resolver maps "System.Int32" to int, "42" yields 42.
                        result = JsonConvert.DeserializeObject(value, type);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Create var {vType} default value {value} error:{ex.Message}", false);
                // On a conversion error, booleans fall back to false while other types return
                // null. For example, "yes" for a bool-resolved System.Boolean fails to parse and
                // returns false.
                if (vType == "System.Boolean")
                {
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the InputType as it is, ignoring vType.
        /// </summary>
        public static object? CreateVarDefaultValue(string vType, InputType value)
        {
            return value;
        }

        public Type? GetVarType(string vType)
        {
            return VarsManager.GetComponentsVarTypeFunc?.Invoke(vType);

        }
        /// <summary>
        /// 获取变量类型 字符串形式
        /// </summary>
        public string GetVarTypeName(IdConfig identify, string varName)
        {
            string vType = string.Empty;
            // When the compound id has configs, only those are searched: a name not found there
            // returns an empty string without falling back to the global configs.
            if (identify.ComplexWebFlowId > 0)
            {
                if (ComplexVarConfigs.ContainsKey(identify.ComplexWebFlowId.ToString()))
                {
                    vType = ComplexVarConfigs[identify.ComplexWebFlowId.ToString()]?.Where(u => u.Name == varName)?.FirstOrDefault()?.vType ?? string.Empty;
                    return vType;
                }
            }
            // Global configs are searched by Name, and an empty string means no config matched.
            if (this.VarsConfigs.Any(u => u.Name == varName))
            {
                vType = this.VarsConfigs?.Where(u => u.Name == varName)?.FirstOrDefault()?.vType ?? string.Empty;
            }
            return vType;
        }
        #endregion
    }

}
