using System.Collections.Concurrent;
using ElviTor.Component;
using ElviTor.IComponents;
using ElviTor.Libs;

namespace ElviTor.Common
{
    /// <summary>
    /// Sends browser requests through the host's hook, recording each in
    /// CommonBrowserOperate.AllBrowserOperate under its control id; the host puts each reply in
    /// CommonBrowserOperate.AllBrowserReturnMsg under the same id, where the step reads it.
    /// </summary>
    public class BrowserOperate
    {
        public ConcurrentDictionary<string, BrowserReturnModel> BrowserReciveMsgs { get; set; } = new ConcurrentDictionary<string, BrowserReturnModel>();

        public BrowserData Send(BrowserRequest request)
        {
            var actions = request.data?.actions ?? new List<BrowserControl>();
            if (actions.Count == 0)
                CommonBrowserOperate.AllBrowserOperate[request.controlid] = request;
            foreach (var action in actions)
                CommonBrowserOperate.AllBrowserOperate[action.controlid] = request;
            return BaseComponentFuncs.Browser?.SendOperateFunc?.Invoke(request);
        }
    }
}
