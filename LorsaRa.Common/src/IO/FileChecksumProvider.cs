/*
 * Computes a SHA-256 hash of a file's whole contents, which are read into memory at once.
 */
using System;

namespace LorsaRa.Common.IO
{
    public class FileChecksumProvider : IFileChecksumProvider
    {
        public byte[] GetChecksum(string path)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(path, "source");

            // Any read or hashing failure returns an empty array instead of throwing, so callers
            // must treat a zero-length result as no checksum.
            try
            {
                return System.Security.Cryptography.SHA256.Create().ComputeHash(System.IO.File.ReadAllBytes(path));
            }
            catch
            {
                return Array.Empty<byte>();
            }
        }
    }
}
