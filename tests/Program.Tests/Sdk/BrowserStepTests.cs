/*
 * Drives a browser component end to end with the host side replaced. BaseComponentFuncs.Browser is
 * swapped for a BrowserFunc whose SendOperateFunc records each request. That function also plants
 * the host's reply in CommonBrowserOperate.AllBrowserReturnMsg under the action's controlid, where
 * the step waits for it. NewStep builds a ClickStep bound to a browser stored under the "web"
 * object name. The tests check the request sent, the output, timeouts, a missing browser, closing,
 * and the stop-and-retry path on a busy reply, and restore the swapped statics in finally blocks.
 */
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.IComponents;
using ElviTor.IComponents;
using ElviTor.Libs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Sdk
{
    public class BrowserStepTests
    {
        /// <summary>A browser step as a component author writes one: click, then report the reply's data.</summary>
        private sealed class ClickStep : BrowserComponent<string, string, JObject>
        {
            /// <summary>
            /// How long the step waits for a reply; it is kept small so the timeout case ends
            /// quickly.
            /// </summary>
            protected override int TimeOut { get; set; } = 500;
            protected override int DelayNext { get; set; } = 0;
            public override BrowserAction BrowserAction { get; set; } = BrowserAction.Click;

            protected override void ComponentRun(string source, out string result)
            {
                // BrowserReturnModel holds the reply the host planted; here its data is the
                // selector echoed back.
                result = "clicked " + BrowserReturnModel?.data + " for " + source;
            }
        }

        private static ClickStep NewStep(Browser browser)
        {
            var step = new ClickStep
            {
                BaseManager = new BaseComponentRunManager { Logger = new ComponentLogger(), Browser = new BrowserOperate() },
                CurrentObjectNameConfig = new InputType("web")
            };
            step.Languages.ToLoadLanguage("zh", "{\"Name\":\"Click\"}");
            // This config becomes the action's control object in the request.
            step.componentConfig = JToken.Parse("{\"selector\":\"#ok\"}");
            step.inputDatas = "order-7";
            // A null browser leaves the object missing, for the error-path checks.
            if (browser != null)
            {
                step.BaseManager.Vars.Objects["web"] = browser;
            }
            return step;
        }

        [Fact]
        public void ClickStepSendsTheRequestAndReadsTheHostsReply()
        {
            var oldFuncs = BaseComponentFuncs.Browser;
            var oldOut = Console.Out;
            var sent = new List<BrowserRequest>();
            var reply = new BrowserReturnModel { state = true, data = "#ok", message = "done" };
            var closed = new List<(int, string, int, bool)>();
            try
            {
                BaseComponentFuncs.Browser = new BrowserFunc
                {
                    SendOperateFunc = request =>
                    {
                        sent.Add(request);
                        // The reply is keyed by controlid and is present before the step starts
                        // waiting, as if the host answered at once.
                        if (reply != null) CommonBrowserOperate.AllBrowserReturnMsg[request.data.actions[0].controlid] = reply;
                        return null;
                    },
                    CloseFunc = (runId, winId, type, isDefault) =>
                    {
                        closed.Add((runId, winId, type, isDefault));
                        return true;
                    }
                };
                var browser = new Browser { WinId = "w1", runId = 7, browserType = 0 };

                var step = NewStep(browser);
                step.Execute();
                var request = Assert.Single(sent);
                Assert.Equal("browserControl.replay.start", request.datatype);
                Assert.Equal("w1", request.winId);
                Assert.Equal("click", request.data.actions[0].type);
                Assert.Equal("#ok", (string)((JObject)request.data.actions[0].control)["selector"]);
                Assert.Equal("clicked #ok for order-7", step.outputDatas);
                // The step removes its reply once it has read it, so the shared dictionary does
                // not grow.
                Assert.False(CommonBrowserOperate.AllBrowserReturnMsg.ContainsKey(request.data.actions[0].controlid));

                reply = new BrowserReturnModel { state = false, message = "element missing" };
                var failed = NewStep(browser);
                var ex = Assert.ThrowsAny<Exception>(() => failed.Execute());
                Assert.Contains("element missing", ex.Message);
                // On a failed reply the output is set to an empty string before the exception
                // surfaces.
                Assert.Equal(string.Empty, failed.outputDatas);

                // With no reply the step times out, and a reply arriving later is left untaken.
                reply = null;
                Assert.Contains("Timeout", Assert.ThrowsAny<Exception>(() => NewStep(browser).Execute()).Message);
                var late = sent.Last().data.actions[0].controlid;
                CommonBrowserOperate.AllBrowserReturnMsg[late] = new BrowserReturnModel { state = true };
                // Waiting past the point where the step gave up shows that nothing takes the late
                // reply; TryRemove also clears it from the shared dictionary.
                Thread.Sleep(300);
                Assert.True(CommonBrowserOperate.AllBrowserReturnMsg.TryRemove(late, out _));

                sent.Clear();
                var log = new StringWriter();
                Console.SetOut(log);
                var missing = NewStep(null);
                // With ObjectType Create, a missing browser is logged to the console as an error
                // and the step returns; with the default type it throws. Neither case sends a
                // request.
                missing.ObjectType = BaseComponent.ObjectTypeEnum.Create;
                missing.Execute();
                Assert.Contains("[Error] 操作失败", log.ToString());
                Assert.Empty(sent);
                Assert.Throws<Exception>(() => NewStep(null).Execute());
                Assert.Empty(sent);

                browser.Close();
                // Close passes runId, WinId, browserType and false to CloseFunc.
                Assert.Equal((7, "w1", 0, false), Assert.Single(closed));
                // A fingerprint browser whose local service is down is still closed.
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                // Binding port 0 yields a free port, and stopping the listener leaves nothing
                // listening there.
                var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Close still reaches CloseFunc after the local service refuses the connection.
                new Browser { WinId = "w2", runId = 8, browserType = 2, fbId = 3, fbServerPort = port }.Close();
                Assert.Equal((8, "w2", 2, false), closed[1]);
            }
            finally
            {
                Console.SetOut(oldOut);
                BaseComponentFuncs.Browser = oldFuncs;
            }
        }

        [Fact]
        public void BusyReplyStopsTheRunningTaskAndSendsTheRequestOnce()
        {
            var oldFuncs = BaseComponentFuncs.Browser;
            var sent = new List<string>();
            var ids = new List<string>();
            try
            {
                BaseComponentFuncs.Browser = new BrowserFunc
                {
                    SendOperateFunc = request =>
                    {
                        sent.Add(request.datatype);
                        ids.Add(request.data.actions[0].controlid);
                        // Only the first request gets a busy reply.
                        var busy = sent.Count == 1;
                        CommonBrowserOperate.AllBrowserReturnMsg[request.data.actions[0].controlid] = new BrowserReturnModel
                        {
                            state = !busy,
                            data = "#ok",
                            message = busy ? "replay.start 失败: 已有一个进行中的任务" : "done"
                        };
                        return null;
                    }
                };
                var step = NewStep(new Browser { WinId = "w1" });
                step.Execute();

                // After the busy reply the step sends replay.stop and then repeats replay.start,
                // so start goes out twice in total.
                Assert.Equal(new[] { "browserControl.replay.start", "browserControl.replay.stop", "browserControl.replay.start" }, sent);
                Assert.Equal("clicked #ok for order-7", step.outputDatas);
                // ids[1] is the stop request, and its reply was consumed as well.
                Assert.False(CommonBrowserOperate.AllBrowserReturnMsg.ContainsKey(ids[1]));
            }
            finally
            {
                BaseComponentFuncs.Browser = oldFuncs;
            }
        }
    }
}
