namespace LorsaRa.Common.Contexts
{
    /// <summary>
    /// Abstracts a specific context to a basic object. The context must have a keyname.
    /// </summary>
    /// <typeparam name="T">The type of the id that identifies the object that owns this context.</typeparam>
    public interface IContextWithShortcut<T> : IContext<T>
    {
        /// <summary>
        /// Gets the prefix for this context.
        /// </summary>
        string Shortcut { get; }
    }
}
