using System;
using System.Collections.Generic;

namespace ElviTor.Component
{
    public class BrowserConfig
    {
        public int timeout { get; set; }
    }
    public class BrowserRequest
    {
        /// <summary>
        /// 运行id
        /// </summary>
        public int runid { get; set; } = 0;
        /// <summary>
        /// 操作类型：get,set
        /// </summary>
        public string datatype { get; set; } = "";
        /// <summary>
        /// 浏览器框架类型：0 winform 浏览器( 兼容性好 ，速度慢) ，1 webview2 浏览器（兼容性一般，速度快） ， 2 fbrowser （兼容性最好，速度快，但依赖指纹浏览器启动） ，3 框架方式(未实现) ，4 传对象
        /// </summary>
        public int browserType { get; set; } = 0;
        /// <summary>
        /// 默认调试浏览器，四种类型打开调试
        /// </summary>
        public bool defaultDebugBrowser { get; set; } = false;
        /// <summary>
        /// 设置动作
        /// </summary>
        public BrowserData data { get; set; } = new BrowserData();


        /// <summary>
        /// 控件类型
        /// </summary>
        public string controlid { get; set; } = "";
        /// <summary>
        /// 窗体类型：？保留
        /// </summary>
        public string winId { get; set; } = "";
        /// <summary>
        ///  其他参数：时间 默认10 秒
        /// </summary>
        public int timeout { get; set; } = 10 * 1000;

        /// <summary>
        /// Set when the object is created, in local time, as text.
        /// </summary>
        public string Time { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
    public class BrowserData
    {
        /// <summary>
        ///  浏览器的设置请求
        /// </summary>
        public List<BrowserControl> actions { get; set; } = new List<BrowserControl>();
        /// <summary>
        /// 其他参数
        /// </summary>
        public object other { get; set; }

        /// <summary>
        /// Milliseconds, 15 seconds by default, separate from the request timeout.
        /// </summary>
        public int timeout { get; set; } = 15 * 1000;

    }
    public class BroserSetting : BrowserData
    {
    }
}
