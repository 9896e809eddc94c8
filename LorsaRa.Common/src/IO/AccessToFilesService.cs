/*
 * Probes folder access by attempting the operation itself rather than by inspecting permissions.
 * Read access means a top-level file listing succeeds, and write access means a throwaway file can
 * be created.
 */
using System;
using System.IO;

namespace LorsaRa.Common.IO
{
    public class AccessToFilesService : IAccessToFilesService
    {
        public System.IO.FileAttributes GetFileAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        /// <summary>
        /// An access denial returns false without logging. Any other failure, such as a missing
        /// folder or a malformed path, is logged through ApplicationLog and also returns false.
        /// </summary>
        public bool HasReadAccessToTheFolder(string path)
        {
            try
            {
                System.IO.Directory.GetFiles(path, "*.*", System.IO.SearchOption.TopDirectoryOnly);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
        }

        public bool HasWriteAccessToTheFolder(string path)
        {
            try
            {
                // A random file name avoids clashing with existing files, and a buffer size of 1
                // keeps the probe small. DeleteOnClose removes the file when the empty using block
                // disposes the stream, so no file is left behind.
                using (System.IO.File.Create(
                    System.IO.Path.Combine(path,
                    System.IO.Path.GetRandomFileName()),
                    1,
                    System.IO.FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
        }
    }
}
