/*
 * Runs one browser automation step as a component. Run converts the input and fetches a Browser.
 * It then builds a BrowserRequest from BrowserAction, the config and the batch flag, and sends it
 * through BrowserApiOperate. It polls the shared CommonBrowserOperate.AllBrowserReturnMsg for a
 * reply keyed by a fresh 32-character id. A reply saying another task is running triggers one stop
 * request and a resend, and other failures throw. Afterwards the output chain runs and the thread
 * pauses DelayNext milliseconds. The four-argument subclass adds a second output type.
 */
using ElviTor.Component.Exceptions;
using ElviTor.Component.LogicComponent.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ElviTor.Component.Common;
using ElviTor.Libs;

namespace ElviTor.Component.IComponents
{
    public abstract class BrowserComponent<TSource, TResult, TConfig> : BaseComponent<TSource, TResult, TConfig>
    {
        /// <summary>
        /// Milliseconds. This is the timeout sent with single-action requests, and the local wait
        /// adds 2000 to it, so 30000 gives a wait of up to 32000 ms.
        /// </summary>
        protected virtual int TimeOut { get; set; } = 30000;
        /// <summary>
        /// Milliseconds that Run sleeps after a step completes. SetDelay ignores negative values.
        /// </summary>
        protected virtual int DelayNext { get; set; } = 300;
        protected bool IsOverride = false;

        /// <summary>
        /// Chooses the request shape. Destroy, Init and Setting each have their own datatype, None
        /// needs no browser, and any other member is sent as a named single action.
        /// </summary>
        public virtual BrowserAction BrowserAction { get; set; }


        /// <summary>
        /// When true, ComponentConfig is sent as a whole list of BrowserControl actions instead of
        /// one action built from BrowserAction.
        /// </summary>
        public virtual bool IsBatchAction { get; set; } = false;

        /// <summary>
        /// Replaced by the supplied browser's browserType whenever a Browser is present.
        /// </summary>
        protected virtual int BrowserType { get; set; } = 0;

        /// <summary>
        /// Holds the latest reply. It is cleared before each attempt and replaced by a failure
        /// model if still null at the end.
        /// </summary>
        protected virtual BrowserReturnModel BrowserReturnModel { get; set; } = null;

        [Obsolete]
        protected virtual object BeforeRequest(TSource source)
        {
            return source;
        }

        protected virtual List<string> SetNullProperties()
        {
            return new List<string>();
        }

        /// <summary>
        /// Hook whose result becomes the payload: data.other for Init and Setting, or the control's
        /// control field for other single actions. If it throws, outputDatas is cleared and the
        /// exception propagates.
        /// </summary>
        protected virtual object InitBrowserConfig(TConfig config)
        {
            return config;
        }

        protected virtual void SetDelay(int delay)
        {
            if (delay >= 0)
            {
                this.DelayNext = delay;
            }
        }

        protected virtual void EndRequest()
        {
        }

        private void InitBrowser()
        {
            if (this.BrowserAction == BrowserAction.None)
            {
                return;
            }
            List<BrowserControl> controls = new List<BrowserControl> {

                   new BrowserControl()
            };
            controls[0].controlid = Guid.NewGuid().ToString("N").ToLower();

            var request = new BrowserRequest
            {
                data = new BrowserData()
                {
                    actions = controls
                },
                datatype = "browserControl.replay.new"
            };

            BrowserApiOperate.Send(request);
            int timeOutOperate = this.TimeOut;
            var task = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {

                        if (!BaseManager.Browser.BrowserReciveMsgs.ContainsKey(controls[0].controlid))
                        {
                            Thread.Sleep(200);
                            continue;
                        }

                        BrowserReturnModel msg = new BrowserReturnModel();
                        try
                        {
                            BaseManager.Browser.BrowserReciveMsgs.TryRemove(controls[0].controlid, out msg);
                            CommonBrowserOperate.AllBrowserOperate.TryRemove(controls[0].controlid, out _);
                        }
                        catch (Exception e) { }
                        break;
                    }
                    catch (Exception e) { }

                }
            });
            task.Wait(timeOutOperate);
        }

        /// <summary>
        /// Sends one request and waits for its reply. After a busy reply it stops the running task
        /// and resends once with a new id. Any failure clears outputDatas and rethrows.
        /// </summary>
        protected virtual void BrowserRunMain(Browser browser)
        {
            var resetStop = 0;
            object config = null;
            try
            {
                config = this.InitBrowserConfig(this.ComponentConfig);
            }
            catch (Exception e)
            {
                this.outputDatas = string.Empty;
                throw e;
            }
            do
            {

                try
                {

                    this.BrowserReturnModel = null;
                    var controls = new List<BrowserControl>
                    {
                        new BrowserControl()
                    };
                    // This one id ties together the control, the request and the reply lookup in
                    // WaitBrowserResultMessage.
                    var guid = Guid.NewGuid().ToString().Replace("-", "");
                    controls[0].controlid = guid;


                    var request = new BrowserRequest();
                    request.winId = browser?.WinId;
                    // Only a component whose CurrentObjectName is exactly "Browser1" asks for the
                    // default debug browser.
                    if (this.CurrentObjectName == "Browser1")
                    {
                        request.defaultDebugBrowser = true;
                    }
                    if (browser != null)
                    {
                        this.BrowserType = browser.browserType;
                    }

                    request.browserType = this.BrowserType;

                    // Without a browser, only BrowserAction.None proceeds. This early return skips
                    // EndRequest and the final log, and leaves BrowserReturnModel null.
                    if (browser == null && this.BrowserAction != BrowserAction.None)
                    {
                        this.Logger.Error("操作失败");
                        return;
                    }

                    if (IsBatchAction)
                    {
                        // ComponentConfig must be a List<BrowserControl> here. Any other type
                        // yields null, the foreach below throws, and the catch clears outputDatas
                        // and rethrows.
                        controls = this.ComponentConfig as List<BrowserControl>;
                        request.data = new BrowserData() { actions = controls };
                        foreach (var item in controls)
                        {
                            // Every batch action shares the same id, so a single reply keyed by it
                            // is awaited for the whole batch.
                            item.controlid = guid;
                        }
                        request.datatype = "browserControl.replay.start";
                        // Batch requests use a fixed 25000 ms instead of TimeOut.
                        request.timeout = 25000;
                    }
                    else
                    {

                        switch (this.BrowserAction)
                        {



                            case BrowserAction.Destroy:
                                request.datatype = "browserControl.replay.destroy";

                                request.data = new BrowserData
                                {
                                    actions = controls,
                                    timeout = this.TimeOut
                                };
                                request.timeout = TimeOut;

                                break;
                            // Init and Setting carry the converted config in data.other with no
                            // actions. The id therefore goes on request.controlid.
                            case BrowserAction.Init:
                            case BrowserAction.Setting:
                                request.datatype = "browserControl.replay.new";

                                request.data = new BrowserData
                                {

                                    other = config
                                };
                                request.controlid = guid;
                                request.timeout = TimeOut;

                                break;
                            default:
                                string actionName = this.BrowserAction.ToString();
                                // Lower-cases only the first character of the enum member name, so
                                // "AbC" becomes "abC". The result is used as the control type.
                                actionName = actionName[0].ToString().ToLower() + actionName.Substring(1, actionName.Length - 1);
                                controls[0].type = actionName;
                                controls[0].control = config;

                                request.data = new BrowserData
                                {
                                    actions = controls,
                                    timeout = TimeOut
                                };
                                request.datatype = "browserControl.replay.start";

                                request.timeout = TimeOut;
                                break;
                        }
                    }
                    BrowserApiOperate.Send(request);

                    // Blocks for up to TimeOut plus 2000 ms. A null result means no reply arrived
                    // in that time.
                    this.BrowserReturnModel = this.WaitBrowserResultMessage(guid, request.datatype);
                    // A missing reply or a false state throws, except the reply that another
                    // task is running, which stops that task and sends the request again below.
                    if (this.BrowserReturnModel == null || !this.BrowserReturnModel.state && this.BrowserReturnModel.message != "replay.start 失败: 已有一个进行中的任务")
                    {
                        throw new Exception(this.BrowserReturnModel == null ? $@"Timeout no response data." : $@"BrowserException:" + this.BrowserReturnModel.message);
                    }

                    // The stop request gets its own id and its own wait, and its reply replaces
                    // BrowserReturnModel. The loop then resends the original action with a fresh
                    // guid.
                    if (this.BrowserReturnModel.state == false && this.BrowserReturnModel.message == "replay.start 失败: 已有一个进行中的任务")
                    {
                        List<BrowserControl> stopControl = new List<BrowserControl>
                        {
                            new BrowserControl()
                        };
                        var stopGuid = Guid.NewGuid().ToString().Replace("-", "");
                        stopControl[0].controlid = stopGuid;
                        var stopRequest = new BrowserRequest()
                        {
                            data = new BrowserData() { actions = stopControl },
                            datatype = "browserControl.replay.stop"
                        };
                        // The stop-and-retry runs at most once: resetStop goes 0 to 1, a second
                        // hit resets it to 0, and the loop ends; so does any other reply.
                        if (resetStop >= 1)
                        {
                            resetStop = 0;
                            continue;
                        }
                        BrowserApiOperate.Send(stopRequest);
                        resetStop++;
                        this.BrowserReturnModel = this.WaitBrowserResultMessage(stopGuid, stopRequest.datatype);
                    }
                    else
                    {
                        resetStop = 0;
                    }

                }
                catch (Exception e)
                {
                    // Clears outputDatas before rethrowing, so a failed step leaves an empty
                    // string rather than earlier output.
                    this.outputDatas = string.Empty;
                    throw e;
                }

            } while (resetStop >= 1);
            // Guards the log line below against a null reply.
            if (this.BrowserReturnModel == null)
            {
                this.BrowserReturnModel = new BrowserReturnModel { state = false, message = "浏览器未响应或者超时" };
            }
            // A no-op hook here. It runs only when the step neither threw nor returned early.
            this.EndRequest();
            this.Logger.Info(!this.BrowserReturnModel.state ? $@"操作失败:" + this.BrowserReturnModel.message : $@"操作成功");

        }

        /// <summary>
        /// Polls the shared reply dictionary every 100 ms on a background task for the entry keyed
        /// by guid. It removes that entry and the matching AllBrowserOperate entry, and returns the
        /// reply, or null if none came in time.
        /// </summary>
        private BrowserReturnModel WaitBrowserResultMessage(string guid, string dataType = "")
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            BrowserReturnModel msg = null;
            var task = Task.Factory.StartNew(() =>
            {
                while (stopwatch.IsRunning)
                {
                    try
                    {
                        if (!CommonBrowserOperate.AllBrowserReturnMsg.ContainsKey(guid))
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        try
                        {
                            CommonBrowserOperate.AllBrowserReturnMsg.TryRemove(guid, out msg);
                            this.BrowserReturnModel = msg;
                            CommonBrowserOperate.AllBrowserOperate.TryRemove(guid, out _);
                        }
                        catch (Exception e) { }
                        break;
                    }
                    catch (Exception e) { }

                }
            });
            // Wait returns false on timeout, so a missing reply shows up as a null msg; stopping the
            // stopwatch then ends the polling, so a late reply is not taken by this wait.
            task.Wait(this.TimeOut + 2000);
            stopwatch.Stop();
            if (task.IsCanceled || msg == null)
            {
                // Elapsed time is logged in whole seconds, so 32000 ms shows as 32.
                this.Logger.Info($@"Request :{guid} time:{stopwatch.ElapsedMilliseconds / 1000} 请求未响应！");
            }

            if (task.IsCanceled)
            {
                return null;
            }
            return msg;

        }

        /// <summary>
        /// Converts the input, sends the browser request, computes outputs, then pauses DelayNext
        /// ms. A BrowserException is only logged, which skips the output step and the pause. Every
        /// other exception propagates.
        /// </summary>
        public override void Run()
        {
            inputDatasWithType = GetObjectAsType<TSource>(inputDatas);
            try
            {
                // A null browser is handled in BrowserRunMain, where only BrowserAction.None goes
                // on to send a request.
                Browser requestBrowser = this.GetObject<Browser>();
                this.BrowserRunMain(requestBrowser);
                this.BaseComponentRunResult();
                Thread.Sleep(this.DelayNext);
            }
            catch (BrowserException eb)
            {
                this.Logger.Info(eb.Message);
            }
            catch (BaseLogicException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        protected override void Init()
        {
            this.ComponentInit(this.ComponentConfig);
        }
    }

    /// <summary>
    /// Adds a second output type TR1 on top of the single-output browser component.
    /// </summary>
    public abstract class BrowserComponent<TS, TR, TR1, TConfig> : BrowserComponent<TS, TR, TConfig>
    {
        protected abstract void ComponentRun(TS source, out TR1 result);
        public override List<string> inputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TS))
                };
            }
        }
        public override List<string> outputTypeConfigs
        {
            get
            {
                return new List<string>()
                {
                    CommonFunc.ReadTypeName(typeof(TR)),
                    CommonFunc.ReadTypeName(typeof(TR1))
                };
            }
        }


        public override void BaseComponentRunResult()
        {
            base.BaseComponentRunResult();
            // The cast is unchecked. inputDatasWithType must be a TS, or null when TS is a
            // reference type, and IsValid is not set at this level.
            if (GetPrettyTypeName(typeof(TR1)) == CurrentOutputType)
            {
                ComponentRun((TS)inputDatasWithType, out TR1 result);
                this.outputDatas = result;
            }
        }
    }


}
