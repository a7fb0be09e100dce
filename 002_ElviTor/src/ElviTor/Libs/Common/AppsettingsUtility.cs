namespace ElviTor.Libs.Common
{
    /// <summary>
    /// The settings the program runs with.
    /// </summary>
    public static class AppsettingsUtility
    {
        public static AppsettingsConfig Config { get; set; } = new AppsettingsConfig();
    }

    public class AppsettingsConfig
    {
        /// <summary>
        /// Programs run on .NET (Core), whose entry files are .dll beside a runtimeconfig.
        /// </summary>
        public bool IsNetCoreRuntime { get; set; } = true;

        /// <summary>
        /// Empty until set; DataBase then builds the SQLite one.
        /// </summary>
        public string DbConnectString { get; set; } = "";

        /// <summary>
        /// Name of a SqlSugar DbType, such as Sqlite or MySql; empty means Sqlite.
        /// </summary>
        public string DbType { get; set; } = "";
    }
}
