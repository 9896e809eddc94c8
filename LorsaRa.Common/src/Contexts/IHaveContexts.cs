namespace LorsaRa.Common.Contexts
{
    /// <summary>
    /// Represents an object that contains multiple contexts.
    /// </summary>
    /// <typeparam name="T">The type of the object that owns the contexts.</typeparam>
    public interface IHaveContexts<T>
    {
        /// <summary>
        /// Gets the contexts of this object.
        /// </summary>
        IContext<T>[] Contexts { get; }
    }

    /// <summary>
    /// Represents an object that contains multiple contexts.
    /// This object allows the contexts to be changed, if the context interface derives from this interface.
    /// </summary>
    /// <typeparam name="T">The type of the object that owns the context.</typeparam>
    public interface IHaveContextsWritable<T> : IHaveContexts<T>
    {
        /// <summary>
        /// Sets the contexts of this object, when the context is also sabe.
        /// </summary>
        new IContext<T>[] Contexts { get; set; }
    }
}
