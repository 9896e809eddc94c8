namespace LorsaRa.Common.Contexts
{
    /// <summary>
    /// Represents an object that contains one context.
    /// </summary>
    /// <typeparam name="T">The type of the object that owns the context.</typeparam>
    public interface IHaveContext<T>
    {
        /// <summary>
        /// Gets the context of this object.
        /// </summary>
        IContext<T> Context { get; }
    }

    /// <summary>
    /// Represents an object that contains one context.
    /// This object allows the context to be changed, if the context interface derives from this interface.
    /// </summary>
    /// <typeparam name="T">The type of the object that owns the context.</typeparam>
    public interface IHaveContextWritable<T> : IHaveContext<T>
    {
        /// <summary>
        /// Sets the context of this object, when the context is also sabe.
        /// </summary>
        new IContext<T> Context { get; set; }
    }

    /// <summary>
    /// Represents an object that contains one context.
    /// </summary>
    /// <typeparam name="C">The type of the specialized context of this object.</typeparam>
    /// <typeparam name="I">The type of the object that owns the context.</typeparam>
    public interface IHaveContext<C, I> : IHaveContext<I> where C : IContext<I>
    {
        /// <summary>
        /// Gets the context of this object, with the specialized type.
        /// </summary>
        new C Context { get; }
    }
}
