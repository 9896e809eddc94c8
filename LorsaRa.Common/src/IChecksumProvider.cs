namespace LorsaRa.Common
{
    /// <summary>
    /// Works out a checksum of type TChecksum for a source.
    /// </summary>
    public interface IChecksumProvider<TSource, TChecksum>
    {
        TChecksum GetChecksum(TSource source);
    }

    /// <summary>
    /// Works out a byte checksum (a hash) for a source.
    /// </summary>
    public interface IChecksumProvider<TSource> : IChecksumProvider<TSource, byte[]>
    {
    }
}
