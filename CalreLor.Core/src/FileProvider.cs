/*
 * Fetches data files from the configured server into a local data directory and decides whether a
 * cached copy needs refreshing by comparing its CRC against an expected checksum. Asynchronous
 * downloads write into the temp directory and are registered per remote path, so concurrent
 * requests for one file share a single transfer and its callback list. The completion handler
 * moves the finished file into the data directory and then delivers the callbacks, either through
 * a dispatcher or, in unit tests, when IsDownloadingFiles is polled. All shared state is guarded
 * by locking _stringBuilder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Threading;

using LorsaRa.Common;

namespace CalreLor.Core
{
    public class FileProvider
    {
        /// <summary>
        /// Type keys compared ordinally and case-sensitively by the Is*Type methods below.
        /// </summary>
        public const string ThumbnailType = "thumbnails";
        public const string ImageType = "foto";
        public const string CatalogSheetType = "katalogseiten";
        public const string OnlineDataSheet = "onlinedatasheet";
        public const string DataSheetType = "datenblaetter";
        public const string ModelType = "cadsymbol";
        public const string SingleLineSymbolType = "singleline";
        public const string MultiLineSymbolType = "multiline";
        public const string OnlineCatalog = "onlinekatalog";

        /// <summary>
        /// Scratch buffer for building hex checksums, and also the lock object guarding every
        /// shared field in this class.
        /// </summary>
        private StringBuilder _stringBuilder;
        /// <summary>
        /// Single shared CRC instance, only used while the lock is held.
        /// </summary>
        private Crc32 _crc;
        /// <summary>
        /// Pending async downloads keyed by full remote path; Item1 is the caller's relative path,
        /// Item2 the callbacks to run once it finishes.
        /// </summary>
        private Dictionary<string, Tuple<string, List<Action<string, bool>>>> _fileDownloadItems;
        /// <summary>
        /// Completed (remotePath, succeeded) pairs queued in unit-test mode until
        /// IsDownloadingFiles drains them.
        /// </summary>
        private HashSet<(string, bool)> _completedDownloads;

        /// <summary>
        /// Singleton; the constructor is private.
        /// </summary>
        public static FileProvider Instance = new FileProvider();

        private FileProvider()
        {
            _fileDownloadItems = new Dictionary<string, Tuple<string, List<Action<string, bool>>>>();
            _completedDownloads = new HashSet<(string, bool)>();
            _crc = new Crc32();
            _stringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Blocking download into the data directory. Returns the local path, or null after logging
        /// if the directory cannot be created or the download throws.
        /// </summary>
        public string DownloadFile(string path)
        {
            using (WebClientEx webClient = DeploymentManager.Instance.InitializeWebClient())
            {
                string remotePath = Path.Combine(DeploymentManager.Instance.ServerConfiguration.DataPath, path);
                string localPath = Path.Combine(DeploymentManager.Instance.DataDirectory, path);

                string directory = Path.GetDirectoryName(localPath);
                if (!Directory.Exists(directory))
                {
                    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch (Exception exc)
                    {
                        ApplicationLog.Instance.AddException(exc);
                        return null;
                    }
                }

                try
                {
                    webClient.DownloadFile(remotePath, localPath, 3);
                }
                catch (Exception exc)
                {
                    ApplicationLog.Instance.AddException(exc);
                    return null;
                }

                return localPath;
            }
        }

        /// <summary>
        /// Returns without registering anything and without invoking onDownloaded when there is no
        /// server configuration or the server data state is invalid.
        /// </summary>
        public void DownloadFileAsync(string path, Action<string, bool> onDownloaded)
        {
            if (TypeHelper.IsNull(DeploymentManager.Instance.ServerConfiguration)
                || DeploymentManager.Instance.ServerDataState == ServerDataState.Invalid)
            {
                return;
            }

            string remotePath = Path.Combine(DeploymentManager.Instance.ServerConfiguration.DataPath, path);

            lock (_stringBuilder)
            {
                // A download for this remote path is already in flight, so the callback is only
                // attached to it and no second transfer starts.
                if (_fileDownloadItems.TryGetValue(remotePath, out var list))
                {
                    if (onDownloaded != null)
                    {
                        list.Item2.Add(onDownloaded);
                    }
                    return;
                }

                string localPath = Path.Combine(DeploymentManager.Instance.TempDirectory, path);
                string directory = Path.GetDirectoryName(localPath);

                if (!Directory.Exists(directory))
                {
                    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch (Exception exc)
                    {
                        ApplicationLog.Instance.AddException(exc);
                        // Directory creation failed: nothing is registered and the callback is
                        // never invoked.
                        return;
                    }
                }

                // Each download gets its own client, which the completion handler unsubscribes and
                // disposes.
                var webClient = DeploymentManager.Instance.InitializeWebClient();
                webClient.DownloadFileCompleted += OnFileDownloadCompleted;

                var list2 = new List<Action<string, bool>>();
                if (onDownloaded != null)
                {
                    list2.Add(onDownloaded);
                }
                // The entry is registered inside the lock before the transfer starts, and
                // remotePath travels as user state, so the completion handler can always find it.
                _fileDownloadItems[remotePath] = new Tuple<string, List<Action<string, bool>>>(path, list2);
                webClient.DownloadFileAsync(new Uri(remotePath), localPath, 3, remotePath);
            }
        }

        /// <summary>
        /// Null or unknown types yield false.
        /// </summary>
        public bool IsAppearanceType(string type)
        {
            return string.Equals(type, SingleLineSymbolType) ||
                string.Equals(type, MultiLineSymbolType) ||
                string.Equals(type, ModelType) ||
                string.Equals(type, ImageType) ||
                string.Equals(type, ThumbnailType);
        }

        public bool IsSymbolType(string type)
        {
            return string.Equals(type, SingleLineSymbolType) ||
                string.Equals(type, MultiLineSymbolType) ||
                string.Equals(type, ModelType);
        }

        public bool IsDatasheetType(string type)
        {
            return string.Equals(type, CatalogSheetType) || string.Equals(type, DataSheetType);
        }

        /// <summary>
        /// Only subdirectories of the data directory are emptied and removed; files directly in it
        /// stay. A failed delete is logged and the loop moves on.
        /// </summary>
        public void DeleteAllCachedFiles()
        {
            var dataDirectory = DeploymentManager.Instance.DataDirectory;
            foreach (var directory in Directory.GetDirectories(dataDirectory))
            {
                foreach (var file in Directory.GetFiles(directory))
                {
                    DeploymentManager.TryDeleteFile(file);
                }
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception exc)
                {
                    ApplicationLog.Instance.AddException(exc);
                }
            }
        }

        /// <summary>
        /// True means the file should be fetched. Rooted paths return false. A missing local file
        /// returns true. An empty checksum accepts any existing file. A failed hash computation
        /// returns true.
        /// </summary>
        public bool NeedsToDownloadFile(string path, string checkSum)
        {
            if (Path.IsPathRooted(path))
            {
                return false;
            }

            // Held because _crc and _stringBuilder are shared with other callers.
            lock (_stringBuilder)
            {
                var localPath = Path.Combine(DeploymentManager.Instance.DataDirectory, path);

                if (!File.Exists(localPath))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(checkSum))
                {
                    return false;
                }

                byte[] fileHash = null;

                try
                {
                    using (var stream = File.OpenRead(localPath))
                    {
                        fileHash = _crc.ComputeHash(stream);
                    }
                }
                catch (Exception exc)
                {
                    ApplicationLog.Instance.AddException(exc);
                    fileHash = null;
                }

                if (fileHash == null)
                {
                    return true;
                }

                // First format: bytes from index 3 down to 0, with the top byte unpadded and
                // dropped when zero. Hash bytes [0x78,0x56,0x34,0x05] give "5"+"34"+"56"+"78" =
                // "5345678".
                for (int i = 3; i >= 0; i--)
                {
                    var b = fileHash[i];

                    // ignore leading zeroes
                    if (i == 3)
                    {
                        if (b > 0)
                        {
                            _stringBuilder.Append(b.ToString("X"));
                        }
                    }
                    else
                    {
                        _stringBuilder.Append(b.ToString("X2"));
                    }
                }

                var actualChecksum = _stringBuilder.ToString();
                _stringBuilder.Clear();

                if (string.Equals(checkSum, actualChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // When the top byte was zero, the next byte can still print with a leading zero,
                // e.g. "0A1B2C". An expected value one character shorter is then compared against
                // "A1B2C", and that result is final.
                if (checkSum.Length == actualChecksum.Length - 1 && actualChecksum[0] == '0')
                {
                    return !string.Equals(checkSum, actualChecksum.Substring(1), StringComparison.OrdinalIgnoreCase);
                }

                // Second format: every byte zero-padded, skipping index 3 only when it is zero.
                // The same bytes give "05345678", matching checksums written with a padded top
                // byte.
                for (int i = 3; i >= 0; i--)
                {
                    var b = fileHash[i];

                    // ignore leading zeroes
                    if (i != 3 || b != 0)
                    {
                        _stringBuilder.Append(b.ToString("X2"));
                    }
                }

                actualChecksum = _stringBuilder.ToString();
                _stringBuilder.Clear();

                if (string.Equals(checkSum, actualChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Only combines the paths; existence is not checked.
        /// </summary>
        public string GetFullPath(string path) => Path.Combine(DeploymentManager.Instance.DataDirectory, path);

        /// <summary>
        /// Runs the callbacks of queued completions while holding the lock, removes their entries,
        /// and then reports whether any downloads are still pending. Completions are only queued
        /// this way in unit-test mode.
        /// </summary>
        public bool IsDownloadingFiles()
        {
            lock (_stringBuilder)
            {
                foreach (var pair in _completedDownloads)
                {
                    Tuple<string, List<Action<string, bool>>> list = null;
                    if (_fileDownloadItems.TryGetValue(pair.Item1, out list))
                    {
                        if (list != null)
                        {
                            foreach (var action in list.Item2)
                            {
                                action(list.Item1, pair.Item2);
                            }
                        }
                        _fileDownloadItems.Remove(pair.Item1);
                    }
                }
                _completedDownloads.Clear();
                return _fileDownloadItems.Count > 0;
            }
        }

        /// <summary>
        /// In-flight transfers continue. Their handler then finds no entry, returns early, and
        /// neither moves the temp file nor runs callbacks.
        /// </summary>
        public void Clear()
        {
            lock (_stringBuilder)
            {
                _fileDownloadItems.Clear();
                _completedDownloads.Clear();
            }
        }

        /// <summary>
        /// Replaces the last three characters with "dxf" whatever they are, so "a/b.dwg" becomes
        /// "a/b.dxf". Strings of four or fewer characters are returned unchanged.
        /// </summary>
        public static string ReplaceDwgDxf(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (path.Length > 4)
            {
                return path.Substring(0, path.Length - 3) + "dxf";
            }

            return path;
        }

        /// <summary>
        /// Mirror of ReplaceDwgDxf, producing "dwg".
        /// </summary>
        public static string ReplaceDxfDwg(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (path.Length > 4)
            {
                return path.Substring(0, path.Length - 3) + "dwg";
            }

            return path;
        }

        /// <summary>
        /// Raised once per async download. The client is released first, then the result is applied
        /// to the registered entry.
        /// </summary>
        private void OnFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var webClient = sender as WebClientEx;
            var remotePath = e.UserState as string;

            webClient.DownloadFileCompleted -= OnFileDownloadCompleted;
            webClient.Dispose();

            Tuple<string, List<Action<string, bool>>> tuple = null;
            lock (_stringBuilder)
            {
                // The entry is gone, for example after Clear, so the completion is dropped.
                if (!_fileDownloadItems.TryGetValue(remotePath, out tuple))
                {
                    return;
                }
            }

            // Both cancellation and an error count as failure.
            bool downloadSucceded = !e.Cancelled && e.Error == null;

            if (downloadSucceded)
            {
                try
                {
                    var localTempPath = Path.Combine(DeploymentManager.Instance.TempDirectory, tuple.Item1);
                    var localDataPath = Path.Combine(DeploymentManager.Instance.DataDirectory, tuple.Item1);

                    var directory = Path.GetDirectoryName(localDataPath);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // The existing copy is deleted first because File.Move does not overwrite its
                    // target.
                    if (File.Exists(localDataPath))
                    {
                        File.Delete(localDataPath);
                    }

                    File.Move(localTempPath, localDataPath);
                }
                catch (Exception exc)
                {
                    ApplicationLog.Instance.AddException(exc);
                    // A failed move turns the result into a failure for the callbacks.
                    downloadSucceded = false;
                }
            }
            else
            {
                try
                {
                    // Removes any partial temp file; delete errors are ignored.
                    File.Delete(Path.Combine(DeploymentManager.Instance.TempDirectory, tuple.Item1));
                }
                catch
                {
                }
            }

            // In unit tests callbacks are deferred to IsDownloadingFiles; otherwise they are
            // posted to the dispatcher of the thread that raised the completion and the entry is
            // removed there under the lock.
            if (ApplicationInfo.IsUnitTest)
            {
                lock (_stringBuilder)
                {
                    // The entry stays in _fileDownloadItems until IsDownloadingFiles drains it, so
                    // requests made in the meantime attach their callbacks and receive this
                    // result.
                    _completedDownloads.Add((remotePath, downloadSucceded));
                }
            }
            else
            {
                // The entry is removed only when the posted action runs, so callbacks attached
                // after completion are still included. The list is copied under the lock and then
                // invoked outside it.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    Action<string, bool>[] actions;
                    lock (_stringBuilder)
                    {
                        actions = tuple.Item2.ToArray();
                        _fileDownloadItems.Remove(remotePath);
                    }
                    foreach (var action in actions)
                    {
                        action(tuple.Item1, downloadSucceded);
                    }
                }));
            }
        }
    }
}
