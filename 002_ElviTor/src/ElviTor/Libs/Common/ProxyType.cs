/*
 * Lists proxy kinds; None is the only value it declares.
 */
namespace ElviTor.Libs.Common
{
    public enum ProxyType
    {
        None
    }
}
