namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for an object to provide serialization data for a type.
    /// </summary>
    public interface ISerializator
    {
        /// <summary>
        /// Serializes an item.
        /// </summary>
        /// <param name="item">Item to be serialized.</param>
        /// <param name="data">Data to be serialized.</param>
        void Serialize(object item, ISerializationData data);
    }
}
