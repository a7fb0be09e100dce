/*
 * Holds the runtime variable state of a flow script. It keeps the top-level flow variables with
 * their configs, and per-sub-flow variable and argument dictionaries keyed by the sub-flow id as a
 * string, plus loop, UI and exception slots. Values are built from a type name and a string by
 * CreateVarDefaultValue, which resolves non-string types through the static
 * GetComponentsVarTypeFunc hook, so that hook must be assigned before LoadVars or LoadComplexVars
 * can yield such values. SetVarValue and AddComplexVarValue raise VarChangeAct before writing.
 * ToJson and the JToken constructor round-trip four dictionaries, and ToExportVar and ToImportVar
 * persist variables to a UTF-8 JSON file.
 */
using System.Collections.Concurrent;
using ElviTor.Component.IComponents;
using ElviTor.Libs;
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElviTor.Component;

/// <summary>
/// 脚本内变量
/// </summary>
public class Vars
{
    /// <summary>
    /// 全局静态变量
    /// </summary>
    public Dictionary<string, object> @static { get; set; } = new();

    /// <summary>
    /// 流程启动变量配置
    /// </summary>
    public List<VarConfig> FlowVarConfigs { get; set; } = new();

    /// <summary>
    /// 流程变量
    /// </summary>
    public Dictionary<string, object> FlowVar { get; set; } = new();

    /// <summary>
    /// 子流程参数数据
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> ComplexVars { get; set; } = new();

    /// <summary>
    /// 子流程变量配置
    /// </summary>
    public Dictionary<string, List<VarConfig>> ComplexVarConfigs { get; set; } = new();

    /// <summary>
    /// 流程参数
    /// </summary>
    public Dictionary<string, ArgValueConfig> ARG { get; set; } = new();

    /// <summary>
    /// Per-sub-flow argument configs keyed by the sub-flow id as a string, mirroring ComplexVars;
    /// LoadComplexArgs fills an entry and ToJson persists the whole map.
    /// </summary>
    public Dictionary<string, Dictionary<string, ArgValueConfig>> ComplexArgs { get; set; } = new();

    /// <summary>
    /// 当前多线程循环中的每一项
    /// </summary>
    public ConcurrentDictionary<string, object> CurrentParallelForEachItems { get; set; } = new();


    /// <summary>
    /// 全局作用域内容变量
    /// </summary>
    public ConcurrentDictionary<string, object> Objects { get; set; } = new();

    /// <summary>
    /// 运行时抛出的错误
    /// </summary>
    public string Exception { get; set; } = string.Empty;

    /// <summary>
    /// 运行时抛出的错误
    /// </summary>
    public string ExceptionType { get; set; } = string.Empty;

    /// <summary>
    /// ui窗口对象
    /// </summary>
    public Dictionary<string, object?> UI { get; set; } = new();

    /// <summary>
    /// 变量值变更通知
    /// </summary>
    [JsonIgnore]
    public Action<int, string, object?, object?, string>? VarChangeAct;

    /// <summary>
    /// 获取组件中的所有流程变量类型定义
    /// </summary>
    [JsonIgnore]
    public static Func<string, Type?>? GetComponentsVarTypeFunc;

    /// <summary>
    /// 获取组件中的所有流程变量类型定义
    /// </summary>
    /// <param name="vType"></param>
    /// <returns></returns>
    public Type? GetVarType(string vType)
    {
        // Returns null when the static hook has not been assigned.
        return GetComponentsVarTypeFunc?.Invoke(vType);
    }

    private Dictionary<string, string> _env;

    /// <summary>
    /// 用于判断当前是否为并行模式
    /// </summary>
    public bool IsParallel { get; set; } = false;

    /// <summary>
    /// Leaves every collection empty; DeepClone's deserialization can construct through this.
    /// </summary>
    public Vars()
    {
    }

    public Vars(JToken? gJson)
    {
        // A null token gives the same empty state as the parameterless constructor.
        if (gJson == null) return;
        // All four keys written by ToJson must be present, since a missing key yields a null token
        // and the null-forgiving ToObject call then throws; sub-flow configs, ARG and the other
        // properties are not restored here.
        FlowVar = gJson["vars"]!.ToObject<Dictionary<string, object>>()!;
        FlowVarConfigs = gJson["vars_configs"]!.ToObject<List<VarConfig>>()!;
        ComplexVars = gJson["complex_vars"]!.ToObject<Dictionary<string, Dictionary<string, object>>>()!;
        ComplexArgs = gJson["complex_args"]!.ToObject<Dictionary<string, Dictionary<string, ArgValueConfig>>>()!;
    }

    public JToken ToJson()
    {
        JObject json = new();
        json.Add(new JProperty("vars", JObject.FromObject(FlowVar)));
        json.Add(new JProperty("vars_configs", JArray.FromObject(FlowVarConfigs)));
        json.Add(new JProperty("complex_vars", JObject.FromObject(ComplexVars)));
        json.Add(new JProperty("complex_args", JObject.FromObject(ComplexArgs)));

        return JToken.FromObject(json);
    }

    public Vars DeepClone()
    {
        // VarChangeAct is ignored by the serializer, so the clone has no change callback, and
        // object-typed values come back as JSON tokens or primitives rather than their original
        // types; CurrentComplexVar also stops sharing its dictionary with ComplexVars.
        var res = JsonConvert.SerializeObject(this);
        return JsonConvert.DeserializeObject<Vars>(res);
    }

    /// <summary>
    /// 导出变量配置
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    public void ToExportVar(string path, string name = "*", int complex_id = 0)
    {
        // A bare file name has no directory part, so nothing is created and the file lands in the
        // current directory.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        VarPersistenceConfig varPersistenceConfig = new();
        varPersistenceConfig.is_complex = complex_id > 0;
        varPersistenceConfig.export_time = DateTime.Now;

        Dictionary<string, dynamic> vars = new();
        // Id 0 exports the top-level FlowVar; any other id indexes ComplexVars by its string form
        // and throws KeyNotFoundException if that sub-flow was never loaded.
        if (complex_id == 0)
        {
            vars = FlowVar;
        }
        else
        {
            vars = ComplexVars[complex_id.ToString()];
        }

        if (name != "*")
        {
            // A name with no match leaves vars empty, so the file is written with no entries.
            vars = vars.Where(u => u.Key == name).ToDictionary(k => k.Key, v => v.Value);
        }

        foreach (var item in vars)
        {
            VarConfig? var_config = null;
            // A sub-flow's variables are looked up in its own configs.
            var configs = complex_id == 0 ? FlowVarConfigs : ComplexVarConfigs[complex_id.ToString()];
            if (configs.Any(u => u.Name == item.Key))
            {
                var_config = configs.Where(u => u.Name == item.Key).FirstOrDefault();
            }

            // The matched config is copied so that setting Value does not change the stored
            // entry.
            var_config = var_config.ToDeepCopy();
            // Strings are stored as they are and anything else as JSON text, e.g. a list of 1 and
            // 2 becomes "[1,2]", so ToImportVar can hand the text back to CreateVarDefaultValue
            // for deserialization by vType.
            if (item.Value is string)
            {
                var_config!.Value = item.Value;
            }
            else
            {
                var_config!.Value = JsonConvert.SerializeObject(item.Value);
            }

            varPersistenceConfig.vars.Add(item.Key, var_config);
        }

        var json = JsonConvert.SerializeObject(varPersistenceConfig);


        var bytes = System.Text.Encoding.UTF8.GetBytes(json);
        // Overwrites an existing file; Encoding.UTF8.GetBytes writes no byte-order mark.
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// 导入变量配置
    /// </summary>
    public object? ToImportVar(string path, string name = "*", int complex_id = 0)
    {
        if (!File.Exists(path))
        {
            throw new Exception("Export var " + path + " not found.");
        }

        //读取文件字符串
        var json = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(path));


        VarPersistenceConfig? varPersistenceConfig = null;
        try
        {
            // Any parse error is rethrown as a plain Exception carrying only the path, so the
            // original message is lost.
            varPersistenceConfig = JsonConvert.DeserializeObject<VarPersistenceConfig>(json);
        }
        catch
        {
            throw new Exception("Import var " + path + " error");
        }


        // The entry under name, or the first one for "*", is converted and returned; complex_id
        // does not affect the import, and a file without that entry returns null.
        foreach (var item in varPersistenceConfig.vars)
        {
            if (name == "*" || item.Key == name) return CreateVarDefaultValue(item.Value.vType, item.Value.Value);
        }

        return null;
    }

    public void LoadVars(List<VarConfig> vars)
    {
        try
        {
            if (vars is null || vars.Count == 0)
            {
                return;
            }

            // A duplicate name makes FlowVar.Add throw; the catch only logs, so earlier variables
            // stay added and FlowVarConfigs is not replaced.
            foreach (var v in vars)
            {
                // A null config value becomes an empty string, which CreateVarDefaultValue turns
                // into the type's default instance.
                var value = CreateVarDefaultValue(v.vType, v.Value?.ToString() ?? "");
                FlowVar.Add(v.Name, value);
            }

            FlowVarConfigs = vars;
        }
        catch (Exception e)
        {
            Logger.Error("Init Vars error:" + e.Message);
        }
    }

    /// <summary>
    /// 根据输入变量的类型和值创建一个实例
    /// </summary>
    /// <param name="vType"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static object? CreateVarDefaultValue(string vType, string value)
    {
        // Text shaped like a JSON object that mentions "type" and holds "#" or an uppercase "T" is
        // read as an InputType whatever vType says; this deserialization sits outside the try, so
        // malformed JSON throws to the caller instead of being logged.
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
            // String variables skip the type lookup, so an empty value stays "" rather than
            // becoming null.
            if (vType == "System.String")
            {
                return value;
            }

            //C#中的一个方法，它的作用是从给定的数据类型名称(字符串)获取对应的 System.Type 对象。
            var type = GetComponentsVarTypeFunc?.Invoke(vType);
            // When the type lookup is unset or cannot resolve vType, result stays null, so unknown
            // types produce a null value rather than an error.
            if (type != null)
            {
                // An empty value yields the type's default instance; a type without a public
                // parameterless constructor throws, which is logged and leaves null.
                if (string.IsNullOrEmpty(value))
                {
                    result = Activator.CreateInstance(type);

                    if (result is DateTime)
                    {
                        DateTime date = (DateTime)result;
                        // DateTime's default is MinValue, which is replaced with 1 January 1970.
                        if (date == DateTime.MinValue)
                        {
                            //datetime至少为1970年
                            result = new DateTime(1970, 1, 1);
                        }
                    }
                }
                else
                {
                    // Non-empty text must be valid JSON for the type: "42" with System.Int32 gives
                    // 42, while "abc" throws, is logged and returns null.
                    result = JsonConvert.DeserializeObject(value, type);
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Create var " + vType + " default value " + value + " error:" + exception.Message);
        }

        return result;
    }

    /// <summary>
    /// Chosen by overload resolution when the caller already holds an InputType, which is returned
    /// unchanged.
    /// </summary>
    public static object? CreateVarDefaultValue(string vType, InputType value)
    {
        return value;
    }

    /// <summary>
    /// 设置变量值
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void SetVarValue(int flow_id, string key, object value)
    {
        // A positive id whose sub-flow is not loaded falls through to the top-level variables; in
        // both branches unknown keys are ignored, so this never creates a variable.
        if (flow_id > 0 && ComplexVars.ContainsKey(flow_id.ToString()))
        {
            var cv = ComplexVars[flow_id.ToString()];
            if (!cv.ContainsKey(key)) return;
            object? old = cv[key];
            // The handler runs before the write, so it still sees the old value stored in the
            // dictionary.
            VarChangeAct?.Invoke(flow_id, key, old, value, "");
            cv[key] = value;
        }
        else
        {
            if (FlowVar.ContainsKey(key))
            {
                object? old = FlowVar[key];
                // Reports flow id 0 even when a positive but unloaded id was passed in.
                VarChangeAct?.Invoke(0, key, old, value, "");

                FlowVar[key] = value;
            }
        }
    }

    public string GetVarName(string id)
    {
        // Takes the first config with the given id and gives an empty string when none matches.
        return FlowVarConfigs?.Where(u => u.Id == id).FirstOrDefault()?.Name ?? string.Empty;
    }


    /// <summary>
    /// 获取变量值
    /// </summary>
    /// <param name="var_name"></param>
    /// <returns></returns>
    public object? GetVarValue(string var_name)
    {
        // Looks only at top-level variables; null is returned both for a missing name and for a
        // stored null.
        if (FlowVar.ContainsKey(var_name))
        {
            return FlowVar[var_name];
        }

        return null;
    }

    /// <summary>
    /// Refers to the same dictionary object as its ComplexVars entry, so writes through either are
    /// seen by both until LoadComplexVars replaces that entry.
    /// </summary>
    public Dictionary<string, object>? CurrentComplexVar { get; set; }

    public void SetCurrentComplexVar(string flow_id)
    {
        // An unknown id leaves the previous CurrentComplexVar in place.
        if (ComplexVars.ContainsKey(flow_id))
        {
            CurrentComplexVar = ComplexVars[flow_id];
        }
    }

    /// <summary>
    /// 复杂对象的局部变量
    /// </summary>
    /// <param name="complex_web_id"></param>
    /// <param name="dic"></param>
    public void LoadComplexVars(int complex_web_id, Dictionary<string, VarConfig> dic)
    {
        // Replaces any existing dictionary for this id wholesale; entries whose creation failed
        // hold null despite the null-forgiving operator.
        ComplexVars[complex_web_id.ToString()] = dic.ToDictionary(key => key.Key,
            value => CreateVarDefaultValue(value.Value.vType, value.Value.Value ?? ""))!;
        ComplexVarConfigs[complex_web_id.ToString()] = dic.Values.ToList();
    }

    public void LoadComplexArgs(int id, Dictionary<string, ArgValueConfig> dic)
    {
        // Copies the dictionary but shares the ArgValueConfig objects with the caller.
        ComplexArgs[id.ToString()] = dic.ToDictionary(key => key.Key, value => value.Value);
    }

    public object? GetComplexVarValue(int flow_id, string var_name)
    {
        // An unknown sub-flow and an unknown variable both give null.
        if (ComplexVars.ContainsKey(flow_id.ToString()))
        {
            Dictionary<string, object> vars = ComplexVars[flow_id.ToString()];
            if (vars.ContainsKey(var_name))
            {
                return vars[var_name];
            }
        }

        return null;
    }

    /// <summary>
    /// 往列表中添加一个值
    /// </summary>
    /// <param name="var_name"></param>
    public void AddComplexVarValue(int flow_id, string var_name, object value)
    {
        if (ComplexVars.ContainsKey(flow_id.ToString()))
        {
            Dictionary<string, object> vars = ComplexVars[flow_id.ToString()];
            if (!vars.ContainsKey(var_name)) return;

            var old = vars[var_name];
            // Both values are round-tripped through JSON; the added value must serialize as an
            // array, and the new items come first, so old [1,2] plus [3] gives [3,1,2].
            dynamic? ori = JsonConvert.DeserializeObject<JToken>(JsonConvert.SerializeObject(old));
            var ls = JsonConvert.DeserializeObject<List<object>>(JsonConvert.SerializeObject(value));
            ls!.AddRange(ori);
            // The notification passes the previous value as the old value and the added value as
            // the new value, and it runs before the dictionary entry is replaced.
            VarChangeAct?.Invoke(flow_id, var_name, old, value, "");
            // The stored value becomes a new List of objects, not the variable's original type.
            vars[var_name] = ls;
        }
    }

    /// <summary>
    /// foreach组件 当前值
    /// </summary>
    public object? FLOW { get; set; }

    public int i { get; set; }
    
    /// <summary>
    /// foreach组件当前迭代值
    /// </summary>
    public object? item { get; set; }

    public Dictionary<string, string> ENV
    {
        get
        {
            // Rebuilt from the process environment on every read; a value given to the setter is
            // kept in _env but never returned.
            Dictionary<string, string> env = [];

            foreach (dynamic de in Environment.GetEnvironmentVariables())
            {
                env.Add(de.Key, de.Value);
            }

            //添加特殊文件夹
            var sf = Enum.GetValues(typeof(Environment.SpecialFolder));
            // Aliased enum values print the same name, and TryAdd keeps the first, so an
            // environment variable of the same name also wins over a folder; lookup errors are
            // logged and that folder skipped.
            foreach (var f in sf)
            {
                try
                {
                    var folder = Environment.GetFolderPath((Environment.SpecialFolder)f);
                    env.TryAdd(f.ToString(), folder);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                }
            }

            // Uses the current working directory, which can differ from the executable's location.
            env.TryAdd("ElviTorRoot",Directory.GetCurrentDirectory());

            return env;
        }
        set => _env = value;
    }


    /// <summary>
    /// 获取流程执行参数
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, ArgValueConfig> ToCompileConditionArgs(BaseComponentRunManager baseManager,
        IdConfig identify)
    {
        ///解析表达式
        foreach (var arg in ARG)
        {
            // Updates the ArgValueConfig objects in ARG in place and returns ARG itself, so a
            // second call evaluates the already-evaluated text; types other than "#" and "T" are
            // left untouched.
            if (arg.Value.Type == "#")
            {
                string condition = arg.Value.Value.ToString();

                // The condition result is stored as its string form.
                arg.Value.Value = ScriptCompileEngineExt.ToExecuteCondition(condition, baseManager, identify)
                    .ToString();
            }
            else if (arg.Value.Type == "T")
            {
                string t = arg.Value.Value.ToString()!;
                arg.Value.Value = ScriptCompileEngineExt.ToCompileText(t, baseManager, identify);
            }
        }

        return ARG;
    }
}
