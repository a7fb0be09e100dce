using System.Collections.Concurrent;
using ElviTor.Component;
using ElviTor.IComponents;
using ElviTor.Libs;

namespace ElviTor.Common
{
    /// <summary>
    /// Sends browser requests through the host's hook; replies for this run arrive in
    /// BrowserReciveMsgs under their control id.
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
