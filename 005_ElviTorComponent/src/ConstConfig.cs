/*
 * Defines a browser action entry and a Browser handle. When browserType is 2, Close first asks a
 * local fingerprint-browser service to stop the profile, then hands the close to the callback
 * registered in BaseComponentFuncs.Browser.
 */
using ElviTor.Component.Exceptions;
using ElviTor.Component.IComponents;
using ElviTor.IComponents;
using ElviTor.Libs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using Color = System.Drawing.Color;

namespace ElviTor.Component
{
    public class BrowserControl
    {
        public string type { get; set; }
        public object control { get; set; }
        public string controlid { get; set; }
    }

    public class Browser : IBaseObject
    {
        public string WinId { get; set; }
        public int browserType { get; set; }
        public int runId { get; set; }
        /// <summary>
        /// fbId and fbServerPort are used only by Close, and only for browserType 2.
        /// </summary>
        public int fbId { get; set; }
        public int fbServerPort { get; set; }
        public string Url { get; set; } = "";

        public string ResHtml { get; set; } = "";
        public string CachePath { get; set; } = "";
        public string useragent { get; set; } = "";
        public string name { get; set; } = "";
        public void Close()
        {
            /// 调用指纹浏览器关闭（释放资源）
            if (browserType == 2 && fbId > 0)
            {
                // Targets the local HTTP API on fbServerPort. For example, port 50000 and id 7
                // post to the stop path with id=7; the check above ensures fbId is positive.
                string url = $"http://127.0.0.1:{fbServerPort}/api/openapi/fingerprintbrowser/stop?id={fbId}";
                // Blocks on the request; a failure to connect is ignored so that the CloseFunc
                // callback below still closes the window.
                try
                {
                    using HttpClient httpClient = new HttpClient();
                    using var response = httpClient.PostAsync(url, new StringContent("{}")).Result;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var res = response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Runs for every browser type and does nothing when no CloseFunc is registered.
            if (BaseComponentFuncs.Browser?.CloseFunc != null)
            {
                var func = BaseComponentFuncs.Browser.CloseFunc;
                // The last argument is true only when name is exactly "Browser1", compared
                // ordinally and case-sensitively.
                func?.Invoke(this.runId, this.WinId, this.browserType, this.name == "Browser1");

            }
        }
    }
}
