/*
 * Plain holder for proxy settings: ProxyType defaults to ProxyType.None, and the URL and
 * credentials default to empty strings.
 */
namespace ElviTor.Libs.Common
{
    public class ProxyModel
    {
        public ProxyType ProxyType { get; set; } = ProxyType.None;
        public string ProxyUrl { get; set; } = "";
        public string ProxyUsername { get; set; } = "";
        public string ProxyPassword { get; set; } = "";
    }
}
