using ElviTor.Component;

namespace test
{
    /// <summary>
    /// Holds the two operands and the operation selector.
    /// </summary>
    public class ComponentConfig
    {
        /// <summary>
        /// 数值 A
        /// </summary>
        public InputType numA { get; set; } = new InputType();

        /// <summary>
        /// 数值 B
        /// </summary>
        public InputType numB { get; set; } = new InputType();

        /// <summary>
        /// 运算类型
        /// </summary>
        public int type { get; set; } = 1;

    }
}
