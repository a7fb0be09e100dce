// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// Renders a compiled template against an object.
using System.Collections;
using Newtonsoft.Json.Linq;

namespace Mustache
{
    /// <summary>
    /// A compiled template. Render may be called any number of times.
    /// </summary>
    public class Generator
    {
        private readonly List<Node> nodes;

        internal Generator(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public event EventHandler<KeyNotFoundEventArgs> KeyNotFound;

        public event EventHandler<KeyFoundEventArgs> KeyFound;

        /// <summary>Accepted for callers that subscribe to it; this stand-in never raises it.</summary>
        public event EventHandler<TagFormattedEventArgs> TagFormatted
        {
            add { }
            remove { }
        }

        /// <summary>Accepted for callers that subscribe to it; this stand-in never raises it.</summary>
        public event EventHandler<ValueRequestEventArgs> ValueRequested
        {
            add { }
            remove { }
        }

        public string Render(object source)
        {
            var writer = new StringWriter();
            Render(nodes, writer, new Scope(source));
            return writer.ToString();
        }

        private void Render(List<Node> list, TextWriter writer, Scope scope)
        {
            foreach (Node node in list)
            {
                switch (node)
                {
                    case TextNode text:
                        writer.Write(text.Text);
                        break;
                    case KeyNode key:
                        if (Resolve(key.Key, scope, out object value))
                        {
                            writer.Write(Scope.Format(value));
                        }
                        break;
                    case ContentTagNode content:
                        RenderContent(content, writer, scope);
                        break;
                    case InlineTagNode inline:
                        var buffer = new StringWriter();
                        var tag = (InlineTagDefinition)inline.Definition;
                        tag.GetText(buffer, Bind(inline, scope), scope);
                        writer.Write(buffer.ToString());
                        break;
                }
            }
        }

        private void RenderContent(ContentTagNode node, TextWriter writer, Scope scope)
        {
            var tag = (ContentTagDefinition)node.Definition;
            Dictionary<string, object> arguments = Bind(node, scope);
            foreach (NestedContext context in tag.GetChildContext(writer, scope, arguments, scope) ?? Enumerable.Empty<NestedContext>())
            {
                TextWriter inner = context.Writer ?? writer;
                Render(node.Children, inner, context.KeyScope ?? scope);
                if (context.WriterNeedsConsidated)
                {
                    writer.Write(tag.ConsolidateWriter(inner, arguments));
                }
                else if (!ReferenceEquals(inner, writer))
                {
                    writer.Write(inner.ToString());
                }
            }
        }

        /// <summary>
        /// Binds the argument keys to the parameters by position; missing or unresolved
        /// arguments are null.
        /// </summary>
        private Dictionary<string, object> Bind(InlineTagNode node, Scope scope)
        {
            var arguments = new Dictionary<string, object>();
            for (int i = 0; i < node.Parameters.Count; i++)
            {
                object value = null;
                if (i < node.Arguments.Count && Resolve(node.Arguments[i], scope, out object found))
                {
                    value = ToArgument(found);
                }
                arguments[node.Parameters[i].Name] = value;
            }
            return arguments;
        }

        /// <summary>JSON arrays and other non-string sequences become a List&lt;string&gt; of their items' text.</summary>
        private static object ToArgument(object value)
        {
            if (value is JArray || (value is IEnumerable sequence && !(value is string) && !(value is IEnumerable<string>)
                && !(value is IDictionary) && !IsGenericDictionary(value)))
            {
                return ((IEnumerable)value).Cast<object>().Select(Scope.Format).ToList();
            }
            return value;
        }

        private static bool IsGenericDictionary(object value)
        {
            return value.GetType().GetInterfaces().Any(i => i.IsGenericType
                && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)));
        }

        /// <summary>
        /// Looks a key up and raises KeyFound or KeyNotFound. Returns false when the key is
        /// missing.
        /// </summary>
        private bool Resolve(string key, Scope scope, out object value)
        {
            if (scope.TryFind(key, out value))
            {
                KeyFound?.Invoke(this, new KeyFoundEventArgs());
                return true;
            }
            KeyNotFound?.Invoke(this, new KeyNotFoundEventArgs(key));
            return false;
        }
    }
}
