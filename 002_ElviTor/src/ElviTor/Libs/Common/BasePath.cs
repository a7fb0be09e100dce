using System;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// The program's base folder, from which the app folders and data files are laid out.
    /// </summary>
    public static class BasePath
    {
        public static string CurrentBaseDirectory { get; set; } = AppContext.BaseDirectory;

        /// <summary>
        /// 运行程序所在目录
        /// </summary>
        public static string AppPath()
        {
            return AppContext.BaseDirectory;
        }
    }
}
