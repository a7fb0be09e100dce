/*
 * Wraps one Appium session for an Android or iOS device. Most command methods go through
 * ExecuteWithReconnect, which retries once on a fresh session when the error text looks like a
 * lost or timed-out session. The constructor opens the session, then starts a thread-pool timer
 * that sends a throwaway request every 30 seconds. Value-returning methods set their result inside
 * the retried lambda, so a swallowed error leaves the local default: null, an empty string or
 * false. SlideOrDrag carries the start and end of a gesture, each given as an element or as
 * coordinates. Quit stops the timer and ends the session.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Appium;
using OpenQA.Selenium.Appium.Android;
using OpenQA.Selenium.Appium.Enums;
using OpenQA.Selenium.Appium.Interfaces;
using OpenQA.Selenium.Appium.iOS;
using OpenQA.Selenium.Appium.MultiTouch;
using OpenQA.Selenium.Remote;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// AppiumDriver工具
    /// </summary>
    public class MyAppiumDriver
    {

        /// <summary>
        /// Kept so InitializeDriver can build an identical session again after a reconnect.
        /// </summary>
        private readonly AppiumOptions _options;            // 配置选项
        private readonly Uri _uri;                          // Appium 服务器的地址
        /// <summary>
        /// ReinitializeDriver replaces this field. The lambdas read the field when they run, so the
        /// retried action in ExecuteWithReconnect runs against the new session.
        /// </summary>
        private AppiumDriver<AppiumWebElement> _driver;     // AppiumDriver 实例
        /// <summary>
        /// Disposed only by Quit.
        /// </summary>
        private Timer _timer;                               // 定时器，用于发送心跳

        public MyAppiumDriver(Uri uri, AppiumOptions options)
        {
            _options = options;
            _uri = uri;
            // The session is opened before the timer exists, so the first heartbeat, 30 seconds
            // later, finds a driver.
            InitializeDriver();
            // 启动定时器，每 30 秒执行一次任务
            _timer = new Timer(SendHeartbeat, null, 30000, 30000);
        }

        // 初始化Driver
        private void InitializeDriver()
        {
            // Only the exact lowercase "ios" selects an iOS session. "android", any other text
            // such as "iOS", and null all fall to the Android driver.
            switch (_options.PlatformName)
            {
                case "ios":
                    break;
                case "android":
                default:
                    _driver = new AndroidDriver<AppiumWebElement>(_uri, _options);
                    return;
            }
            // Reached only from the "ios" case, whose break skips the early return in the default
            // branch.
            _driver = new IOSDriver<AppiumWebElement>(_uri, _options);

        }

        public void Press(AppiumWebElement element)
        {
            ExecuteWithReconnect(() =>
            {
                var touch = new TouchAction(_driver);
                // Press followed at once by Release, with no wait between them, performs a tap on
                // the element.
                touch.Press(element).Release().Perform();
            });
        }
        public void Press(double x, double y)
        {
            ExecuteWithReconnect(() =>
            {
                var touch = new TouchAction(_driver);
                // Same tap as the element overload, at a point instead of an element.
                touch.Press(x, y).Release().Perform();
            });
        }
        public object GetScreenSize()
        {
            try
            {
                // The capability is expected as WIDTHxHEIGHT: "1080x2340" splits into Width 1080
                // and Height 2340.
                var size = _driver.Capabilities["deviceScreenSize"].ToString();
                var sizes = size.Split("x");
                int screenWidth = int.Parse(sizes[0]);
                int screenHeight = int.Parse(sizes[1]);
                return new
                {
                    Width = screenWidth,
                    Height = screenHeight
                };
            }
            catch (Exception)
            {
                // Any failure, such as a missing capability, a value without "x" or non-numeric
                // parts, gives 1024 by 960. No reconnect is tried here. The result is an anonymous
                // object, so callers read Width and Height through dynamic or reflection.
                return new { Width = 1024, Height = 960 };
            }
        }
        public bool IsAppInstalled(string appId)
        {
            bool isAppInstalled = false;
            // Stays false when the call fails and the error is swallowed, so false means either
            // not installed or no answer.
            ExecuteWithReconnect(() => { isAppInstalled = _driver.IsAppInstalled(appId); });
            return isAppInstalled;
        }
        public ICapabilities Capabilities()
        {
            // Read without the reconnect wrapper. After a reconnect it reflects the new session.
            return _driver.Capabilities;
        }

        public void LongPress(AppiumWebElement element)
        {
            ExecuteWithReconnect(() =>
            {
                var touch = new TouchAction(_driver);
                // Holds on the element, then releases in place.
                touch.LongPress(element).Release().Perform();
            });
        }
        public void SendKey(AppiumWebElement element, string key)
        {
            ExecuteWithReconnect(() =>
            {
                // The element belongs to the session that found it. A retry after a reconnect
                // still uses this same element object.
                element.SendKeys(key);
            });
        }
        public void SlideElement(SlideOrDrag model)
        {
            ExecuteWithReconnect(() =>
            {
                // One TouchAction chain is built step by step and sent only by Perform at the end:
                // press, wait 1000 ms, move, release.
                var touch = new TouchAction(_driver);
                // startType 0 uses startElement, and any other value uses the startX/startY point.
                // endType below works the same way.
                if (model.startType == 0)
                {
                    touch.Press(model.startElement);
                }
                else
                {
                    touch.Press(model.startX, model.startY);
                }
                touch.Wait(1000);
                if (model.endType == 0)
                {
                    touch.MoveTo(model.endElement);
                }
                else
                {
                    touch.MoveTo(model.endX, model.endY);
                }
                touch.Release().Perform();
            });
        }
        public void DragElement(SlideOrDrag model)
        {
            ExecuteWithReconnect(() =>
            {
                // Same chain as SlideElement, except the start is a LongPress, so the gesture
                // begins with a hold before the one-second wait and the move.
                var touch = new TouchAction(_driver);
                if (model.startType == 0)
                    touch.LongPress(model.startElement);
                else
                    touch.LongPress(model.startX, model.startY);
                touch.Wait(1000);
                if (model.endType == 0)
                    touch.MoveTo(model.endElement);
                else
                    touch.MoveTo(model.endX, model.endY);
                touch.Release().Perform();
            });
        }

        public void RemoveApp(string appId)
        {
            ExecuteWithReconnect(() => { _driver.RemoveApp(appId); });
        }
        public void InstallApp(string path)
        {
            ExecuteWithReconnect(() => { _driver.InstallApp(path); });
        }
        public string GetClipboard()
        {
            string result = "";
            ExecuteWithReconnect(() =>
            {
                // Only Android and iOS drivers read the clipboard. Any other driver type keeps the
                // empty string.
                result = _driver switch
                {
                    AndroidDriver<AppiumWebElement> c => c.GetClipboardText(),
                    IOSDriver<AppiumWebElement> c => c.GetClipboardText(),
                    _ => result
                };
            });
            return result;
        }
        public void SetClipboard(string text)
        {
            // The text is UTF-8 encoded and sent base64 as plain-text content. A null text throws
            // here, before ExecuteWithReconnect, so that error reaches the caller.
            byte[] txtByte = Encoding.UTF8.GetBytes(text);
            ExecuteWithReconnect((() =>
            {
                switch (_driver)
                {
                    case AndroidDriver<AppiumWebElement> c:
                        c.SetClipboard(ClipboardContentType.PlainText, Convert.ToBase64String(txtByte));
                        break;
                    case IOSDriver<AppiumWebElement> c:
                        c.SetClipboard(ClipboardContentType.PlainText, Convert.ToBase64String(txtByte));
                        break;
                }
            }));
        }
        public void ActivateApp(string appId)
        {
            ExecuteWithReconnect(() => { _driver.ActivateApp(appId); });
        }
        public void TerminateApp(string appId)
        {
            ExecuteWithReconnect(() => { _driver.TerminateApp(appId); });
        }

        public AppiumWebElement GetElement(string xpath)
        {
            AppiumWebElement element = null;
            // A lookup that finds nothing throws inside the lambda. Unless its message matches a
            // reconnect pattern, the error is logged and the method returns null.
            ExecuteWithReconnect(() => { element = _driver.FindElementByXPath(xpath); });
            return element;
        }
        public List<AppiumWebElement> GetElements(string xpath)
        {
            List<AppiumWebElement> elements = null;
            // A failed call returns null, not an empty list. A query with no matches gives an
            // empty list.
            ExecuteWithReconnect(() => { elements = _driver.FindElementsByXPath(xpath).ToList(); });
            return elements;
        }

        public string Screenshot()
        {
            string base64Str = "";
            ExecuteWithReconnect(() =>
            {
                // Base64 text of the screenshot, or the empty string when the call fails.
                base64Str = _driver.GetScreenshot().AsBase64EncodedString;
            });
            return base64Str;
        }
        public void ScreenshotSaveFile(string fileName)
        {
            ExecuteWithReconnect(() =>
            {
                _driver.GetScreenshot().SaveAsFile(fileName);
            });
        }
        public string CurrentPackage()
        {
            string current = "";
            ExecuteWithReconnect(() =>
            {
                // Only an Android session reports a package. On iOS the result stays empty.
                if (_driver is AndroidDriver<AppiumWebElement> c)
                    current = c.CurrentPackage;
            });
            return current;
        }
        public void PushFile(string path, string fileName)
        {
            ExecuteWithReconnect(() =>
            {
                // Sends the local file fileName to the device location path.
                _driver.PushFile(path, new FileInfo(fileName));
            });
        }
        public void PullFile(string path, string fileName)
        {
            ExecuteWithReconnect(() =>
            {
                var bytes = _driver.PullFile(path);
                // The device file's bytes go to the local fileName, and FileMode.Create replaces
                // any existing file.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Dispose();
                }
            });
        }
        public string PageSource()
        {
            string pageSource = "";
            ExecuteWithReconnect(() =>
            {
                pageSource = _driver.PageSource;
            });
            return pageSource;
        }
        // 定时器回调方法
        private void SendHeartbeat(object state)
        {
            try
            {
                // Sends a UIAutomator lookup with a fixed selector and discards the result. The
                // server's selector parse error is expected and ignored.
                var c = ((AndroidDriver<AppiumWebElement>)_driver).FindElementByAndroidUIAutomator("hht");
            }
            catch (OpenQA.Selenium.WebDriverException ex)
            {
                // Both catch blocks swallow everything, including the cast failure on an iOS
                // session, so the timer callback never throws.
                if (ex.Message.Contains("Could not parse selector expression"))
                {
                    // 忽略
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 执行操作，如果连接失败则重新连接，包含超时
        /// </summary>
        /// <param name="action"></param>
        private void ExecuteWithReconnect(Action action)
        {
            try
            {
                // The filters below are tested in order, each as a case-sensitive substring test,
                // so "Timeout" with a capital T does not count as "timeout".
                action.Invoke();
            }
            catch (Exception ex) when (ex.Message.Contains("A session is either terminated or not started") || ex.Message.Contains("No such session") || ex.Message.Contains("session not created") || ex.Message.Contains("timeout") || ex.Message.Contains("process is not running") || ex.Message.Contains("Could not proxy command to the remote server"))
            {
                Logger.Debug("AppiumDriver:检测到超时或断开，尝试重新连接...");
                ReinitializeDriver();
                // The action runs a second time on the new session. If that retry fails, its
                // exception is not caught here and reaches the caller.
                action();
            }
            catch (Exception ex) when (ex.Message.Contains("Not implemented"))
            {
                //不支持就算了
            }
            catch (Exception ex)
            {
                // Everything else is only logged, so callers receive their default result instead
                // of an exception.
                Logger.Error("AppiumDriver:" + ex.Message);
            }
        }
        private void ReinitializeDriver()
        {
            // The old session is quit first, and a null driver is tolerated. If Quit throws, the
            // new session is not opened and the exception leaves the retry path.
            _driver?.Quit();
            InitializeDriver();
        }
        public void Quit()
        {
            // The timer is disposed before the session ends so no further heartbeats are
            // scheduled.
            _timer.Dispose();
            _driver.Quit();
        }
    }
    /// <summary>
    /// Gesture description for SlideElement and DragElement. For each end, startType or endType 0
    /// picks the element, and any other value picks the X/Y pair.
    /// </summary>
    public class SlideOrDrag
    {
        public int startType { get; set; } = 0;

        public AppiumWebElement startElement { get; set; } = null;
        public int endType { get; set; } = 0;

        public AppiumWebElement endElement { get; set; } = null;


        public int startX { get; set; } = 0;

        public int startY { get; set; } = 0;

        public int endX { get; set; } = 0;

        public int endY { get; set; } = 0;
    }
}
