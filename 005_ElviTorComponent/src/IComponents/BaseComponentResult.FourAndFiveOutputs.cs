/*
 * Extends the result-component base to four and five output types. Each level adds one abstract
 * ComponentRun overload for its newest output type, and its BaseComponentRunResult calls the
 * parent's version first. Run converts the raw inputDatas to TS once. The chain then lets the
 * level whose output type name matches CurrentOutputType produce outputDatas. The input type list
 * holds only TS, and the output list names every output type from TR onward, in order.
 */
using ElviTor.Component.Exceptions;
using ElviTor.Component.LogicComponent.Exceptions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElviTor.Component.Common;
using ElviTor.Libs;

namespace ElviTor.Component.IComponents
{
    public abstract class BaseComponentResult<TS, TR, TR1, TR2, TR3, TConfig> : BaseComponentResult<TS, TR, TR1, TR2, TConfig>
    {
        /// <summary>
        /// Called only when CurrentOutputType equals the pretty name of TR3. It receives
        /// default(TS) when the converted input is null.
        /// </summary>
        protected abstract void ComponentRun(TS source, out TR3 result);

        public override List<string> inputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TS))
                };
            }
        }

        /// <summary>
        /// Holds one entry per output type from TR to TR3, matching the ComponentRun overloads
        /// along the chain.
        /// </summary>
        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TR)),
                    CommonFunc.ReadTypeName(typeof(TR1)),
                    CommonFunc.ReadTypeName(typeof(TR2)),
                    CommonFunc.ReadTypeName(typeof(TR3)),
                };
            }
        }

        /// <summary>
        /// inputDatasWithType must be set before the chain runs, because every level reads it.
        /// </summary>
        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS>(inputDatas);
            this.BaseComponentRunResult();
        }

        public override void BaseComponentRunResult()
        {
            // The parent chain runs first, so when TR3 matches, this level's result is the last
            // value written to outputDatas.
            base.BaseComponentRunResult();
            if (GetPrettyTypeName(typeof(TR3)) == CurrentOutputType)
            {
                //通过判断数据源是基本类型还是数组静态数据
                if (inputDatasWithType == null)
                {
                    ComponentRun(default(TS), out var result);
                    this.outputDatas = result;
                    this.IsValid = true;
                }
                else if (inputDatasWithType is TS)
                {
                    ComponentRun((TS)inputDatasWithType, out var result);
                    this.outputDatas = result;
                    this.IsValid = true;
                }
            }
        }
    }

    public abstract class BaseComponentResult<TS, TR, TR1, TR2, TR3, TR4, TConfig> : BaseComponentResult<TS, TR, TR1, TR2, TR3, TConfig>
    {
        /// <summary>
        /// Called only when CurrentOutputType equals the pretty name of TR4, with default(TS) for
        /// null input.
        /// </summary>
        protected abstract void ComponentRun(TS source, out TR4 result);

        public override List<string> inputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TS))
                };
            }
        }

        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TR)),
                    CommonFunc.ReadTypeName(typeof(TR1)),
                    CommonFunc.ReadTypeName(typeof(TR2)),
                    CommonFunc.ReadTypeName(typeof(TR3)),
                    CommonFunc.ReadTypeName(typeof(TR4)),
                };
            }
        }

        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS>(inputDatas);
            this.BaseComponentRunResult();
        }

        public override void BaseComponentRunResult()
        {
            base.BaseComponentRunResult();
            // The same null-or-TS handling as the four-output level, applied to the fifth output
            // type TR4.
            if (GetPrettyTypeName(typeof(TR4)) == CurrentOutputType)
            {
                //通过判断数据源是基本类型还是数组静态数据
                if (inputDatasWithType == null)
                {
                    ComponentRun(default(TS), out var result);
                    this.outputDatas = result;
                    this.IsValid = true;
                }
                else if (inputDatasWithType is TS)
                {
                    ComponentRun((TS)inputDatasWithType, out var result);
                    this.outputDatas = result;
                    this.IsValid = true;
                }
            }
        }
    }
}
