// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// The data a template's keys are resolved against.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mustache
{
    /// <summary>
    /// Wraps the object a template is rendered with. A dotted key is resolved one segment at a
    /// time through JSON tokens, dictionaries, lists and public members.
    /// </summary>
    public sealed class Scope
    {
        private readonly object source;

        internal Scope(object source)
        {
            this.source = source;
        }

        /// <summary>
        /// Every key is resolved against the one wrapped source. This stub keeps no enclosing
        /// scopes and gives the key "this" no meaning of its own. In mustache-sharp, by contrast, a
        /// key missing from the current scope is looked up in the enclosing scopes, and "this"
        /// stands for the current object.
        /// </summary>
        internal bool TryFind(string key, out object value)
        {
            value = null;
            object current = source;
            foreach (string segment in key.Split('.'))
            {
                if (segment.Length == 0 || !TryStep(current, segment, out current))
                {
                    return false;
                }
            }
            value = current;
            return true;
        }

        private static bool TryStep(object current, string segment, out object next)
        {
            next = null;
            bool found;
            object value;
            switch (current)
            {
                case null:
                    return false;
                case JObject obj:
                    found = obj.TryGetValue(segment, out JToken token);
                    value = token;
                    break;
                case JArray array:
                    found = TryIndex(segment, array.Count, out int jIndex);
                    value = found ? array[jIndex] : null;
                    break;
                case JToken:
                    return false;
                case IDictionary<string, object> dictionary:
                    found = dictionary.TryGetValue(segment, out value);
                    break;
                case IDictionary dictionary:
                    found = dictionary.Contains(segment);
                    value = found ? dictionary[segment] : null;
                    break;
                case IList list when TryIndex(segment, list.Count, out int index):
                    found = true;
                    value = list[index];
                    break;
                default:
                    if (!TryGenericDictionary(current, segment, out found, out value)
                        && !TryMember(current, segment, out found, out value))
                    {
                        return false;
                    }
                    break;
            }
            if (!found)
            {
                return false;
            }
            next = value is JValue jValue ? jValue.Value : value;
            return true;
        }

        private static bool TryIndex(string segment, int count, out int index)
        {
            return int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < count;
        }

        /// <summary>Handles IDictionary&lt;string, T&gt; / IReadOnlyDictionary&lt;string, T&gt; for any T.</summary>
        private static bool TryGenericDictionary(object current, string key, out bool found, out object value)
        {
            found = false;
            value = null;
            foreach (Type iface in current.GetType().GetInterfaces())
            {
                if (!iface.IsGenericType || iface.GetGenericArguments()[0] != typeof(string))
                {
                    continue;
                }
                Type definition = iface.GetGenericTypeDefinition();
                if (definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>))
                {
                    object[] args = { key, null };
                    found = (bool)iface.GetMethod("TryGetValue").Invoke(current, args);
                    value = args[1];
                    return true;
                }
            }
            return false;
        }

        private static bool TryMember(object current, string name, out bool found, out object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            Type type = current.GetType();
            foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                PropertyInfo property = type.GetProperties(flags)
                    .FirstOrDefault(p => p.CanRead && p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, comparison));
                if (property != null)
                {
                    found = true;
                    value = property.GetValue(current);
                    return true;
                }
                FieldInfo field = type.GetFields(flags).FirstOrDefault(f => string.Equals(f.Name, name, comparison));
                if (field != null)
                {
                    found = true;
                    value = field.GetValue(current);
                    return true;
                }
            }
            found = false;
            value = null;
            return false;
        }

        /// <summary>The text written for a value: null is empty, JSON tokens are compact JSON.</summary>
        internal static string Format(object value)
        {
            return value switch
            {
                null => string.Empty,
                string text => text,
                JValue jValue => jValue.Value?.ToString() ?? string.Empty,
                JToken token => token.ToString(Formatting.None),
                _ => value.ToString() ?? string.Empty,
            };
        }
    }
}
