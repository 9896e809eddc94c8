/*
 * Declares asynchronous delete, download and send of files, each with a number of attempts;
 * sending returns a path paired with a checksum.
 */
using System.Threading.Tasks;

namespace LorsaRa.Common.IO
{
    public interface IFileTransferService
    {
        Task<bool> DeleteFile(string remotePath, int attempts);
        Task<bool> DownloadFile(string relativePath, string localPath, int attempts);
        Task<PathWithChecksum> SendFile(string localPath, string remotePath, int attempts);
    }
}
