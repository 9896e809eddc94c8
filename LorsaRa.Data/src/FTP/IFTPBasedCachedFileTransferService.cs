/*
 * FTP-based file transfer service whose cache can be cleared explicitly.
 */
using LorsaRa.Common.IO;

namespace LorsaRa.Data.FTP;

public interface IFTPBasedCachedFileTransferService : IFTPBasedFileTransferService, IFileTransferService
{
    void ClearCache();
}
