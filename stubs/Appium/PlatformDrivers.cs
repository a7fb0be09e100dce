// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
namespace OpenQA.Selenium.Appium.Android
{
    public class AndroidDriver<W> : AppiumDriver<W> where W : AppiumWebElement
    {
        public AndroidDriver(Uri remoteAddress, AppiumOptions options)
            : base(remoteAddress, options)
        {
        }

        /// <summary>Package of the app in front, "" when none.</summary>
        public string CurrentPackage => Execute(d => d.CurrentPackage ?? "");

        /// <summary>The device understands no UiSelector; every selector fails to parse.</summary>
        public W FindElementByAndroidUIAutomator(string selector)
        {
            return Execute<W>(d => throw new WebDriverException(
                "Could not parse selector expression `" + selector + "`: UiSelector is not supported by this device"));
        }
    }
}

namespace OpenQA.Selenium.Appium.iOS
{
    public class IOSDriver<W> : AppiumDriver<W> where W : AppiumWebElement
    {
        public IOSDriver(Uri remoteAddress, AppiumOptions options)
            : base(remoteAddress, options)
        {
        }
    }
}
