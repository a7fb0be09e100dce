using System.Collections.Concurrent;

namespace ElviTor.Libs
{
    /// <summary>
    /// Message coming back from the browser side, matched to a flow run by runid.
    /// </summary>
    public class BrowserReturnModel
    {
        /// <summary>
        /// 当前流程会话id
        /// </summary>
        public int runid { get; set; }
        /// <summary>
        /// Stays false unless the sender sets it.
        /// </summary>
        public bool state { get; set; } = false;

        public string controlid { get; set; }

        public string datatype { get; set; }

        /// <summary>
        /// 接受的任意类型数据，如果datatype为null 则自动设置为 类型全名,object传过来执行后转为jobject类型
        /// </summary>
        public dynamic data { get; set; }

        public string message { get; set; }

        /// <summary>
        /// 是否完成此消息
        /// </summary>
        public bool isEndMsg { get; set; } = true;
    }

    /// <summary>
    /// Message sent to a browser instance. Only runid, controlid and data need to be set; the rest
    /// have defaults.
    /// </summary>
    public class BrowserSendModel
    {
        /// <summary>
        /// 当前流程id
        /// </summary>
        public string runid { get; set; }

        /// <summary>
        /// 当前内容id
        /// </summary>
        public string controlid { get; set; }

        /// <summary>
        /// 当前消息需要控制哪个浏览器实例，不填则自动使用当前消息发送的浏览器窗口
        /// </summary>
        public string winId { get; set; }

        /// <summary>
        /// 传递的数据，禁止包含方法定义
        /// </summary>
        public object data { get; set; }

        /// <summary>
        /// 传递何种模型，不填则会根据数据自动推测
        /// </summary>
        public string datatype { get; set; }

        /// <summary>
        /// 浏览器器插件类型 内核 ，mui  ,借助c#实现  ,0 内核  ，1 mui ， 2 mui多开边框 3 自定义模式
        /// </summary>
        public int browserType { get; set; } = 0;

        /// <summary>
        /// 是否默认加载开发人员窗口 支持window 和web端 默认1 ，2，有些路由通配符需要独立使用
        /// </summary>
        public bool defaultDebugBrowser { get; set; } = false;
    }

    public class CommonBrowserOperate
    {
        /// <summary>
        /// 消息id和浏览器句柄绑定
        /// </summary>
        public static ConcurrentDictionary<string, object> AllBrowserOperate { get; set; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Replies stored by string key. The concurrent dictionary lets threads add and remove
        /// entries without locking.
        /// </summary>
        public static ConcurrentDictionary<string, BrowserReturnModel> AllBrowserReturnMsg { get; set; } = new ConcurrentDictionary<string, BrowserReturnModel>();
    }

    public class CommonBrowserInstance
    {
    }
}
