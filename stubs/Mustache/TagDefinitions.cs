// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// Base classes for tags registered with FormatCompiler.RegisterTag.
namespace Mustache
{
    /// <summary>
    /// A named tag used in templates as {{#name arg ...}}.
    /// </summary>
    public abstract class TagDefinition
    {
        // Tags derive from InlineTagDefinition or ContentTagDefinition, never from this directly.
        private protected TagDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The parameters the arguments after the tag name are bound to, in order.</summary>
        protected virtual IEnumerable<TagParameter> GetParameters()
        {
            return Array.Empty<TagParameter>();
        }

        internal virtual List<TagParameter> GetBoundParameters()
        {
            return (GetParameters() ?? Array.Empty<TagParameter>()).ToList();
        }
    }

    /// <summary>
    /// A tag with no closing tag; it writes its text in place.
    /// </summary>
    public abstract class InlineTagDefinition : TagDefinition
    {
        protected InlineTagDefinition(string name) : base(name)
        {
        }

        public virtual void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
        {
        }
    }

    /// <summary>
    /// A tag with content, closed by {{/name}}. The content is rendered once per NestedContext
    /// that GetChildContext yields.
    /// </summary>
    public abstract class ContentTagDefinition : TagDefinition
    {
        protected ContentTagDefinition(string name) : base(name)
        {
        }

        /// <summary>By default the content is rendered once, straight to the outer writer.</summary>
        public virtual IEnumerable<NestedContext> GetChildContext(TextWriter writer, Scope keyScope, Dictionary<string, object> arguments, Scope contextScope)
        {
            yield return new NestedContext { KeyScope = keyScope, Writer = writer, WriterNeedsConsidated = false };
        }

        /// <summary>The parameters a content tag's arguments are bound to; defaults to GetParameters().</summary>
        public virtual IEnumerable<TagParameter> GetChildContextParameters()
        {
            return GetParameters();
        }

        /// <summary>Turns a context's writer into the text written to the outer writer.</summary>
        public virtual string ConsolidateWriter(TextWriter writer, Dictionary<string, object> arguments)
        {
            return writer.ToString();
        }

        internal override List<TagParameter> GetBoundParameters()
        {
            return (GetChildContextParameters() ?? Array.Empty<TagParameter>()).ToList();
        }
    }

    public class TagParameter
    {
        public TagParameter(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// One rendering of a content tag's body: the scope its keys resolve against and the writer
    /// it goes to. When WriterNeedsConsidated is set, ConsolidateWriter turns Writer into the
    /// text written to the outer writer.
    /// </summary>
    public class NestedContext
    {
        public Scope KeyScope { get; set; }

        public TextWriter Writer { get; set; }

        public bool WriterNeedsConsidated { get; set; }
    }
}
