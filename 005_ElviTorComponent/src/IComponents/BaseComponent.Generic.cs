/*
 * Generic component base classes turn the untyped input held by BaseComponent into a typed value,
 * call the subclass's ComponentRun, and store the result in outputDatas with IsValid set to true.
 * Run converts inputDatas into inputDatasWithType, then BaseComponentRunResult compares the
 * declared type names with CurrentInputType and CurrentOutputType to decide which ComponentRun
 * overload to call. The two- and three-input subclasses run the inherited check first and then
 * test their extra input type, so when several overloads match, the one tested last sets
 * outputDatas. Stored configuration is exposed as TConfig, converted from JSON when needed, and
 * handed to ComponentInit by Init.
 */
using ElviTor.Component.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 组件抽象基类
    /// </summary>
    /// <typeparam name="TS">输入源类型（如果输入的类型不匹配则输出类型和输出不变， 如果符合但是输入源类型太模糊如object则输出类型和输出为null）</typeparam>
    /// <typeparam name="TR">输出源类型</typeparam>
    public abstract class BaseComponent<TS, TR, TConfig> : BaseComponent
    {
        /// <summary>
        /// Single-input hook: it receives the typed input, or default(TS) when the input is null,
        /// and must assign result, which BaseComponentRunResult copies into outputDatas.
        /// </summary>
        protected abstract void ComponentRun(TS source, out TR result);

        /// <summary>
        /// Replace makes deserialization overwrite object and collection members instead of merging
        /// into values already created by TConfig's initializers; the ComponentConfig getter uses
        /// these settings.
        /// </summary>
        public JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// 初始化一个组件的抽象基类
        /// </summary>
        public BaseComponent()
        {
            // Full names are compared, so NoConfig is true only when TConfig is exactly the
            // NoConfig type.
            this.NoConfig = typeof(TConfig).FullName == typeof(NoConfig).FullName;
        }

        /// <summary>
        /// When the caller omits the argument, the compiler fills in the source path of the calling
        /// file; an explicit value is returned unchanged.
        /// </summary>
        public static string GetThisComponentPath([CallerFilePath] string path = null)
        {
            return path;
        }

        /// <summary>
        /// 输入类型
        /// </summary>
        public override List<string> inputTypeConfigs
        {
            get
            {
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TS)) };
            }
        }

        /// <summary>
        /// 输出类型
        /// </summary>
        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TR)) };
            }
        }

        /// <summary>
        /// 组件配置
        /// </summary>
        public TConfig ComponentConfig
        {
            get
            {
                // A stored value that is already a TConfig is returned as is, so changes to it
                // persist.
                if (componentConfig is TConfig config)
                {
                    return config;
                }
                else
                {
                    if (componentConfig is JToken token)
                    {
                        // The token is deep-cloned and round-tripped through JSON, so each get
                        // builds a new TConfig and edits to it are lost unless assigned back
                        // through the setter; any other stored value, including null, gives
                        // default.
                        var json = JsonConvert.SerializeObject(token.DeepClone(), jsonSerializerSettings);
                        return JsonConvert.DeserializeObject<TConfig>(json, jsonSerializerSettings);
                    }
                    return default;
                }
            }
            set
            {
                componentConfig = value;
            }
        }

        /// <summary>
        /// 不进行自定义输入输出会直接执行抽象方法传入this.InputDatas
        /// </summary>
        public virtual void BaseComponentRunResult()
        {
            // Nothing runs, and IsValid is left as it was, unless both the input and output type
            // names match or the current type is "System.Object".
            if (GetPrettyTypeName(typeof(TS)) == CurrentInputType || CurrentInputType == "System.Object")
            {
                if (GetPrettyTypeName(typeof(TR)) == CurrentOutputType || CurrentOutputType == "System.Object")
                {
                    // A null input still calls ComponentRun with default(TS), e.g. 0 for int; a
                    // non-null input that is not a TS calls nothing.
                    if (inputDatasWithType is null)
                    {
                        this.ComponentRun(default, out TR output);
                        outputDatas = output;
                        IsValid = true;
                    }
                    else if (inputDatasWithType is TS input)
                    {
                        this.ComponentRun(input, out TR output);
                        outputDatas = output;
                        IsValid = true;
                    }
                }
            }
        }
        /// <summary>
        /// 组件初始化
        /// </summary>
        protected virtual void ComponentInit(TConfig config)
        {

        }

        protected override void Init()
        {
            // Reading through the getter means a JToken configuration is converted to TConfig
            // before ComponentInit sees it.
            ComponentInit(ComponentConfig);
        }

        public override void Run()
        {
            // inputDatasWithType must be set before BaseComponentRunResult reads it, so conversion
            // comes first.
            inputDatasWithType = GetObjectAsType<TS>(inputDatas);
            BaseComponentRunResult();
        }

        /// <summary>
        /// 抛出错误
        /// </summary>
        public void Error(string msg)
        {
            Logger.Error(msg, Identify);
        }
        /// <summary>
        /// 输出调试信息信息
        /// </summary>
        public void Info(string msg)
        {
            // Errors are always logged, while Info messages appear only when Identify.IsShowLog is
            // true.
            if (Identify.IsShowLog)
            {
                Logger.Info(msg, Identify);
            }
        }
    }
    /// <summary>
    /// 输入抽象2类型
    /// </summary>
    public abstract class BaseComponentInput<TS, TS1, TR, TConfig> : BaseComponent<TS, TR, TConfig>
    {
        protected abstract void ComponentRun(TS1 source, out TR result);

        /// <summary>
        /// 输入类型
        /// </summary>
        public override List<string> inputTypeConfigs
        {
            get
            {
                // The list order TS, TS1 follows the order in which BaseComponentRunResult tests
                // the overloads.
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TS)), CommonFunc.ReadTypeName(typeof(TS1)) };
            }
        }


        /// <summary>
        /// 输出类型
        /// </summary>
        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TR)) };
            }
        }

        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS, TS1>(inputDatas);
            BaseComponentRunResult();
        }

        /// <summary>
        /// 不进行自定义输入输出会直接执行抽象方法传入this.InputDatas
        /// </summary>
        public override void BaseComponentRunResult()
        {
            // The TS check runs first; the TS1 check below has no "System.Object" wildcard, so it
            // needs exact name matches.
            base.BaseComponentRunResult();
            if ((GetPrettyTypeName(typeof(TS1)) == CurrentInputType) && GetPrettyTypeName(typeof(TR)) == CurrentOutputType)
            {
                // If the inherited check also matched a null input, ComponentRun is called twice
                // and this call's output is kept.
                if (inputDatasWithType is null)
                {
                    this.ComponentRun(default, out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS1 input)
                {
                    this.ComponentRun(input, out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
        }

    }

    public abstract class BaseComponentInput<TS, TS1, TS2, TR, TConfig> : BaseComponentInput<TS, TS1, TR, TConfig>
    {
        protected abstract void ComponentRun(TS2 source, out TR result);

        /// <summary>
        /// 输入类型
        /// </summary>
        public override List<string> inputTypeConfigs
        {
            get
            {
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TS)), CommonFunc.ReadTypeName(typeof(TS1)), CommonFunc.ReadTypeName(typeof(TS2)) };
            }
        }


        /// <summary>
        /// 输出类型
        /// </summary>
        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>() { CommonFunc.ReadTypeName(typeof(TR)) };
            }
        }

        public override void Run()
        {
            // Conversion here considers all three input types before dispatching.
            inputDatasWithType = GetObjectAsType<TS, TS1, TS2>(inputDatas);
            BaseComponentRunResult();
        }

        /// <summary>
        /// 不进行自定义输入输出会直接执行抽象方法传入this.InputDatas
        /// </summary>
        public override void BaseComponentRunResult()
        {
            // Checks run in the order TS, TS1, TS2; a later match overwrites outputDatas from an
            // earlier one.
            base.BaseComponentRunResult();
            if ((GetPrettyTypeName(typeof(TS2)) == CurrentInputType) && GetPrettyTypeName(typeof(TR)) == CurrentOutputType)
            {
                if (inputDatasWithType is null)
                {
                    this.ComponentRun(default, out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS2 input)
                {
                    this.ComponentRun(input, out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
        }

    }
}
