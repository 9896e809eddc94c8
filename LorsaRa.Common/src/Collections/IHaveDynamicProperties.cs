namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents an object that supports dynamic properties.
    /// </summary>
    public interface IHaveDynamicProperties
    {
        /// <summary>
        /// Gets the dynamic properties.
        /// </summary>
        DynamicProperties DP { get; }

        /// <summary>
        /// Gets if this object contains any dynamic properties.
        /// </summary>
        bool DPHasProperties { get; }
    }
}
