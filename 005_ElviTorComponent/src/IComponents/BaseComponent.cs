/*
 * Provides the abstract base that every runnable component derives from. Construction runs three
 * virtual configuration hooks, and Execute runs an optional validator, then the derived Init and
 * Run, clearing Islock afterwards. Components share live objects through the Vars.Objects store,
 * keyed by a computed object name. ObjectType decides whether an existing entry is closed and
 * replaced (Create) or must already exist (Set). The GetObjectAsType overloads coerce input data
 * by comparing CurrentInputType with names built by GetPrettyTypeName, and mustache placeholders
 * in configuration JSON are resolved against app resources and UI properties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ElviTor.Common;
using ElviTor.Component.Common;
using ElviTor.Component.Configs;
using ElviTor.Component.Exceptions;
using ElviTor.Component.Models.ComponentConfigs;
using ElviTor.Libs;
using ElviTor.Libs.Models;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// Base component.
    /// </summary>
    public abstract class BaseComponent : BaseComponentInfo, IBaseComponent
    {
        /// <summary>
        /// status
        /// </summary>
        public bool Islock { get; set; }

        /// <summary>
        /// Nothing in this class sets it, so it stays false unless derived code changes it; Execute
        /// logs an informational message after Run when it is false.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// iput data type configs
        /// </summary>
        public abstract List<string> inputTypeConfigs { get; }

        /// <summary>
        /// output data type configs
        /// </summary>
        public abstract List<string> outputTypeConfigs { get; }

        /// <summary>
        /// develop name
        /// </summary>
        public virtual string DevName { get; set; } = string.Empty;

        /// <summary>
        /// icon
        /// </summary>
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// component key
        /// </summary>
        public virtual string Key { get; set; } = string.Empty;

        public virtual string Version { get; set; } = "1.0.0";

        /// <summary>
        /// minimum core version
        /// </summary>
        public virtual string MiniCoreVersion { get; set; } = string.Empty;

        /// <summary>
        /// maximum core version
        /// </summary>
        public virtual string MaxCoreVersion { get; set; } = string.Empty;

        /// <summary>
        /// Acts as a wildcard in the GetObjectAsType overloads: while it holds "System.Object", any
        /// input already of a requested type is returned as is; a specific value must equal the
        /// full pretty name of a type argument, such as
        /// "System.Collections.Generic.List&lt;System.Int32&gt;".
        /// </summary>
        public string CurrentInputType { get; set; } = "System.Object";

        public string CurrentOutputType { get; set; } = "System.Object";

        /// <summary>
        /// Filled together with InputDefaultDatas by AddInputDefaultConfig under the same key, the
        /// full pretty type name of the default object.
        /// </summary>
        public Dictionary<string, InputDataConfig> InputDefaultDataConfigs { get; set; } = new();

        public Dictionary<string, JToken> InputDefaultDatas { get; set; } = new();

        public InputType CurrentObjectNameConfig { get; set; } = new InputType();

        /// <summary>
        /// object type
        /// </summary>
        public ObjectTypeEnum ObjectType { get; set; } = ObjectTypeEnum.Set;

        /// <summary>
        /// Static, so it is shared by every component instance; InitObjectConfig adds at most one
        /// entry per object short name and category, and only from components in Create mode.
        /// </summary>
        public static List<ObjectConfig> AllObjectConfigs { get; set; } = new();

        public ComponentEventConfigCollection ComponentEventConfigs { get; set; } = new ComponentEventConfigCollection();

        /// <summary>
        /// default flow event key
        /// </summary>
        public string flow_event_key { get; set; } = string.Empty;

        /// <summary>
        /// Invoked by InitObjectConfig with the object type; when it is unset nothing is called.
        /// </summary>
        public Action<Type>? AddObjectAutoCompleteConfigAct;

        public Func<string, object, object>? ComponentEvents;
        public Func<ComponentHttpEventsConfig, string>? OnHttpConfigFunc;

        /// <summary>
        /// identity config
        /// </summary>
        public IdConfig Identify { get; set; } = new();

        /// <summary>
        /// Runs the three virtual hooks in this order. Because they run inside the base
        /// constructor, an override sees derived field initializers but not values assigned in the
        /// derived constructor body.
        /// </summary>
        public BaseComponent()
        {
            OnInputDefaultConfig();
            OnEventConfig();
            OnObjectConfig();
        }
        /// <summary>
        /// The compiler fills path with the source file of the call site, so a call without
        /// arguments from a derived component's file returns that file's path, not this one's.
        /// </summary>
        public string GetThisComponentPath([CallerFilePath] string path = "") => path;
        /// <summary>
        /// Create makes SetObject close and replace an existing object of the same name; Set makes
        /// the GetObject methods throw when the object is missing or null; Close gets no special
        /// handling in this class.
        /// </summary>
        public enum ObjectTypeEnum
        {
            Create,
            Set,
            Close,
        }
        public object? inputDatas { get; set; }
        public object? outputDatas { get; set; }
        public object? componentConfig { get; set; }
        public object? inputDatasWithType { get; set; }

        /// <summary>
        /// add input default config
        /// </summary>
        public void AddInputDefaultConfig(object inputData)
        {
            // Both dictionaries use Add, so registering a second default with the same full type
            // name throws ArgumentException; one JToken copy of the input serves both entries.
            string key = GetPrettyTypeName(inputData.GetType());
            JToken value = JToken.FromObject(inputData);
            InputDefaultDatas.Add(key, value);
            InputDefaultDataConfigs.Add(key, value.ToInputDataConfig());
        }

        public virtual void OnInputDefaultConfig() { }


        /// <summary>
        /// Computed from CurrentObjectNameConfig on every read; it is the key used by all
        /// parameterless object methods.
        /// </summary>
        public string CurrentObjectName => CurrentObjectNameConfig.ToGetString(this);

        public ObjectConfig ObjectConfig { get; set; }

        public virtual void OnObjectConfig() { }

        public void InitObjectConfig<T>()
        {
            // The config is created once per instance with the component's category; later calls
            // reuse it and overwrite its type and names.
            if (ObjectConfig == null) ObjectConfig = new ObjectConfig() { Category = Category.ToString() };

            //构建对象配置
            ObjectConfig.ObjectType = ObjectType.ToString();
            ObjectConfig.ObjectName = GetPrettyTypeName(typeof(T), true);
            ObjectConfig.ObjectFullName = GetPrettyTypeName(typeof(T), false);
            // Registers in the shared list only for Create components and only when no entry with
            // the same short name and category exists, so repeated initialisation adds no
            // duplicate. Example: for T = List<int>, ObjectName is "List<Int32>" and
            // ObjectFullName is "System.Collections.Generic.List<System.Int32>".
            if (AllObjectConfigs.Where(u => u.ObjectName == ObjectConfig.ObjectName
                                            &&
                                            u.Category == Category).FirstOrDefault()
                ==
                null
                &&
                ObjectType == ObjectTypeEnum.Create) AllObjectConfigs.Add(ObjectConfig);

            AddObjectAutoCompleteConfigAct?.Invoke(typeof(T));
        }
        public bool SetObject(object obj)
        {
            return SetObject(CurrentObjectName, obj);
        }
        /// <summary>
        /// Always returns true. In Create mode an existing entry that implements IBaseObject is
        /// closed before being replaced; in the other modes an existing entry is overwritten
        /// without closing, and a missing one is added.
        /// </summary>
        public bool SetObject(string name, object obj)
        {
            //判断创建还是操作附着已生成的对象
            if (ObjectType == ObjectTypeEnum.Create && Vars.Objects.ContainsKey(name))
            {
                IBaseObject? baseObject = Vars.Objects[name] as IBaseObject;
                if (baseObject != null) baseObject.Close();

                Vars.Objects[name] = obj;
            }
            else if (Vars.Objects.ContainsKey(name))
            {
                Vars.Objects[name] = obj;
            }
            else
            {
                Vars.Objects.TryAdd(name, obj);
            }
            return true;
        }
        public T GetObject<T>()
        {
            return GetObject<T>(CurrentObjectName);
        }
        /// <summary>
        /// Returns the stored object as T1 if it is one, otherwise as T2, otherwise the boxed
        /// default of T1, which is null for reference types. The Set-mode checks match those of
        /// GetObject&lt;T&gt;(string).
        /// </summary>
        public dynamic GetObject<T1, T2>()
        {
            object? defObj1 = default(T1);
            if (!Vars.Objects.ContainsKey(CurrentObjectName) && ObjectType == ObjectTypeEnum.Set) throw new Exception("Not found " + CurrentObjectName + " object.");

            object? dynObj;
            Vars.Objects.TryGetValue(CurrentObjectName, out dynObj);

            if (dynObj == null && ObjectType == ObjectTypeEnum.Set) throw new Exception(CurrentObjectName + " object is null.");

            if (dynObj is T1)
            {
                defObj1 = (T1)dynObj;
            }
            else
            {
                if (dynObj is T2)
                {
                    defObj1 = (T2)dynObj;
                }
            }
            return defObj1!;
        }
        /// <summary>
        /// Skips the existence and null checks, so a missing name yields null cast to T.
        /// </summary>
        public T GetObjectNotThrowException<T>()
        {
            object? dynObj;
            Vars.Objects.TryGetValue(CurrentObjectName, out dynObj);
            return (T)dynObj!;
        }
        /// <summary>
        /// Only Set mode throws, with separate messages for a missing key and a stored null; in
        /// Create or Close mode a missing object comes back as null cast to T.
        /// </summary>
        public T GetObject<T>(string name)
        {
            if (!Vars.Objects.ContainsKey(name) && ObjectType == ObjectTypeEnum.Set) throw new Exception("Not found " + name + " object.");
            object? dynObj;
            Vars.Objects.TryGetValue(name, out dynObj);
            if (dynObj == null && ObjectType == ObjectTypeEnum.Set) throw new Exception(name + " object is null.");
            return (T)dynObj!;
        }
        /// <summary>
        /// Returns true whether or not the name was present.
        /// </summary>
        public bool DeleteObject(string name)
        {
            object? value;
            Vars.Objects.TryRemove(name, out value);
            return true;
        }
        public bool DeleteObject()
        {
            return DeleteObject(CurrentObjectName);
        }

        /// <summary>
        /// These properties read BaseManager on every access, so BaseManager has to be assigned
        /// before any of them is used.
        /// </summary>
        public BrowserOperate BrowserApiOperate => BaseManager.Browser;

        /// <summary>
        /// Name_CN falls back to name when no localised name is given; Remark is always empty.
        /// </summary>
        public void AddEventConfig(string name, string? name_cn)
        {
            var config = new ComponentEventConfig
            {
                Name = name,
                Name_CN = name_cn ?? name,
                Remark = string.Empty
            };

            ComponentEventConfigs.Add(config);
        }

        public virtual void OnEventConfig() { }

        public virtual void OnCategoryConfig() { }

        public Func<FormEventConfig, BaseResult> OnApplicationEventFunc => BaseManager.AppUIOnEventFunc;

        public Func<FormEventConfig, object> ApplicationPropertiesFunc => BaseManager.AppUIPropertiesFunc;

        public Func<string, bool, object, IdConfig, object> StartEventFlowFunc => BaseManager.AppUIStartEventFlowFunc;


        public Func<string, IdConfig, int, object> ControlFlowEventFunc => BaseManager.AppUIControlEventFlowFunc;


        public ElementManager Element => BaseManager.Element;

        public SystemManager SystemManager => BaseManager.System;

        public ComponentLogger Logger => BaseManager.Logger;

        public VarsManager Vars => BaseManager.Vars;

        /// <summary>
        /// Looked up on each read, so a change of CommonConfigs.CurrentLanguage takes effect at
        /// once; the current language must exist as a key in Languages.AllResources.
        /// </summary>
        public ConcurrentDictionary<string, string> Resources => Languages.AllResources[CommonConfigs.CurrentLanguage];

        public BaseComponentRunManager BaseManager { get; set; }

        public Dictionary<string, StaticFiles> AppResources => BaseManager.AppResources;

        protected virtual void CheckRunValidator()
        {
        }
        /// <summary>
        /// The finally blocks clear Islock on every exit path: validation failure, success or
        /// exception.
        /// </summary>
        public void Execute()
        {
            try
            {

                CheckRunValidator();
            }
            catch (ValidatorException)
            {
                // A ValidatorException ends the run quietly, before Init and Run; any other
                // exception from CheckRunValidator propagates to the caller.
                return;
            }
            finally
            {
                Islock = false;
            }
            try
            {
                // Init always runs before Run; an exception from either is rethrown to the caller
                // after Islock is cleared.
                Init();
                Run();

                if (!IsValid) Logger.Info("Component input or output type not found.");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Islock = false;
            }
        }
        public abstract void Run();
        protected abstract void Init();

        /// <summary>
        /// 将组件配置中的参数进行混编
        /// </summary>
        /// <param name="json"></param>
        protected void ToCombineComponentConfigValue(JToken json)
        {
            // Walks the token tree recursively. Objects and arrays recurse into their children,
            // which for an object are JProperty tokens; a property recurses into an object or
            // array value. Only a string value held directly by a property is rewritten, so a
            // string element inside an array, such as ["{{a}}"], is left unchanged.
            if (json.Type == JTokenType.Object || json.Type == JTokenType.Array)
            {
                foreach (var c_json in json)
                {
                    ToCombineComponentConfigValue(c_json);
                }
            }
            else if (json.Type == JTokenType.Property)
            {
                if (json.First!.Type == JTokenType.Object || json.First!.Type == JTokenType.Array)
                {
                    foreach (var c_json in json.First)
                        ToCombineComponentConfigValue(c_json);
                }
                else if (json.First!.Type == JTokenType.String)
                {
                    // The lock is static, so rewriting is serialised across all component
                    // instances.
                    lock (combineLock)
                    {
                        var data = json.First?.ToString();
                        // Only values containing both "{{" and "}}" are touched. Static resources
                        // are substituted first; the UI path step runs on that result only when it
                        // matches formMustacheRegex, and the final string replaces the property
                        // value.
                        if (data != null && data.Contains("{{") && data.Contains("}}"))
                        {
                            data = data.ToToMustacheCombineStaticResource(AppResources);
                            if (ApplicationComponentExt.formMustacheRegex.Match(data!).Success)
                            {
                                data = data.ToCompileMustacheUiPathConfig(ApplicationPropertiesFunc);
                            }
                            ((JProperty)json).Value = data;
                        }

                    }
                }
            }
        }

        static object combineLock = new object();

        /// <summary>
        /// Returns input unchanged when it already is T and CurrentInputType is "System.Object" or
        /// T's full pretty name; under the same names, other input is converted by a JSON round
        /// trip, for instance a JObject into a T model. Null input, any other CurrentInputType or
        /// any exception during conversion gives default(T).
        /// </summary>
        protected dynamic? GetObjectAsType<T>(dynamic input)
        {
            try
            {
                if (input == null) return default(T);
                if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T),false)) && input is T && input != null) return (T)input;
                else if (CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T),false)) return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(input));
            }
            catch
            {

            }
            return default(T);
        }

        /// <summary>
        /// Direct matches are tried in parameter order, T before T1. The JSON round trip runs only
        /// when CurrentInputType names T or T1 exactly, never for "System.Object". Example: with
        /// "System.Object" and a JObject input that is neither T nor T1, the result is default(T),
        /// unlike the single-type overload.
        /// </summary>
        protected dynamic? GetObjectAsType<T, T1>(dynamic input)
        {
            try
            {
                if (input == null) return default(T);
                if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T),false)) && input is T && input != null) return (T)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T1),false)) && input is T1 && input != null) return (T1)input;
                else if (CurrentInputType == GetPrettyTypeName(typeof(T),false)) return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T1),false)) return JsonConvert.DeserializeObject<T1>(JsonConvert.SerializeObject(input));
            }
            catch
            {

            }
            return default(T);
        }

        /// <summary>
        /// Same order as the two-type overload, extended by T2.
        /// </summary>
        protected dynamic? GetObjectAsType<T, T1, T2>(dynamic input)
        {
            try
            {
                if (input == null) return default(T);
                if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T),false)) && input is T && input != null) return (T)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T1),false)) && input is T1 && input != null) return (T1)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T2))) && input is T2 && input != null) return (T2)input;
                else if (CurrentInputType == GetPrettyTypeName(typeof(T),false)) return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T1),false)) return JsonConvert.DeserializeObject<T1>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T2),false)) return JsonConvert.DeserializeObject<T2>(JsonConvert.SerializeObject(input));
            }
            catch
            {

            }
            return default(T);
        }

        /// <summary>
        /// Same scheme with four candidates: direct casts for T through T3 first, then a JSON round
        /// trip to whichever type CurrentInputType names, checked in the same order.
        /// </summary>
        protected dynamic? GetObjectAsType<T, T1, T2, T3>(dynamic input)
        {
            try
            {
                if (input == null) return default(T);
                if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T),false)) && input is T && input != null) return (T)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T1),false)) && input is T1 && input != null) return (T1)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T2),false)) && input is T2 && input != null) return (T2)input;
                else if ((CurrentInputType == "System.Object" || CurrentInputType == GetPrettyTypeName(typeof(T3),false)) && input is T3 && input != null) return (T3)input;
                else if (CurrentInputType == GetPrettyTypeName(typeof(T),false)) return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T1),false)) return JsonConvert.DeserializeObject<T1>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T2),false)) return JsonConvert.DeserializeObject<T2>(JsonConvert.SerializeObject(input));
                else if (CurrentInputType == GetPrettyTypeName(typeof(T3),false)) return JsonConvert.DeserializeObject<T3>(JsonConvert.SerializeObject(input));
            }
            catch
            {

            }
            return default(T);
        }

        /// <summary>
        /// 获取特定类型名称
        /// </summary>
        protected string GetPrettyTypeName(Type type, bool is_short_name = false)
        {
            // True gives the short Name and false gives FullName. For
            // List<int>, false turns "System.Collections.Generic.List`1[[System.Int32, ...]]" into
            // "System.Collections.Generic.List<System.Int32>", and true turns "List`1" into
            // "List<Int32>".
            var name = is_short_name ? type.Name : type.FullName;
            // A name containing "Collection[[" is returned as the plain short Name without
            // expanding its arguments, whatever is_short_name says.
            if (name.Contains("Collection[["))
            {
                return type.Name;
            }
            // 正则表达式匹配点类型名称
            var match = System.Text.RegularExpressions.Regex.Match(name, @"`\d+");
            // Only the text before the first backtick arity marker is kept. Each generic argument
            // is rendered recursively in the same name style, and the results are joined by commas
            // without spaces.
            if (match.Success)
            {
                // 获取点类型名称
                int index = name.IndexOf(match.Value);
                string result = name.Substring(0, index);

                // 递归解析类型参数
                var types = new List<string>();
                foreach (var genericType in type.GenericTypeArguments)
                {
                    types.Add(GetPrettyTypeName(genericType, is_short_name));
                }

                // 组合类型名称
                return $"{result}<{string.Join(",", types)}>";
            }
            else
            {
                // Non-generic types keep their Name or FullName unchanged.
                return name;
            }

        }

        /// <summary>
        /// Falls back from Identify's WebName to Name and finally to an empty string.
        /// </summary>
        public override string ToString() => Identify?.WebName ?? Name ?? string.Empty;
    }
}
