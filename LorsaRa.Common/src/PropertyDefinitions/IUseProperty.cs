namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an object that uses a property.
    /// </summary>
    public interface IUseProperty
    {
        /// <summary>
        /// Gets the property being used.
        /// </summary>
        IProperty Property { get; }
    }

    /// <summary>
    /// Represents an object that uses a property but can be changed.
    /// </summary>
    public interface IUsePropertyWritable : IUseProperty
    {
        /// <summary>
        /// Sets or gets the property being used.
        /// </summary>
        new IProperty Property { get; set; }
    }
}
