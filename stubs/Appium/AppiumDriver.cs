// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using OpenQA.Selenium.Appium.Enums;
using OpenQA.Selenium.Appium.Interfaces;
using OpenQA.Selenium.Appium.MultiTouch;

namespace OpenQA.Selenium.Appium
{
    /// <summary>A session on the in-memory device behind the server Uri.</summary>
    public abstract class AppiumDriver<W> : IPerformsTouchActions where W : AppiumWebElement
    {
        private readonly AppiumDevice _device;
        private readonly string _sessionId;
        private readonly int _screenWidth;
        private readonly int _screenHeight;

        protected AppiumDriver(Uri remoteAddress, AppiumOptions options)
        {
            Capabilities = options.ToSessionCapabilities();
            // This stub refuses a session whose capabilities lack deviceScreenSize as
            // WIDTHxHEIGHT, and uses it for screenshots. The real client does not check
            // capabilities itself and leaves session creation to the server.
            string[] size = (Capabilities["deviceScreenSize"]?.ToString() ?? "").Split('x');
            if (size.Length != 2 || !int.TryParse(size[0], out _screenWidth) || !int.TryParse(size[1], out _screenHeight)
                || _screenWidth <= 0 || _screenHeight <= 0)
            {
                throw new WebDriverException("session not created: deviceScreenSize must look like WIDTHxHEIGHT");
            }
            _device = AppiumDevice.Get(remoteAddress);
            _sessionId = _device.OpenSession();
        }

        public ICapabilities Capabilities { get; }

        public string PageSource => Execute(d => d.CurrentPackage == null ? "<hierarchy />" : d.Apps[d.CurrentPackage].DocumentElement.OuterXml);

        protected T Execute<T>(Func<AppiumDevice, T> command)
        {
            return _device.Run(_sessionId, () => command(_device));
        }

        /// <summary>Installs a screen file: a root element with a package attribute whose first child element is the app's screen.</summary>
        public void InstallApp(string appPath)
        {
            Execute(d =>
            {
                var file = new XmlDocument();
                try
                {
                    file.Load(appPath);
                }
                catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
                {
                    throw new WebDriverException("The application at '" + appPath + "' cannot be installed: " + ex.Message, ex);
                }
                string package = file.DocumentElement.GetAttribute("package");
                XmlElement screen = file.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                if (package.Length == 0 || screen == null)
                {
                    throw new WebDriverException("The application at '" + appPath + "' needs a package attribute and a screen element");
                }
                var screenDoc = new XmlDocument();
                screenDoc.AppendChild(screenDoc.ImportNode(screen, true));
                return d.Apps[package] = screenDoc;
            });
        }

        public bool IsAppInstalled(string appId) => Execute(d => d.Apps.ContainsKey(appId));

        public bool RemoveApp(string appId)
        {
            return Execute(d =>
            {
                d.CurrentPackage = d.CurrentPackage == appId ? null : d.CurrentPackage;
                return d.Apps.Remove(appId);
            });
        }

        public void ActivateApp(string appId)
        {
            Execute(d => d.CurrentPackage = d.Apps.ContainsKey(appId)
                ? appId
                : throw new WebDriverException("The application '" + appId + "' is not installed on the device"));
        }

        public bool TerminateApp(string appId)
        {
            return Execute(d =>
            {
                bool running = d.CurrentPackage == appId;
                d.CurrentPackage = running ? null : d.CurrentPackage;
                return running;
            });
        }

        public W FindElementByXPath(string xpath)
        {
            return FindElementsByXPath(xpath).FirstOrDefault()
                ?? throw new NoSuchElementException("An element could not be located on the page using the given search parameters (xpath: " + xpath + ")");
        }

        public ReadOnlyCollection<W> FindElementsByXPath(string xpath)
        {
            return Execute(d =>
            {
                if (d.CurrentPackage == null)
                {
                    return new List<W>().AsReadOnly();
                }
                XmlNodeList nodes;
                try
                {
                    nodes = d.Apps[d.CurrentPackage].SelectNodes(xpath);
                }
                catch (XPathException ex)
                {
                    throw new InvalidSelectorException("Invalid XPath expression '" + xpath + "': " + ex.Message, ex);
                }
                return nodes.OfType<XmlElement>()
                    .Select(node => (W)(object)new AppiumWebElement(d, _sessionId, node))
                    .ToList()
                    .AsReadOnly();
            });
        }

        public void SetClipboard(ClipboardContentType contentType, string base64Content)
        {
            Execute(d =>
            {
                try
                {
                    return d.Clipboard = Convert.FromBase64String(base64Content ?? "");
                }
                catch (FormatException ex)
                {
                    throw new WebDriverException("The clipboard content is not valid base64: " + ex.Message, ex);
                }
            });
        }

        public string GetClipboardText() => Execute(d => Encoding.UTF8.GetString(d.Clipboard));

        public void PushFile(string pathOnDevice, FileInfo file)
        {
            byte[] content = File.ReadAllBytes(file.FullName);
            Execute(d => d.Files[pathOnDevice] = content);
        }

        public byte[] PullFile(string pathOnDevice)
        {
            return Execute(d => d.Files.TryGetValue(pathOnDevice, out byte[] content)
                ? (byte[])content.Clone()
                : throw new WebDriverException("The remote file '" + pathOnDevice + "' does not exist"));
        }

        public Screenshot GetScreenshot()
        {
            // Always a blank white PNG of the session's screen size, unlike the real driver, which
            // returns a capture of the device screen.
            return Execute(d => new Screenshot(Convert.ToBase64String(AppiumDevice.BlankPng(_screenWidth, _screenHeight))));
        }

        public void PerformTouchAction(TouchAction touchAction)
        {
            // Only records the gesture's description in the device log and changes no screen
            // state, unlike the real driver, which sends the actions to the device.
            string gesture = touchAction.Describe();
            Execute(d => { d.GestureLog.Add(gesture); return gesture; });
        }

        /// <summary>Ends this session; harmless when the server already ended it.</summary>
        public void Quit()
        {
            _device.CloseSession(_sessionId);
        }
    }

    /// <summary>An element of the current app's screen, bound to the session that found it.</summary>
    public class AppiumWebElement
    {
        private readonly AppiumDevice _device;
        private readonly string _sessionId;
        private readonly XmlElement _node;

        internal AppiumWebElement(AppiumDevice device, string sessionId, XmlElement node)
        {
            _device = device;
            _sessionId = sessionId;
            _node = node;
        }

        public void SendKeys(string text)
        {
            Run(() =>
            {
                // Appends to the node's text attribute; the real driver types into the element on
                // the device instead.
                _node.SetAttribute("text", _node.GetAttribute("text") + text);
                return true;
            });
        }

        /// <summary>Centre of the bounds="[x1,y1][x2,y2]" attribute, (0,0) without one.</summary>
        internal (int X, int Y) Center => Run(() =>
        {
            Match m = Regex.Match(_node.GetAttribute("bounds"), @"^\[(-?\d{1,9}),(-?\d{1,9})\]\[(-?\d{1,9}),(-?\d{1,9})\]$");
            int N(int group) => m.Success ? int.Parse(m.Groups[group].Value) : 0;
            return ((N(1) + N(3)) / 2, (N(2) + N(4)) / 2);
        });

        private T Run<T>(Func<T> command) => _device.Run(_sessionId, command);
    }
}
