/*
 * Turns a display text back into its language-map key. For dotted input only the last segment is
 * translated: a.b.Name becomes a.b.NameKey when the map holds NameKey → Name. Unknown text is
 * returned unchanged.
 */
using System.Linq;
namespace ElviTor.IComponents
{
    public static class ApplicationComponentLanguageExt
    {
        public static string ToUIComponentLanguageKey(this string key)
        {
            if (key.Contains("."))
            {
                var keys = key.Split('.');
                keys[keys.Length - 1] = keys[keys.Length - 1].ToUIComponentLanguageKey();
                key = string.Join('.', keys);
                return key;
            }
            if (ApplicatinComponent.UIComponentLanguages.ContainsValue(key))
            {
                var foundKey = ApplicatinComponent.UIComponentLanguages.Where(u => u.Value == key).FirstOrDefault().Key;
                return foundKey ?? key;
            }
            return key;
        }
    }
}
