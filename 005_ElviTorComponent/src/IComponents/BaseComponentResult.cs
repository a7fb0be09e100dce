/*
 * Adds extra result types to a single-input component: one class adds TR1 beside TR, and a second
 * class adds TR2 on top of the first. There is only one input type, so each BaseComponentRunResult
 * checks only CurrentOutputType. It calls the parent version first, then runs its own ComponentRun
 * when the output name matches. A null typed input runs with default(TS).
 */
using System.Collections.Generic;
using ElviTor.Component.Common;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 1入 2出
    /// </summary>
    public abstract class BaseComponentResult<TS, TR, TR1, TConfig>
        : BaseComponent<TS, TR, TConfig>
    {
        /// <summary>
        /// Called only when CurrentOutputType equals TR1's type name; the TR output has no branch
        /// in this class.
        /// </summary>
        protected abstract void ComponentRun(TS source, out TR1 result);

        public override List<string> inputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TS)) }; }
        public override List<string> outputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TR)), CommonFunc.ReadTypeName(typeof(TR1)) }; }

        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS>(inputDatas);
            BaseComponentRunResult();
        }

        public override void BaseComponentRunResult()
        {
            base.BaseComponentRunResult();

            // If the output name matches but inputDatasWithType is non-null and not a TS, neither
            // branch runs and outputDatas and IsValid keep their values from the base call.
            if (GetPrettyTypeName(typeof(TR1), false) == CurrentOutputType)
            {
                if (inputDatasWithType == null)
                {
                    this.ComponentRun(default(TS), out TR1 output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS inputTmp)
                {
                    this.ComponentRun(inputTmp, out TR1 output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
        }
    }

    /// <summary>
    /// 1入 3出
    /// </summary>
    public abstract class BaseComponentResult<TS, TR, TR1, TR2, TConfig>
        : BaseComponentResult<TS, TR, TR1, TConfig>
    {
        protected abstract void ComponentRun(TS source, out TR2 result);

        public override List<string> inputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TS)) }; }
        /// <summary>
        /// Lists the output names as TR, TR1, TR2, extending the parent's two-entry list with the
        /// added type.
        /// </summary>
        public override List<string> outputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TR)), CommonFunc.ReadTypeName(typeof(TR1)), CommonFunc.ReadTypeName(typeof(TR2)) }; }

        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS>(inputDatas);
            BaseComponentRunResult();
        }

        public override void BaseComponentRunResult()
        {
            // This walks the chain: the parent first tries the TR1 branch, then this class tries
            // TR2. A match here overwrites outputDatas.
            base.BaseComponentRunResult();

            if (GetPrettyTypeName(typeof(TR2), false) == CurrentOutputType)
            {
                if (inputDatasWithType == null)
                {
                    this.ComponentRun(default(TS), out TR2 output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS inputTmp)
                {
                    this.ComponentRun(inputTmp, out TR2 output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
        }
    }
}
