namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 系统管理
    /// </summary>
    public class SystemManager
    {
    }

    /// <summary>
    /// 窗口管理
    /// </summary>
    public class DialogManager
    {
    }

    /// <summary>
    /// 系统监听器
    /// </summary>
    public class SystemWatcherManager
    {
    }
}
