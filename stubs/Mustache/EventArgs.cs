// Stand-in for mustache-sharp (not served by the package registry), used by ElviTor.Component and ComponentBuildApp.
// The event arguments a Generator raises while it renders.
namespace Mustache
{
    /// <summary>
    /// Raised when a key cannot be resolved; the key renders empty.
    /// </summary>
    public class KeyNotFoundEventArgs : EventArgs
    {
        internal KeyNotFoundEventArgs(string key)
        {
            Key = key;
        }

        /// <summary>The key as written in the template, e.g. "FlowVar.x".</summary>
        public string Key { get; }
    }

    /// <summary>
    /// Raised when a key was resolved.
    /// </summary>
    public class KeyFoundEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Declared for callers that subscribe to Generator.TagFormatted; this stand-in never
    /// raises it.
    /// </summary>
    public class TagFormattedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Declared for callers that subscribe to Generator.ValueRequested; this stand-in never
    /// raises it.
    /// </summary>
    public class ValueRequestEventArgs : EventArgs
    {
    }
}
