namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for object that should be serialized without using serializator.
    /// </summary>
    public interface ISerializable
    {
        /// <summary>
        /// Writes the object's own data to the container.
        /// </summary>
        void Serialize(ISerializationData data);
    }
}
