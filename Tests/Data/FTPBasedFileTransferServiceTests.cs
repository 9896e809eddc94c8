using System;
using System.Collections.Generic;
using System.IO;
using LorsaRa.Common.IO;
using LorsaRa.Data.FTP;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Data
{
    /// <summary>
    /// Upload and cached download through FTPBasedFileTransferService, on an FTP server held in memory.
    /// </summary>
    [TestClass]
    public class FTPBasedFileTransferServiceTests
    {
        private string _folder;

        [TestInitialize]
        public void CreateFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), "CalreLorFTPTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TestCleanup]
        public void DeleteFolder()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A file sent again to the same path with new content is downloaded with the new content by a client
        /// that cached the old one.
        /// </summary>
        [TestMethod]
        public void ResentFileReplacesCachedCopy()
        {
            var service = new FTPBasedFileTransferService(new MemoryFTP(), new FileChecksumProvider(), Path.Combine(_folder, "cache"), "root");
            string file = Path.Combine(_folder, "file.txt");
            string copy = Path.Combine(_folder, "copy.txt");

            File.WriteAllText(file, "one");
            Assert.IsNotNull(service.SendFile(file, "a/b.txt").Result);
            Assert.IsTrue(service.DownloadFile("a/b.txt", copy).Result);
            Assert.AreEqual("one", File.ReadAllText(copy));

            File.WriteAllText(file, "two");
            Assert.IsNotNull(service.SendFile(file, "a/b.txt").Result);
            Assert.IsTrue(service.DownloadFile("a/b.txt", copy).Result);
            Assert.AreEqual("two", File.ReadAllText(copy));
        }

        /// <summary>
        /// A file whose content is already in the folder under another name is still sent to its own path.
        /// </summary>
        [TestMethod]
        public void SameContentIsSentToASecondPath()
        {
            var service = new FTPBasedFileTransferService(new MemoryFTP(), new FileChecksumProvider(), Path.Combine(_folder, "cache"), "root");
            string file = Path.Combine(_folder, "file.txt");
            string copy = Path.Combine(_folder, "copy.txt");

            File.WriteAllText(file, "one");
            Assert.IsNotNull(service.SendFile(file, "a/b.txt").Result);
            Assert.AreEqual("a/c.txt", service.SendFile(file, "a/c.txt").Result.Path);
            Assert.IsTrue(service.DownloadFile("a/c.txt", copy).Result);
            Assert.AreEqual("one", File.ReadAllText(copy));
        }

        /// <summary>
        /// A deleted file sent again with the same content is on the server again.
        /// </summary>
        [TestMethod]
        public void DeletedFileIsSentAgain()
        {
            var service = new FTPBasedFileTransferService(new MemoryFTP(), new FileChecksumProvider(), Path.Combine(_folder, "cache"), "root");
            string file = Path.Combine(_folder, "file.txt");

            File.WriteAllText(file, "one");
            Assert.IsNotNull(service.SendFile(file, "a/b.txt").Result);
            Assert.IsTrue(service.DeleteFile("a/b.txt").Result);
            Assert.IsNotNull(service.SendFile(file, "a/b.txt").Result);
            Assert.IsTrue(service.RemoteFileExists("root/a/b.txt").Result);
        }

        /// <summary>
        /// A file missing on the server fails to download every time, not only the first.
        /// </summary>
        [TestMethod]
        public void MissingFileFailsToDownloadTwice()
        {
            var service = new FTPBasedFileTransferService(new MemoryFTP(), new FileChecksumProvider(), Path.Combine(_folder, "cache"), "root");
            string copy = Path.Combine(_folder, "copy.txt");

            Assert.IsFalse(service.DownloadFile("a/b.txt", copy).Result);
            Assert.IsFalse(service.DownloadFile("a/b.txt", copy).Result);
        }

        /// <summary>
        /// Keeps the remote files as bytes by their remote path.
        /// </summary>
        private class MemoryFTP : IFTP
        {
            private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

            public FTPSettings FTPSettings => default(FTPSettings);

            public void CreateDirectory(string directory)
            {
            }

            public bool DeleteDirectory(string directory, int tryOuts) => throw new NotSupportedException();

            public bool DeleteFile(string remoteFileName, int tryOuts) => _files.Remove(remoteFileName);

            public (bool, byte[]) DownloadData(string remoteFileName, int tryOuts)
            {
                return _files.TryGetValue(remoteFileName, out var data) ? (true, data) : (false, null);
            }

            public bool DownloadFile(string remoteFileName, string localFileName, int tryOuts)
            {
                if (!_files.TryGetValue(remoteFileName, out var data))
                {
                    return false;
                }

                File.WriteAllBytes(localFileName, data);
                return true;
            }

            public bool FileExists(string remoteFileName) => _files.ContainsKey(remoteFileName);

            public string[] GetFiles(string directory) => throw new NotSupportedException();

            public IList<string> ListDirectory(string directory, int tryOuts) => throw new NotSupportedException();

            public bool RenameFile(string oldFileName, string newFileNameRelativeToOldFileName, int tryOuts) => throw new NotSupportedException();

            public bool UploadData(string remoteFileName, Stream stream)
            {
                var data = new MemoryStream();
                stream.CopyTo(data);
                _files[remoteFileName] = data.ToArray();
                return true;
            }

            public bool UploadFile(string remoteFileName, string localFileName, int tryOuts)
            {
                _files[remoteFileName] = File.ReadAllBytes(localFileName);
                return true;
            }
        }
    }
}
