using ElviTor.Component.IComponents;
using ElviTor.Libs;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Newtonsoft.Json;

namespace ElviTor.Component
{
    /// <summary>
    /// Renders {{...}} templates and evaluates JavaScript expressions against the variables a step
    /// sees: the set that VarsManager.BeforeSetCurrentVars builds for it. A manager whose
    /// ToCompileTextFunc or ToCompileConditionFunc is set does the work itself.
    /// </summary>
    public static class ScriptCompileEngineExt
    {
        /// <summary>
        /// isForceFlowVars: the variables of the calling flow rather than the sub-flow's own.
        /// condition_level is passed on by nested conditions and not used here.
        /// </summary>
        public static string ToCompileText(this string text, BaseComponentRunManager baseManager, IdConfig identify, bool isForceFlowVars = true, int condition_level = 0)
        {
            if (baseManager.ToCompileTextFunc != null)
            {
                return baseManager.ToCompileTextFunc(text, baseManager, identify, isForceFlowVars, condition_level);
            }
            if (!(text.Contains("{{") && text.Contains("}}")))
            {
                return text;
            }
            var vars = baseManager.Vars.BeforeSetCurrentVars(baseManager, identify, isForceFlowVars);
            return Common.MustacheExt.compiler.Compile(text).Render(vars);
        }

        /// <summary>
        /// Each variable is a global of the script, given as its JSON value so that dictionaries
        /// read as objects and lists as arrays; the completion value is returned.
        /// </summary>
        public static JsValue ToExecuteCondition(this string condition, BaseComponentRunManager baseManager, IdConfig identify, bool isForceFlowVars = true, int condition_level = 0)
        {
            if (baseManager.ToCompileConditionFunc != null)
            {
                return baseManager.ToCompileConditionFunc(condition, baseManager, identify, isForceFlowVars, condition_level);
            }
            var engine = new Engine();
            var parser = new JsonParser(engine);
            foreach (var item in baseManager.Vars.BeforeSetCurrentVars(baseManager, identify, isForceFlowVars))
            {
                JsValue value;
                try
                {
                    value = parser.Parse(JsonConvert.SerializeObject(item.Value));
                }
                catch
                {
                    value = JsValue.FromObject(engine, item.Value);
                }
                engine.SetValue(item.Key, value);
            }
            return engine.Execute(condition).GetCompletionValue();
        }
    }
}
