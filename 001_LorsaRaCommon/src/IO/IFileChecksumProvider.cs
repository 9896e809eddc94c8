namespace LorsaRa.Common.IO
{
    public interface IFileChecksumProvider
    {
        byte[] GetChecksum(string path);
    }
}
