/*
 * Declares queries for a file's attributes and for whether a folder can be read or written.
 */
using System.IO;

namespace LorsaRa.Common.IO
{
    public interface IAccessToFilesService
    {
        FileAttributes GetFileAttributes(string path);
        bool HasReadAccessToTheFolder(string path);
        bool HasWriteAccessToTheFolder(string path);
    }
}
