/*
 * File transfer service backed by an IFTP client. It maps paths between a local root and a remote
 * root, checks file existence on both sides and reads checksum files.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorsaRa.Common.IO;

namespace LorsaRa.Data.FTP;

public interface IFTPBasedFileTransferService : IFileTransferService
{
    IFTP FTP { get; }
    string LocalRoot { get; }
    string RemoteRoot { get; }

    Task<IList<PathWithChecksum>> Checksums(
        string checksumFilePath);
    bool LocalFileExists(string path);
    Task<bool> RemoteFileExists(string path);
    string TranslateToLocalPath(
        string path);
    string TranslateToRemotePath(
        string path);
}
