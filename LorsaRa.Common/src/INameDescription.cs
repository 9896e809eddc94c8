namespace LorsaRa.Common
{
    /// <summary>
    /// General interface representing a Name and Description
    /// </summary>
    public interface INameDescription
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }
    }
}
