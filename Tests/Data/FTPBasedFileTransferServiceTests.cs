using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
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
        private string _file;
        private string _copy;
        private FTPBasedFileTransferService _service;

        /// <summary>
        /// A temporary folder holding the local file and the downloaded copy, and a service on an empty server.
        /// </summary>
        [TestInitialize]
        public void CreateFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), "CalreLorFTPTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            _file = Path.Combine(_folder, "file.txt");
            _copy = Path.Combine(_folder, "copy.txt");
            _service = new FTPBasedFileTransferService(new MemoryFTP(), new FileChecksumProvider(), Path.Combine(_folder, "cache"), "root");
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
            File.WriteAllText(_file, "one");
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.IsTrue(_service.DownloadFile("a/b.txt", _copy).Result);
            Assert.AreEqual("one", File.ReadAllText(_copy));

            File.WriteAllText(_file, "two");
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.IsTrue(_service.DownloadFile("a/b.txt", _copy).Result);
            Assert.AreEqual("two", File.ReadAllText(_copy));
        }

        /// <summary>
        /// A file whose content is already in the folder under another name is still sent to its own path.
        /// </summary>
        [TestMethod]
        public void SameContentIsSentToASecondPath()
        {
            File.WriteAllText(_file, "one");
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.AreEqual("a/c.txt", _service.SendFile(_file, "a/c.txt").Result.Path);
            Assert.IsTrue(_service.DownloadFile("a/c.txt", _copy).Result);
            Assert.AreEqual("one", File.ReadAllText(_copy));
        }

        /// <summary>
        /// A deleted file sent again with the same content is on the server again.
        /// </summary>
        [TestMethod]
        public void DeletedFileIsSentAgain()
        {
            File.WriteAllText(_file, "one");
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.IsTrue(_service.DeleteFile("a/b.txt").Result);
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.IsTrue(_service.RemoteFileExists("root/a/b.txt").Result);
        }

        /// <summary>
        /// A file missing on the server fails to download every time, not only the first.
        /// </summary>
        [TestMethod]
        public void MissingFileFailsToDownloadTwice()
        {
            Assert.IsFalse(_service.DownloadFile("a/b.txt", _copy).Result);
            Assert.IsFalse(_service.DownloadFile("a/b.txt", _copy).Result);
        }

        /// <summary>
        /// A download to a relative local path, which is not copied to, is reported as failed.
        /// </summary>
        [TestMethod]
        public void DownloadToRelativePathFails()
        {
            File.WriteAllText(_file, "one");
            Assert.IsNotNull(_service.SendFile(_file, "a/b.txt").Result);
            Assert.IsFalse(_service.DownloadFile("a/b.txt", "copy.txt").Result);
        }

        /// <summary>
        /// An absolute local path keeps its folders under the remote root; only its root ("/" or a drive) goes.
        /// </summary>
        [TestMethod]
        public void AbsoluteLocalPathKeepsItsFolders()
        {
            string expected = "root/" + _file.Substring(Path.GetPathRoot(_file).Length).Replace('\\', '/');
            Assert.AreEqual(expected, _service.TranslateToRemotePath(_file));
        }

        /// <summary>
        /// While a slow upload holds the folder's lock past its 10 seconds of lifetime, a second client is refused
        /// the lock, as the holder keeps it fresh.
        /// </summary>
        [TestMethod]
        public void LockHeldPastItsLifetimeRefusesSecondClient()
        {
            var server = (MemoryFTP)_service.FTP;
            server.DataDelay = 1000;
            server.FileDelay = 10000;
            var second = new FTPBasedFileTransferService(server.SecondClient(), new FileChecksumProvider(), Path.Combine(_folder, "cache2"), "root");
            File.WriteAllText(_file, "one");
            File.WriteAllText(_copy, "two");

            var first = Task.Run(() => _service.SendFile(_file, "a/b.txt"));
            Thread.Sleep(10500);
            var e = Assert.ThrowsException<AggregateException>(() => second.SendFile(_copy, "a/c.txt").Result);
            Assert.IsInstanceOfType(e.InnerException, typeof(SecurityException));
            Assert.IsNotNull(first.Result);
        }

        /// <summary>
        /// Keeps the remote files as bytes by their remote path.
        /// </summary>
        private class MemoryFTP : IFTP
        {
            private readonly ConcurrentDictionary<string, byte[]> _files;

            public MemoryFTP() : this(new ConcurrentDictionary<string, byte[]>())
            {
            }

            private MemoryFTP(ConcurrentDictionary<string, byte[]> files)
            {
                _files = files;
            }

            /// <summary>
            /// Milliseconds that each upload of data (lock, checksum list) takes.
            /// </summary>
            public int DataDelay { get; set; }

            /// <summary>
            /// Milliseconds that each upload of a file takes.
            /// </summary>
            public int FileDelay { get; set; }

            public FTPSettings FTPSettings => default(FTPSettings);

            public void CreateDirectory(string directory)
            {
            }

            public bool DeleteDirectory(string directory, int tryOuts) => throw new NotSupportedException();

            public bool DeleteFile(string remoteFileName, int tryOuts) => _files.TryRemove(remoteFileName, out _);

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

            /// <summary>
            /// Another client of the same server, with no delays.
            /// </summary>
            public MemoryFTP SecondClient() => new MemoryFTP(_files);

            public bool UploadData(string remoteFileName, Stream stream)
            {
                var data = new MemoryStream();
                stream.CopyTo(data);
                Thread.Sleep(DataDelay);
                _files[remoteFileName] = data.ToArray();
                return true;
            }

            public bool UploadFile(string remoteFileName, string localFileName, int tryOuts)
            {
                Thread.Sleep(FileDelay);
                _files[remoteFileName] = File.ReadAllBytes(localFileName);
                return true;
            }
        }
    }
}
