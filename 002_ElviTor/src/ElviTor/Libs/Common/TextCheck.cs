/*
 * Adds a string extension that turns null or empty text into null and returns all other text
 * unchanged.
 */
namespace ElviTor.Libs.Common
{
    public static class TextCheck
    {

        public static string Check(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            return str;
        }
    }
}
