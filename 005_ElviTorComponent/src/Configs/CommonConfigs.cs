namespace ElviTor.Component.Configs
{
    public static class CommonConfigs
    {
        /// <summary>
        /// Language of the component texts; ComponentBuildApp defaults to zh as well.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "zh";
    }
}
