// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
using System.Globalization;

namespace OpenQA.Selenium.Appium.Interfaces
{
    public interface IPerformsTouchActions
    {
        void PerformTouchAction(OpenQA.Selenium.Appium.MultiTouch.TouchAction touchAction);
    }
}

namespace OpenQA.Selenium.Appium.MultiTouch
{
    using OpenQA.Selenium.Appium.Interfaces;

    /// <summary>
    /// A chain of touch steps, performed as one gesture such as
    /// "press(540,960) wait(1000) moveTo(10,20) release()". Element targets use the element's centre.
    /// </summary>
    public class TouchAction
    {
        private readonly IPerformsTouchActions _performer;
        private readonly List<Func<string>> _steps = new List<Func<string>>();

        public TouchAction(IPerformsTouchActions performer)
        {
            _performer = performer;
        }

        public TouchAction Press(AppiumWebElement element) => At("press", element);

        public TouchAction Press(double x, double y) => At("press", x, y);

        public TouchAction LongPress(AppiumWebElement element) => At("longPress", element);

        public TouchAction LongPress(double x, double y) => At("longPress", x, y);

        public TouchAction MoveTo(AppiumWebElement element) => At("moveTo", element);

        public TouchAction MoveTo(double x, double y) => At("moveTo", x, y);

        public TouchAction Wait(long ms)
        {
            _steps.Add(() => "wait(" + ms.ToString(CultureInfo.InvariantCulture) + ")");
            return this;
        }

        public TouchAction Release()
        {
            _steps.Add(() => "release()");
            return this;
        }

        public void Perform()
        {
            if (_steps.Count == 0)
            {
                throw new WebDriverException("A touch action needs at least one step");
            }
            _performer.PerformTouchAction(this);
        }

        internal string Describe() => string.Join(" ", _steps.Select(step => step()));

        /// <summary>
        /// The element's centre is read only when Describe runs, so the step turns into plain
        /// coordinates; the Appium client instead sends the element's id with the step and leaves
        /// finding the position to the server.
        /// </summary>
        private TouchAction At(string name, AppiumWebElement element)
        {
            _steps.Add(() =>
            {
                (int x, int y) = element.Center;
                return Point(name, x, y);
            });
            return this;
        }

        private TouchAction At(string name, double x, double y)
        {
            _steps.Add(() => Point(name, x, y));
            return this;
        }

        private static string Point(string name, double x, double y)
        {
            return name + "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
