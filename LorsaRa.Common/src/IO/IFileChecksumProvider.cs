/*
 * Shorthand for IChecksumProvider<string>, with no members of its own.
 */
namespace LorsaRa.Common.IO
{
    public interface IFileChecksumProvider : IChecksumProvider<string>
    {
    }
}
