/*
 * Reads two numbers from the configuration, applies the arithmetic operation chosen by the
 * configured type code, and logs the outcome.
 */
using System;
using ElviTor.Component;
using ElviTor.Component.IComponents;

namespace test
{
    public class Component : BaseComponent<object,double,ComponentConfig>
    {
        protected override void ComponentRun(object source, out double result)
        {
            // Assigned first so the out parameter holds zero when no case matches or the operation
            // throws.
            result = 0;
            var numA = ComponentConfig.numA.ToGetDouble(this);
            var numB=ComponentConfig.numB.ToGetDouble(this);
            

            try
            {
                HyyArithmetic.Arithmetic arithmetic = new HyyArithmetic.Arithmetic();
                // Codes 1 to 4 select add, subtract, multiply and divide; for example, type 5 with
                // A=3 and B=2 leaves the result at 0.
                switch (ComponentConfig.type)
                {
                    case 1:
                        result = arithmetic.Add(numA, numB); break;
                    case 2:
                        result=arithmetic.Subtract(numA, numB); break;
                    case 3:
                        result=arithmetic.Multiply(numA, numB); break;
                    case 4:
                        result=arithmetic.Divide(numA, numB); break;
                }
                Logger.Info($"计算结果：{result}");
            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown, so the method returns normally with
                // a result of zero.
                Info("运算异常："+ex.Message);
            }
        }
    }
}
