/*
 * Evaluates a three-part condition to a boolean: left side A, operator B and right side C. For the
 * Contains, StartWith and EndWith operators, the executed values of both sides are compared
 * directly. For any other operator, the operator is joined with the text of both sides into one
 * expression string, which is executed and read as a boolean.
 */
using ElviTor.Component.IComponents;
using ElviTor.Libs;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ElviTor.Component.LogicComponent
{
    public class ABCCondition
    {
        /// <summary>
        /// A and C are resolved the same way by ACCondition.ToGetCondition, while B only holds the
        /// operator text.
        /// </summary>
        public ACCondition A { get; set; } = new ACCondition();
        public BCondition B { get; set; } = new BCondition();
        public ACCondition C { get; set; } = new ACCondition();
        public void ToCondition(Vars vars, int complex_web_id, Func<FormEventConfig, object> applicationPropertiesFunc)
        {

        }
        public bool ToConditionBoolean(BaseComponentRunManager baseManager, string logic_type, IdConfig identify)
        {
            var condition_text = string.Empty;
            try
            {
                // Both sides are executed before the operator is inspected, so a failure here is
                // reported by the catch below with an empty condition text.
                dynamic left = A.ToGetCondition(baseManager, identify).ToExecuteCondition(baseManager, identify).ToObject();
                dynamic right = C.ToGetCondition(baseManager, identify).ToExecuteCondition(baseManager, identify).ToObject();
                // The operator is matched by substring, so "!Contains" also lands here and its
                // leading "!" negates the result; Contains is tested before StartWith and EndWith.
                // The calls are dynamic and dispatch on the runtime type of left. Example: left
                // "abc", right "b" and operator "!Contains" give true, which becomes false.
                if (B.@operator.Contains("Contains"))
                {
                    dynamic result = left.Contains(right);
                    if (B.@operator.StartsWith("!"))
                    {
                        result = !result;
                    }
                    return result;
                }
                else if (B.@operator.Contains("StartWith"))
                {
                    dynamic result = left.StartsWith(right);
                    if (B.@operator.StartsWith("!"))
                    {
                        result = !result;
                    }
                    return result;
                }
                else if (B.@operator.Contains("EndWith"))
                {
                    dynamic result = left.EndsWith(right);
                    if (B.@operator.StartsWith("!"))
                    {
                        result = !result;
                    }
                    return result;
                }
                // Operators in this list take no right side. When A.type is "expression", the
                // operator and C are both dropped, so A's text must be a whole expression.
                // Example: A "x", operator ">" and C "1" give "x > 1 ".
                if ((new List<string>() { "===true", "!=null", "===false", "==null", "==''", "!=''" }).Contains(B.@operator))
                {
                    condition_text = A.ToGetCondition(baseManager, identify) + " " + (A.type == "expression" ? "" : B.@operator.ToLower()) + " ";
                }
                else
                {
                    condition_text = A.ToGetCondition(baseManager, identify) + " " + (A.type == "expression" ? "" : B.@operator.ToLower()) + " " + (A.type == "expression" ? "" : C.ToGetCondition(baseManager, identify, B.@operator));
                }
                if (!string.IsNullOrEmpty(condition_text))
                {
                    if (condition_text.Trim() == "False" || condition_text.Trim() == "True")
                    {
                        condition_text = condition_text.ToLower();
                    }
                    return condition_text.ToExecuteCondition(baseManager, identify).AsBoolean();
                }
            }
            catch (Exception ex)
            {
                // A failure is rethrown as a plain Exception whose message carries the original
                // message and the assembled text.
                throw new Exception("Condition error: " + ex.Message + " conditon:" + condition_text);
            }

            return false;
        }
    }

    public class ACCondition
    {
        public bool open { get; set; }
        public bool show { get; set; } = true;
        public string type { get; set; } = "object";
        public ObjectCondition @object { get; set; } = new ObjectCondition();

        public string condition { get; set; } = "";
        /// <summary>
        /// The listed operators yield an empty string, "formPreComponentInput" yields FLOW,
        /// "object" yields the inner condition, and any other type yields the condition property.
        /// An inner type "T" is quoted before ToCompileText, so abc becomes 'abc'.
        /// </summary>
        public string ToGetCondition(BaseComponentRunManager baseManager, IdConfig idConfig, string @operator = "")
        {
            if (@operator == "===True" || @operator == "===False" || @operator == "==null" || @operator == "!==null" || @operator == "==''" || @operator == "!=''")
            {
                return "";
            }
            if (this.type == "formPreComponentInput")
            {
                return "FLOW";
            }
            if (this.type == "object")
            {
                if (this.@object.type == "T")
                {
                    return ("'" + this.@object.condition + "'").ToCompileText(baseManager, idConfig, false);
                }
                else
                {
                    return this.@object.condition;
                }
            }
            return this.condition;
        }
    }
    public class ObjectCondition
    {
        public string type { get; set; } = "#";
        public string condition { get; set; } = string.Empty;
    }
    public class BCondition
    {
        public bool show { get; set; } = true;
        public string @operator { get; set; } = string.Empty;
    }
}
