// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
namespace OpenQA.Selenium.Appium.Enums
{
    public enum ClipboardContentType
    {
        PlainText
    }
}
