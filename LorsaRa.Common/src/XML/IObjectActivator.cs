namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for activating deserialization of data to an object.
    /// </summary>
    public interface IObjectActivator
    {
        /// <summary>
        /// True when FillProperties can be used on an object that already exists.
        /// </summary>
        bool CanFillProperties { get; }
        /// <summary>
        /// Creates an object from deserialized data.
        /// </summary>
        /// <param name="data">Data to be deserialized.</param>
        /// <returns>Created object.</returns>
        object CreateObject(IDeserializationData data);
        /// <summary>
        /// Fills the properties of an item from deserialized data.
        /// </summary>
        void FillProperties(IDeserializationData data, object item);
    }
}
