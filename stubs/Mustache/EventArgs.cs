// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// The event arguments a Generator raises while it renders.
namespace Mustache
{
    /// <summary>
    /// Raised when a key cannot be resolved. Setting Handled writes Substitute in its place;
    /// otherwise the key renders empty.
    /// </summary>
    public class KeyNotFoundEventArgs : EventArgs
    {
        internal KeyNotFoundEventArgs(string key)
        {
            Key = key;
        }

        /// <summary>The key as written in the template, e.g. "FlowVar.x".</summary>
        public string Key { get; }

        public object Substitute { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Raised when a key was resolved. Substitute starts as the value found and may be replaced.
    /// </summary>
    public class KeyFoundEventArgs : EventArgs
    {
        internal KeyFoundEventArgs(string key, object value)
        {
            Key = key;
            Substitute = value;
        }

        public string Key { get; }

        public object Substitute { get; set; }
    }

    /// <summary>
    /// Raised with the text about to be written for a key or a registered tag; the handler may
    /// replace it.
    /// </summary>
    public class TagFormattedEventArgs : EventArgs
    {
        internal TagFormattedEventArgs(string key, string value, bool isExtension)
        {
            Key = key;
            Substitute = value;
            IsExtension = isExtension;
        }

        /// <summary>The key, or the tag name for a registered tag.</summary>
        public string Key { get; }

        public string Substitute { get; set; }

        /// <summary>True when the text comes from a registered tag rather than a key.</summary>
        public bool IsExtension { get; }
    }

    /// <summary>
    /// Declared for callers that subscribe to Generator.ValueRequested; this stand-in never
    /// raises it.
    /// </summary>
    public class ValueRequestEventArgs : EventArgs
    {
        public object Value { get; set; }
    }
}
