using System;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// Writes one line per message on the console, prefixed with its level.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message) => Write("Info", message);

        public static void Debug(string message) => Write("Debug", message);

        public static void Warning(string message) => Write("Warning", message);

        public static void Error(string message) => Write("Error", message);

        /// <summary>
        /// isNotice tells whether the error is meant for the user; the line is written either way.
        /// </summary>
        public static void Error(string message, bool isNotice) => Write("Error", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} [{level}] {message}");
        }
    }
}
