using ElviTor.Component.IComponents;
using ElviTor.Component.LogicComponent;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 自动转object类型
    /// </summary>
    public abstract class AutoObjectComponent<TConfig> : BaseComponent<object, object,TConfig>
    {
    }

}
