/*
 * Document factory for documents stored as files, opened and saved through subclass stream
 * methods. It coordinates with other holders through a lock file next to each document: locking
 * creates "<path>.lock" and holds it open with read-only sharing. When a document opens read-only
 * while locked, a watcher waits for the lock file's deletion and then passes the document to
 * OnDocumentUnlocked. Saving writes a temporary file in the target directory first and then moves
 * it over the target.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorsaRa.Common.Documents
{
    public abstract class FileDocumentFactory : DocumentFactory
    {
        string _lockExtension;
        /// <summary>
        /// Held lock-file streams keyed by document file path; an entry means this factory holds
        /// that lock.
        /// </summary>
        Dictionary<string, FileStream> _lockFileStreams;
        /// <summary>
        /// Watchers on lock files, each mapped to the read-only document waiting on it. Entries are
        /// removed when the lock file is deleted or the document closes.
        /// </summary>
        Dictionary<FileSystemWatcher, IDocument> _unlockFileWatchers;

        public FileDocumentFactory(Func<IDocument> createMethod, DocumentType baseType, 
            IList<DocumentType> importTypes, IList<DocumentType> exportTypes)
            : base(createMethod, baseType, importTypes, exportTypes)
        {
            _lockExtension = ".lock";
            _lockFileStreams = new Dictionary<string, FileStream>();
            _unlockFileWatchers = new Dictionary<FileSystemWatcher, IDocument>();
        }

        #region Public properties

        public string LockExtension
        {
            get { return _lockExtension; }
            set
            {
                // An empty extension would make the lock path equal the document path.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("LockExtension");
                _lockExtension = value;
            }
        }

        #endregion

        #region Public methods

        public bool IsReadOnly(string filePath)
        {
            try
            {
                // Any error, such as a missing file, is logged and reported as not read-only.
                return ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) > 0);
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                return false;
            }
        }
        public override bool IsLocked(Uri uri)
        {
            return IsLocked(GetFilePath(uri));
        }

        public static void ReplaceFile(string destinationFilePath, string sourceFilePath, string backupFileName)
        {
            try
            {
                // File.Move fails when the destination exists, so a plain move succeeds only for a
                // new file. Otherwise File.Replace swaps the file in, keeping the old content
                // under backupFileName, which is then deleted.
                File.Move(sourceFilePath, destinationFilePath);
            }
            catch
            {
                try
                {
                    File.Replace(sourceFilePath, destinationFilePath, backupFileName);
                    File.Delete(backupFileName);
                }
                catch (Exception e)
                {
                    // As a last resort the destination is deleted and the move retried; an
                    // exception here propagates to the caller.
                    ApplicationLog.Instance.AddException(e);
                    File.Delete(destinationFilePath);
                    File.Move(sourceFilePath, destinationFilePath);
                }
            }
        }

        #endregion

        #region Document methods

        protected override IDocument DoOpenIt(Uri uri, ref bool readOnly)
        {
            string filePath = GetFilePath(uri);

            // A file marked read-only on disk forces read-only opening whatever the caller asked
            // for, and the updated flag flows back through ref.
            readOnly = readOnly || IsReadOnly(filePath);

            IDocument document = null;

            using (FileStream fs = File.OpenRead(filePath))
            {
                document = DoOpen(fs, ref readOnly);

                // Only a document opened read-only while its lock is held gets a watcher. The
                // watcher filters on the lock file's name within its directory and fires when that
                // file is deleted.
                if (document != null && readOnly && IsLocked(uri))
                {
                    try
                    {
                        string lockPath = GetLockFilePath(filePath);
                        FileSystemWatcher lockWatcher = new FileSystemWatcher(
                            Path.GetDirectoryName(lockPath), Path.GetFileName(lockPath));

                        lockWatcher.Deleted += DocumentUnlocked;
                        lockWatcher.EnableRaisingEvents = true;
                        _unlockFileWatchers[lockWatcher] = document;
                    }
                    catch (Exception e)
                    {
                        // A failure to set up the watcher is only logged; the document still
                        // opens, just without unlock notification.
                        ApplicationLog.Instance.AddException(e);
                    }
                }
            }

            return document;
        }
        protected override void DoSave(IDocument document, Uri uri)
        {
            string filePath = GetFilePath(uri);
            string direcPath = Path.GetDirectoryName(filePath);
            string file1Path;
            // Two unused random names in the target's directory: the first receives the new
            // content, and the second is the backup name for File.Replace.
            do
            {
                file1Path = Path.Combine(direcPath, Path.GetRandomFileName());
            }
            while (File.Exists(file1Path));

            string file2Path;
            do
            {
                file2Path = Path.Combine(direcPath, Path.GetRandomFileName());
            }
            while (File.Exists(file2Path));

            try
            {
                using (FileStream fs = File.Create(file1Path))
                {
                    DoSave(document, fs);
                    try
                    {
                        // Flush(true) also flushes operating-system buffers to disk before the
                        // file is moved into place.
                        fs.Flush(true);
                    }
                    catch(ObjectDisposedException e)
                    {
                        ApplicationLog.Instance.AddException(e);
                    }
                }

                ReplaceFile(filePath, file1Path, file2Path);
            }
            finally
            {
                // Both temporary paths are deleted whether or not saving succeeded. After a
                // successful move they usually no longer exist, and File.Delete does not throw for
                // a missing file.
                try
                {
                    File.Delete(file1Path);
                }
                catch (Exception e)
                {
                    ApplicationLog.Instance.AddException(e);
                }

                try
                {
                    File.Delete(file2Path);
                }
                catch (Exception e)
                {
                    ApplicationLog.Instance.AddException(e);
                }
            }
        }
        protected override void DoCloseIt(IDocument document)
        {
            // Closing a document stops and disposes any unlock watcher waiting on it.
            FileSystemWatcher watcher = GetUnlockFileWatcher(document);
            if (watcher != null)
            {
                _unlockFileWatchers.Remove(watcher);
                watcher.Deleted -= DocumentUnlocked;
                watcher.Dispose();
            }
        }

        protected override void DoBackup(Uri sourceUri, Uri targetUri)
        {
            string sourceFilePath = GetFilePath(sourceUri);
            string targetFilePath = GetFilePath(targetUri);

            File.Copy(sourceFilePath, targetFilePath, true);
        }

        protected override bool DoesExist(Uri uri)
        {
            try
            {
                return File.Exists(GetFilePath(uri));
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                return false;
            }
        }
        protected override void DoValidate(Uri uri)
        {
            if (!uri.IsFile)
                throw new ArgumentException("Uri does not represent a file.", "uri");
        }

        protected override bool DoLock(IDocument document, bool doLock, bool resaving)
        {
            return DoLock(GetFilePath(document.Uri), doLock, resaving);
        }
        protected virtual bool DoLock(string filePath, bool doLock, bool resaving)
        {
            // When resaving, the lock is left as it is and false is returned.
            if (resaving)
                return false;

            return Lock(filePath, doLock);
        }
        protected virtual bool Lock(string filePath, bool doLock)
        {
            try
            {
                string lockPath = GetLockFilePath(filePath);
                FileStream fs;
                // FileMode.Create creates or truncates the lock file. FileShare.Read lets others
                // read it but makes any second attempt to open it for writing fail, and that
                // failure is how a lock is detected.
                if (doLock)
                {
                    fs = File.Open(lockPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    _lockFileStreams[filePath] = fs;
                }
                else
                {
                    // Unlocking a path with no held stream throws from the dictionary lookup, and
                    // the catch turns that into false.
                    fs = _lockFileStreams[filePath];
                    fs.Dispose();
                    _lockFileStreams.Remove(filePath);
                    File.Delete(lockPath);
                }

                return true;
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                return false;
            }
        }
        /// <summary>
        /// The factory's own locks count as locked. A read-only file or a missing lock file means
        /// unlocked. An existing lock file is probed by trying to take the lock: success means
        /// nobody holds it, so the lock is released at once, which deletes the file, and false is
        /// returned.
        /// </summary>
        protected bool IsLocked(string filePath)
        {
            if (_lockFileStreams.ContainsKey(filePath))
                return true;

            string lockPath = GetLockFilePath(filePath);

            if (IsReadOnly(filePath) || !File.Exists(lockPath))
                return false;

            if (Lock(filePath, true))
            {
                Lock(filePath, false);
                return false;
            }

            return true;
        }

        protected string GetLockFilePath(string filePath)
        {
            // For example, C:\Docs\plan.xml with the default extension gives
            // C:\Docs\plan.xml.lock.
            return filePath + LockExtension;
        }
        protected FileSystemWatcher GetUnlockFileWatcher(IDocument document)
        {
            // Linear search by document reference; returns null when the document has no watcher.
            foreach (var item in _unlockFileWatchers)
                if (item.Value == document)
                    return item.Key;

            return null;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread. The watcher is detached, removed
        /// from the map and disposed, and its document is passed to OnDocumentUnlocked; errors are
        /// only logged.
        /// </summary>
        void DocumentUnlocked(object sender, FileSystemEventArgs e)
        {
            try
            {
                FileSystemWatcher watcher = sender as FileSystemWatcher;
                watcher.Deleted -= DocumentUnlocked;

                IDocument document = _unlockFileWatchers[watcher];
                _unlockFileWatchers.Remove(watcher);
                if (document != null)
                    OnDocumentUnlocked(document);

                watcher.Dispose();
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
            }
        }
        static string GetFilePath(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            return uri.LocalPath;
        }

        #endregion

        #region Abstract methods

        protected abstract IDocument DoOpen(Stream fileStream, ref bool readOnly);
        protected abstract void DoSave(IDocument document, Stream fileStream);

        #endregion

    }
}
