using ElviTor.Libs;

namespace ElviTor.Common
{
    /// <summary>
    /// Log of a component run: one line through the program's Logger, naming the step where its
    /// IdConfig is given.
    /// </summary>
    public class ComponentLogger
    {
        public void Info(string msg) => ElviTor.Libs.Common.Logger.Info(msg);

        public void Info(string msg, IdConfig identify) => ElviTor.Libs.Common.Logger.Info($"[{identify?.WebName}] {msg}");

        public void Error(string msg) => ElviTor.Libs.Common.Logger.Error(msg);

        public void Error(string msg, IdConfig identify) => ElviTor.Libs.Common.Logger.Error($"[{identify?.WebName}] {msg}");
    }
}
