/*
 * Drives MyAppiumDriver against the Appium device behind a per-test URI. The device's screen is
 * the XML hierarchy in Screen, installed from a temporary file. AppiumDevice.Get reads that
 * device's recorded gestures and session count, so the tests can check what the driver sent. The
 * random path segment in the URI keeps each test's device state apart.
 */
using ElviTor.Libs.Common;
using OpenQA.Selenium.Appium;
using Xunit;

namespace Program.Tests.Libs;

public class AppiumDriverTests : IDisposable
{
    private const string Screen = "<app package=\"com.demo\"><hierarchy>"
        + "<android.widget.EditText resource-id=\"com.demo:id/name\" text=\"\" bounds=\"[100,200][500,300]\"/>"
        + "<android.widget.Button text=\"OK\" bounds=\"[600,1000][800,1100]\"/></hierarchy></app>";
    /// <summary>
    /// XPath queries start at the hierarchy element, not the app wrapper.
    /// </summary>
    private const string NameBox = "/hierarchy/android.widget.EditText[@resource-id='com.demo:id/name']";

    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly Uri _uri = new Uri("http://127.0.0.1:4723/" + Guid.NewGuid().ToString("N") + "/");
    private readonly MyAppiumDriver _driver;

    public AppiumDriverTests()
    {
        Directory.CreateDirectory(_dir);
        File.WriteAllText(Path.Combine(_dir, "demo.xml"), Screen);
        _driver = new MyAppiumDriver(_uri, new AppiumOptions { PlatformName = "android" });
        _driver.InstallApp(Path.Combine(_dir, "demo.xml"));
        _driver.ActivateApp("com.demo");
    }

    public void Dispose()
    {
        _driver.Quit();
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void DriverFindsTypesTouchesAndMovesDataOnTheDevice()
    {
        Assert.True(_driver.IsAppInstalled("com.demo"));
        Assert.Equal("com.demo", _driver.CurrentPackage());
        var name = _driver.GetElement(NameBox);
        var ok = _driver.GetElement("//android.widget.Button[@text='OK']");
        _driver.SendKey(name, "Tom");
        Assert.Contains("text=\"Tom\"", _driver.PageSource());
        Assert.Equal(2, _driver.GetElements("/hierarchy/*").Count);

        // Element gestures use the centre of the element's bounds: OK spans [600,1000][800,1100],
        // which gives (700,1050), and the name box gives (300,250).
        _driver.Press(ok);
        _driver.Press(5, 6);
        _driver.LongPress(name);
        // startType 1 takes the start point from startX and startY, and endType 0 takes the end
        // from endElement; a drag opens with a long press where a slide opens with a press.
        _driver.SlideElement(new SlideOrDrag { startType = 1, startX = 10, startY = 20, endType = 0, endElement = ok });
        _driver.DragElement(new SlideOrDrag { startElement = name, endType = 1, endX = 0, endY = 0 });
        Assert.Equal(new[]
        {
            "press(700,1050) release()",
            "press(5,6) release()",
            "longPress(300,250) release()",
            "press(10,20) wait(1000) moveTo(700,1050) release()",
            "longPress(300,250) wait(1000) moveTo(0,0) release()",
        }, AppiumDevice.Get(_uri).Gestures);

        _driver.SetClipboard("剪贴板 text");
        Assert.Equal("剪贴板 text", _driver.GetClipboard());
        File.WriteAllText(Path.Combine(_dir, "in.txt"), "payload");
        _driver.PushFile("/sdcard/in.txt", Path.Combine(_dir, "in.txt"));
        _driver.PullFile("/sdcard/in.txt", Path.Combine(_dir, "out.txt"));
        Assert.Equal("payload", File.ReadAllText(Path.Combine(_dir, "out.txt")));

        // The base64 screenshot must match the bytes written to the saved file.
        var png = Convert.FromBase64String(_driver.Screenshot());
        _driver.ScreenshotSaveFile(Path.Combine(_dir, "shot.png"));
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(_dir, "shot.png")));

        // Only an Android session reports the app in front.
        var ios = new MyAppiumDriver(_uri, new AppiumOptions { PlatformName = "ios" });
        Assert.Equal("", ios.CurrentPackage());
        ios.Quit();

        // After removal the package no longer counts as current.
        _driver.RemoveApp("com.demo");
        Assert.False(_driver.IsAppInstalled("com.demo"));
        Assert.Equal("", _driver.CurrentPackage());
    }

    [Fact]
    public void LostSessionIsReopenedAndTheCallRetried()
    {
        var device = AppiumDevice.Get(_uri);
        // With all sessions ended, the next call opens a new one and retries, so the lookup still
        // succeeds and the count is back at 1.
        device.EndSessions();
        Assert.Equal(0, device.ActiveSessionCount);

        var name = _driver.GetElement(NameBox);
        Assert.NotNull(name);
        Assert.Equal(1, device.ActiveSessionCount);

        device.EndSessions();
        _driver.Press(1, 2);
        // The list holds one press, sent by the retried call.
        Assert.Equal(new[] { "press(1,2) release()" }, device.Gestures);
        Assert.Equal(1, device.ActiveSessionCount);
    }

    [Fact]
    public void OtherDeviceErrorsAreLoggedNotThrownAndKeepTheSession()
    {
        var device = AppiumDevice.Get(_uri);
        // A missing element gives null and a pull of a missing file writes nothing; neither
        // throws, and the session count stays at 1.
        Assert.Null(_driver.GetElement("//android.widget.Missing"));
        _driver.PullFile("/sdcard/none", Path.Combine(_dir, "none.txt"));
        Assert.False(File.Exists(Path.Combine(_dir, "none.txt")));
        Assert.Equal(1, device.ActiveSessionCount);
    }
}
