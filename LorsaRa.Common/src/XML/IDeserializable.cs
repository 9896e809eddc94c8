/*
 * Declares a callback taking an IReader, for objects restored through deserialization.
 */
namespace LorsaRa.Common.XML
{
    public interface IDeserializable
    {
        void OnActivated(IReader reader);
    }
}
