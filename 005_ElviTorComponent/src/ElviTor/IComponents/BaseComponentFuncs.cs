/*
 * Holds one shared BrowserFunc through which components reach browser callbacks.
 */
using ElviTor.Component;

namespace ElviTor.IComponents
{
    public class BaseComponentFuncs
    {
        /// <summary>
        /// 浏览器组件功能
        /// </summary>
        public static BrowserFunc Browser { get; set; } = new BrowserFunc();

    }
}
