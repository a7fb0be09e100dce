/*
 * Gives a component two source types (TS, TS1) and two result types (TR, TR1) on top of a
 * BaseComponent built on TS and TR. Run converts inputDatas into inputDatasWithType, then
 * BaseComponentRunResult runs the base handling and picks the ComponentRun overload whose input
 * and output type names match CurrentInputType and CurrentOutputType. Subclasses supply the three
 * extra pairings; TS-to-TR has no branch here.
 */
using System.Collections.Generic;
using ElviTor.Component.Common;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 输入 输出 都为2个
    /// </summary>
    public abstract class BaseComponentInputResult<TS, TS1, TR, TR1, TConfig>
        : BaseComponent<TS, TR, TConfig>
    {
        /// <summary>
        /// Overload resolution on the data never picks among these; BaseComponentRunResult chooses
        /// one by comparing type names.
        /// </summary>
        protected abstract void ComponentRun(TS1 source, out TR result);

        protected abstract void ComponentRun(TS source, out TR1 result);

        protected abstract void ComponentRun(TS1 source, out TR1 result);

        public override List<string> inputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TS)), CommonFunc.ReadTypeName(typeof(TS1)) }; }
        public override List<string> outputTypeConfigs { get => new List<string> { CommonFunc.ReadTypeName(typeof(TR)), CommonFunc.ReadTypeName(typeof(TR1)) }; }

        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TS, TS1>(inputDatas);
            BaseComponentRunResult();
        }

        public override void BaseComponentRunResult()
        {
            // The base call runs first, so outputDatas and IsValid from a matching branch below
            // are the values left in place.
            base.BaseComponentRunResult();
            // Branches are tried in order and only the first match runs. For example, input named
            // as TS1 with output named as TR selects the second branch. With no matching pair, or
            // a non-null input that is not the chosen type, outputDatas and IsValid are not
            // changed here.
            if (GetPrettyTypeName(typeof(TS), false) == CurrentInputType && GetPrettyTypeName(typeof(TR1), false) == CurrentOutputType)
            {
                // A null typed input still runs the component with default(TS) and marks the
                // result valid.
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
            else if (GetPrettyTypeName(typeof(TS1), false) == CurrentInputType && GetPrettyTypeName(typeof(TR), false) == CurrentOutputType)
            {
                if (inputDatasWithType == null)
                {
                    this.ComponentRun(default(TS1), out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS1 inputTmp)
                {
                    this.ComponentRun(inputTmp, out TR output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
            else if (GetPrettyTypeName(typeof(TS1), false) == CurrentInputType && GetPrettyTypeName(typeof(TR1), false) == CurrentOutputType)
            {
                if (inputDatasWithType == null)
                {
                    this.ComponentRun(default(TS1), out TR1 output);
                    outputDatas = output;
                    IsValid = true;
                }
                else if (inputDatasWithType is TS1 inputTmp)
                {
                    this.ComponentRun(inputTmp, out TR1 output);
                    outputDatas = output;
                    IsValid = true;
                }
            }
        }
    }
}
