// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// Parses a template into nodes that a Generator renders.
namespace Mustache
{
    /// <summary>
    /// Compiles templates. {{key}} writes a value, {{#name args}} uses a registered tag and
    /// {{/name}} closes a content tag. Anything else between braces is copied as text.
    /// </summary>
    public class FormatCompiler
    {
        private readonly Dictionary<string, TagDefinition> tags = new Dictionary<string, TagDefinition>();

        /// <summary>Registered tags can only be used when this is set.</summary>
        public bool AreExtensionTagsAllowed { get; set; }

        /// <summary>Registers a tag by name; a later tag with the same name replaces it. isTopLevel is not used.</summary>
        public void RegisterTag(TagDefinition definition, bool isTopLevel)
        {
            tags[definition.Name] = definition;
        }

        public Generator Compile(string format)
        {
            var root = new List<Node>();
            var open = new Stack<ContentTagNode>();
            List<Node> Current() => open.Count > 0 ? open.Peek().Children : root;
            int position = 0;
            while (position < format.Length)
            {
                int start = format.IndexOf("{{", position, StringComparison.Ordinal);
                int end = start < 0 ? -1 : format.IndexOf("}}", start + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    Current().Add(new TextNode(format.Substring(position)));
                    break;
                }
                if (start > position)
                {
                    Current().Add(new TextNode(format.Substring(position, start - position)));
                }
                string inner = format.Substring(start + 2, end - start - 2).Trim();
                position = end + 2;
                if (IsKey(inner))
                {
                    Current().Add(new KeyNode(inner));
                }
                else if (inner.StartsWith('#') && IsName(FirstToken(inner.Substring(1))))
                {
                    string name = FirstToken(inner.Substring(1));
                    TagDefinition definition = FindTag(name);
                    List<string> arguments = ParseArguments(inner.Substring(1 + name.Length), name);
                    List<TagParameter> parameters = definition.GetBoundParameters();
                    if (arguments.Count > parameters.Count)
                    {
                        throw new FormatException($"The tag '{name}' takes {parameters.Count} argument(s) but was given {arguments.Count}.");
                    }
                    if (definition is ContentTagDefinition content)
                    {
                        var node = new ContentTagNode(content, parameters, arguments);
                        Current().Add(node);
                        open.Push(node);
                    }
                    else
                    {
                        Current().Add(new InlineTagNode((InlineTagDefinition)definition, parameters, arguments));
                    }
                }
                else if (inner.StartsWith('/') && IsName(inner.Substring(1).Trim()))
                {
                    string name = inner.Substring(1).Trim();
                    if (open.Count == 0 || open.Peek().Definition.Name != name)
                    {
                        string expected = open.Count == 0 ? "no open tag" : "{{/" + open.Peek().Definition.Name + "}}";
                        throw new FormatException($"Unexpected closing tag {{{{/{name}}}}}; expected {expected}.");
                    }
                    open.Pop();
                }
                else
                {
                    // Not a key or a tag: keep the braces as text and go on scanning after them.
                    Current().Add(new TextNode("{{"));
                    position = start + 2;
                }
            }
            if (open.Count > 0)
            {
                throw new FormatException($"The tag '{open.Peek().Definition.Name}' is never closed with {{{{/{open.Peek().Definition.Name}}}}}.");
            }
            return new Generator(root);
        }

        private TagDefinition FindTag(string name)
        {
            if (!tags.TryGetValue(name, out TagDefinition definition))
            {
                throw new FormatException($"Unknown tag '{name}'.");
            }
            if (!AreExtensionTagsAllowed)
            {
                throw new FormatException($"The tag '{name}' cannot be used: AreExtensionTagsAllowed is false.");
            }
            return definition;
        }

        /// <summary>Splits the text after a tag name into keys.</summary>
        private static List<string> ParseArguments(string text, string tagName)
        {
            var arguments = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    i++;
                    continue;
                }
                int stop = i;
                while (stop < text.Length && !char.IsWhiteSpace(text[stop]))
                {
                    stop++;
                }
                string key = text.Substring(i, stop - i);
                if (!IsKey(key))
                {
                    throw new FormatException($"'{key}' is not a valid key in the arguments of tag '{tagName}'.");
                }
                arguments.Add(key);
                i = stop;
            }
            return arguments;
        }

        private static string FirstToken(string text)
        {
            int i = 0;
            while (i < text.Length && !char.IsWhiteSpace(text[i]))
            {
                i++;
            }
            return text.Substring(0, i);
        }

        /// <summary>A key starts with a letter or '_' and holds letters, digits, '_', '-' and '.'.</summary>
        internal static bool IsKey(string text)
        {
            return text.Length > 0 && (char.IsLetter(text[0]) || text[0] == '_')
                && text.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.');
        }

        /// <summary>A tag name is a key without dots.</summary>
        internal static bool IsName(string text)
        {
            return !string.IsNullOrEmpty(text) && IsKey(text) && !text.Contains('.');
        }
    }

    internal abstract record Node;

    internal sealed record TextNode(string Text) : Node;

    internal sealed record KeyNode(string Key) : Node;

    internal record InlineTagNode(TagDefinition Definition, List<TagParameter> Parameters, List<string> Arguments) : Node;

    /// <summary>A content tag and the nodes between it and its closing tag.</summary>
    internal sealed record ContentTagNode(ContentTagDefinition Tag, List<TagParameter> Parameters, List<string> Arguments)
        : InlineTagNode(Tag, Parameters, Arguments)
    {
        public List<Node> Children { get; } = new List<Node>();
    }
}
