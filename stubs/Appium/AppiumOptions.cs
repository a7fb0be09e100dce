// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
using OpenQA.Selenium;

namespace OpenQA.Selenium.Appium
{
    /// <summary>Options for a new Appium session: PlatformName (from DriverOptions) plus free capabilities.</summary>
    public class AppiumOptions : DriverOptions
    {
        public const string DefaultScreenSize = "1080x1920";

        public override ICapabilities ToCapabilities()
        {
            return GenerateDesiredCapabilities(true).AsReadOnly();
        }

        // The capabilities a session reports: the requested ones plus what the device adds.
        internal ICapabilities ToSessionCapabilities()
        {
            IWritableCapabilities capabilities = GenerateDesiredCapabilities(true);
            if (!capabilities.AsReadOnly().HasCapability("deviceScreenSize"))
            {
                capabilities.SetCapability("deviceScreenSize", DefaultScreenSize);
            }
            return capabilities.AsReadOnly();
        }
    }
}
