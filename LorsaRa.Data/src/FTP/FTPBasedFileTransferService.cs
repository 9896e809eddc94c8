using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;

using LorsaRa.Common;
using LorsaRa.Common.IO;
using LorsaRa.Common.XML;

using Formatter = System.Globalization.CultureInfo;
using NumberStyles = System.Globalization.NumberStyles;
using DateTimeStyles = System.Globalization.DateTimeStyles;

namespace LorsaRa.Data.FTP;

/// <summary>
///   Provides assortment of data caching and transfer via FTP protocol 
/// </summary>
/// <remarks>
///   The general idea :
///   - Caching is build on top of a file system to avoid loss of caching data
///   - When new file is uploaded checksum data is created and appended to the 
///     the others remote (FTP) checksum data(all checksums data is stored in the a single file
///     under the same directory as the actual file)
///   - When (simultaneously) multiple client(s) read/update the remote checksum file, locker is used.
///     Locker works as follows
///     - A file with the extension lock is created by a file upload call. If exception occurs locking fails
///     - After file is created all clients are refused to use the same directory
///     - To prevent lock files stalling the lock file holds its creation time and duration,
///       it is refreshed while upload is in a progress and it can be broken once it expires
///       
/// </remarks>
public class FTPBasedFileTransferService : IFTPBasedFileTransferService
{
  #region Constants
  
  /// <summary>
  /// The checksum list for a folder sits beside its files under this name, one list per remote
  /// directory.
  /// </summary>
  private const string ChecksumFileName = "Checksums.dat";
  /// <summary>
  /// Lock lifetime in seconds; it is written into the lock file and also sets the refresh timer
  /// interval to half of it, so the lock is rewritten every 5 seconds while held.
  /// </summary>
  private const int LockDuration = 10;

  #endregion

  #region Static and read-only fields

  private static readonly char LocalPathSeparator = Path.DirectorySeparatorChar;
  private static readonly char RemotePathSeparator = '/';

  #endregion

  #region Constructors

  /// <summary>
  ///   Constructor
  /// </summary>
  /// <param name="ftp">
  /// FTP object which offers low level functionality such as uploads and downloads
  /// </param>
  /// <param name="checksumProvider">
  /// Checksum algorithm
  /// </param>
  /// <param name="localRoot">
  /// Top caching directory
  /// </param>
  /// <param name="remoteRoot">
  /// Top directory on the FTP server 
  /// </param>
  public FTPBasedFileTransferService(
    IFTP ftp,
    IChecksumProvider<string> checksumProvider,
    string localRoot,
    string remoteRoot)
  {
    ValidationHelper.ValidateNonNullArgument(checksumProvider, nameof(checksumProvider));
    ValidationHelper.ValidateNonNullArgument(ftp);
    ValidationHelper.ValidateNonNullOrEmptyArgument(localRoot);
    ValidationHelper.ValidateNonNullOrEmptyArgument(remoteRoot);

    ChecksumProvider = checksumProvider;
    FTP = ftp;
    LocalRoot = localRoot;
    RemoteRoot = remoteRoot;
  }

  #endregion

  #region Methods

  /// <exception cref="InvalidOperationException"/>
  /// <exception cref="XMLParserPerformanceLimitException"/>
  /// <exception cref="XMLParserSecurityLimitException"/>
  /// <exception cref="XMLReadException"/>
  public virtual async Task<IList<PathWithChecksum>> Checksums(string checksumFilePath)
  {
    byte[]? data = null;
    // A missing checksum file is not an error: data stays null and parsing yields an empty list.
    if (await RemoteFileExists(FTP, checksumFilePath))
    {
      var (ok, content) = await DownloadData(FTP, checksumFilePath);
      if (!ok)
      {
        throw new InvalidOperationException("Failed to download checksum data");
      }
      data = content;
    }
    return ParseChecksumsData(data);
  }

  public async Task<bool> DeleteFile(string remotePath, int attempts = 1)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(remotePath);

    var localPath = TranslateToLocalPath(remotePath);
    remotePath = TranslateToRemotePath(remotePath);

    var ok = await DeleteRemoteFile(FTP, remotePath, attempts);
    if (ok && LocalFileExists(localPath))
    {
      try
      {
        File.Delete(localPath);
      }
      catch (Exception e)
      {
        ApplicationLog.Instance.AddException(e);
        return false;
      }
    }

    return ok;
  }

  public async Task<bool> DownloadFile(string relativePath, string localPath, int attempts = 1)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(localPath);
    ValidationHelper.ValidateNonNullOrEmptyArgument(relativePath);

    string cachedFilePath = TranslateToLocalPath(relativePath);
    var cachedFileChecksum = ChecksumProvider.GetChecksum(cachedFilePath);

    // Finds the proper caching file path
    string checksumFilePath = GetChecksumFilePath(relativePath);
    IList<PathWithChecksum> checksums = await Checksums(checksumFilePath);
    // The cache is reused only when the list has an entry for this exact path whose checksum
    // matches the local cached file byte for byte.
    if (checksums?.FirstOrDefault(c =>
                                   {
                                     return c?.Path == relativePath && Enumerable.SequenceEqual(c.Checksum, cachedFileChecksum);
                                   })
        is { })
    {
      // Correct cache already exists
      return CopyLocalFile(cachedFilePath, localPath);
    }

    // When a cached copy already exists, a failed download still falls through to copying the old
    // cached file.
    bool wasCached = LocalFileExists(cachedFilePath);
    if (!wasCached)
    {
      // Creates an empty placeholder for files which does not exists remote side
      if (!CreateLocalFile(cachedFilePath))
      {
        return false;
      }
    }

    // Download new file from remote storage and updates a local file with new download
    if (!await DownloadRemoteFile(FTP, EnsureRemotePathWithRoot(relativePath), cachedFilePath) && !wasCached)
    {
      // The empty placeholder goes again, so a later call does not take it for a cached copy.
      File.Delete(cachedFilePath);
      return false;
    }

    return CopyLocalFile(cachedFilePath, localPath);
  }

  /// <summary>
  ///   Checks files existence in local storage
  /// </summary>
  /// <param name="path">
  /// Path to file
  /// </param>
  /// <exception cref="ArgumentNullException"/>
  /// <exception cref="ArgumentException"/>
  /// <exception cref="SecurityException"/>
  /// <exception cref="UnauthorizedAccessException"/>
  /// <exception cref="PathTooLongException"/>
  /// <exception cref="NotSupportedException"/>
  public bool LocalFileExists(string path)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(path);

    return File.Exists(path);
  }

  public Task<bool> RemoteFileExists(string path)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(path);

    return RemoteFileExists(FTP, path);
  }

  /// <summary>
  ///   Sends file to remote storage
  /// </summary>
  /// <param name="localPath">
  /// Path to the file which is uploaded
  /// </param>
  /// <param name="remotePath">
  /// Destination on a  remote storage
  /// </param>
  /// <returns>
  /// Remote file with checksum data
  /// </returns>
  /// <exception cref="InvalidOperationException"/>
  /// <exception cref="XMLParserPerformanceLimitException"/>
  /// <exception cref="XMLParserSecurityLimitException"/>
  /// <exception cref="XMLReadException"/>
  public virtual async Task<PathWithChecksum> SendFile(
    string localPath,
    string remotePath,
    int attempts = 1)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(localPath);
    ValidationHelper.ValidateNonNullOrEmptyArgument(remotePath);

    if (!LocalFileExists(localPath))
    {
      throw new FileNotFoundException($"File '{localPath}' not exists.");
    }

    // The lock covers the whole directory of remotePath, so uploads to sibling files wait on one
    // another.
    var directoryLocker = CreateDirectoryLocker(remotePath);
    try
    {
      // Throws rather than returns when the lock is held and not yet expired; the finally block
      // still disposes the locker.
      if (!await directoryLocker.Lock(LockDuration))
      {
        throw new SecurityException("Can not create remote directory lock");
      }

      // The checksum list is read only after the lock is taken, so the read, append and rewrite
      // below are not interleaved with other clients that also lock.
      var checksumFilePath = GetChecksumFilePath(remotePath);
      var checksums = await Checksums(checksumFilePath);
      var checksum = ChecksumProvider.GetChecksum(localPath);

      // Matches on path and checksum, so only this path already holding identical content counts
      // as already uploaded; an entry left by DeleteFile, whose file is gone, does not.
      var remoteFile = checksums?.FirstOrDefault(c => c?.Path == remotePath && (c.Checksum?.SequenceEqual(checksum) ?? false));
      if (remoteFile is { } && await RemoteFileExists(FTP, EnsureRemotePathWithRoot(remotePath)))
      {
        // File was overriden by some other client in the middle of this write operation.
        // We do not really need the content because checksums tell that content was similar
        // to what is expected in this method call.
        return remoteFile;
      }

      // Uploads new file from local cache
      if (!await UploadLocalFile(FTP, EnsureRemotePathWithRoot(remotePath), localPath))
      {
        throw new InvalidOperationException("Failed to upload file");
      }

      remoteFile = new PathWithChecksum(remotePath, checksum);
      // An earlier entry for the same path is dropped, so a cached copy of the old content no
      // longer matches.
      foreach (var oldFile in checksums.Where(c => c?.Path == remotePath).ToList())
      {
        checksums.Remove(oldFile);
      }
      // The file itself is uploaded before its checksum entry, so a failure between the two leaves
      // a file with no entry rather than an entry with no file.
      checksums.Add(remoteFile);
      if (!await UploadChecksums(checksums, checksumFilePath))
      {
        throw new InvalidOperationException("Failed to upload checksums file");
      }

      return remoteFile;
    }
    finally
    {
      if (directoryLocker is { })
      {
        await directoryLocker.DisposeAsync();
      }
    }
  }

  /// <summary>
  ///   Translates a machine independent relative path to a machine local path
  /// </summary>
  /// <param name="path">
  /// Relative force formatted path 
  /// </param>
  /// <exception cref="ArgumentException"/>
  /// <exception cref="ArgumentNullException"/>
  public string TranslateToLocalPath(string path)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(path);

    // The TryCreate result is ignored; uri is used unchecked below.
    Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri? uri);

    string result = null;
    if (!uri.IsAbsoluteUri)
    {
      // It is relative path start with forward slash
      result = LocalRoot + "/" + path;
    }
    else
    {
      if (uri.IsFile)
      {
        // It is absolute local path with the drive specification
        result = path;
      }
      else
      {
        // It is absolute FTP path with the server specification
        result = LocalRoot + uri.LocalPath;
      }
    }

    return TranslateRemotePathSeparators(result);
  }

  /// <summary>
  ///   Translates a machine independent relative path to a machine remote path
  /// </summary>
  /// <param name="path">
  /// Relative force formatted path 
  /// </param>
  /// <exception cref="ArgumentException"/>
  /// <exception cref="ArgumentNullException"/>
  public string TranslateToRemotePath(string path)
  {
    ValidationHelper.ValidateNonNullOrEmptyArgument(path);

    Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri? uri);

    string? result = null;
    if (!uri.IsAbsoluteUri)
    {
      // It is relative path start with forward slash, so we need to remove the 
      // forward slash character
      if (path[0] == LocalPathSeparator)
      {
        // Drops only one leading local separator so the joined path does not hold a doubled
        // separator.
        path = path.Substring(1, path.Length - 1);
      }
      result = RemoteRoot + "/" + path;
    }
    else
    {
      if (uri.IsFile)
      {
        // It is an absolute local path with the drive  specification
        var root = Path.GetPathRoot(path);
        if (root?.Length > 0)
        {
          // Strips the drive or root, e.g. "C:\a\b.txt" becomes "a\b.txt" before it is placed
          // under RemoteRoot.
          path = path.Substring(root.Length);
        }
        result = RemoteRoot + "/" + path;
      }
      else
      {
        // It is an absolute FTP path with the server specification
        result = RemoteRoot + uri.LocalPath;
      }
    }

    return TranslateLocalPathSeparators(result);
  }

  #endregion

  #region Non-public members

  #region Properties

  /// <summary>
  ///   Gets an object which is used to compute checksum
  /// </summary>
  public IChecksumProvider<string> ChecksumProvider { get; }

  public IFTP FTP { get; }

  public string LocalRoot { get; }

  public string RemoteRoot { get; }

  #endregion

  #region Static methods

  private static Task CreateDirectory(IFTP ftp, string directory)
  {
    return Helper.TryProcessAsync(
      Tuple.Create(ftp, directory),
      (i) =>
      {
        (var ftp, var directory) = i;
        ftp.CreateDirectory(directory);
      });
  }

  private static Task<bool> DeleteRemoteFile(IFTP ftp, string remoteFile, int attempts = 1)
  {
    var input = new Input(ftp, null, null, remoteFile, attempts);
    return Helper.TryProcessAsync(input, i => i.FTP.DeleteFile(i.RemotePath, i.Attempts));
  }

  private static Task<(bool, byte[])> DownloadData(IFTP ftp, string remoteFile, int attempts = 1)
  {
    return LorsaRa.Common.Helper.ProcessAsync(
      Tuple.Create(ftp, remoteFile, attempts),
      i =>
      {
        (var ftp, var remoteFile, var attempts) = i;
        try
        {
          return ftp.DownloadData(remoteFile, attempts);
        }
        catch (Exception e)
        {
          ApplicationLog.Instance.AddException(e);
          return (false, null);
        }
      });
  }

  private static Task<bool> DownloadRemoteFile(IFTP ftp, string remoteFile, string localFile, int attempts = 1)
  {
    var input = new Input(ftp, localFile, null, remoteFile, attempts);
    return Helper.TryProcessAsync(input, i => i.FTP.DownloadFile(i.RemotePath, i.LocalPath, i.Attempts));
  }

  private static Task<bool> RemoteFileExists(IFTP ftp, string remoteFile, int attempts = 1)
  {
    var input = new Input(ftp, null, null, remoteFile, attempts);
    return Helper.TryProcessAsync(input, i => i.FTP.FileExists(i.RemotePath));
  }

  private static Task<bool> UploadData(IFTP ftp, string remoteFile, Stream data)
  {
    return Helper.TryProcessAsync(
      Tuple.Create(ftp, remoteFile, data),
      i =>
      {
        (var ftp, var remoteFile, var data) = i;
        return ftp.UploadData(remoteFile, data);
      });
  }

  private static Task<bool> UploadLocalFile(IFTP ftp, string remoteFile, string localFile, int attempts = 1)
  {
    var input = new Input(ftp, localFile, null, remoteFile, attempts);
    return Helper.TryProcessAsync(input, i => i.FTP.UploadFile(i.RemotePath, i.LocalPath, i.Attempts));
  }

  #endregion

  #region Non-static methods

  private Locker CreateDirectoryLocker(string remoteLockFile)
  {
    string directory = Path.GetDirectoryName(remoteLockFile);
    directory = TranslateLocalPathSeparators(directory);
    // Example: RemoteRoot "root" and "a\b.txt" give "root/a/content.lock".
    var lockPath = $"{RemoteRoot}{RemotePathSeparator}{directory}{RemotePathSeparator}content.lock";
    return new Locker(FTP, lockPath);
  }

  private string EnsureRemotePathWithRoot(string path)
  {
    path = TranslateLocalPathSeparators(path);
    var arr = path.Split(RemotePathSeparator);
    // Only the first path segment is compared, so a path already starting with the root is not
    // prefixed twice.
    if (arr.First() != RemoteRoot)
    {
      path = $"{RemoteRoot}{RemotePathSeparator}{path}";
    }
    return path;
  }

  private string GetChecksumFilePath(string remoteFile)
  {
    string directory = Path.GetDirectoryName(remoteFile);
    directory = TranslateLocalPathSeparators(directory);
    // Example: RemoteRoot "root" and "a/b.txt" give "root/a/Checksums.dat".
    return $"{RemoteRoot}{RemotePathSeparator}{directory}{RemotePathSeparator}{ChecksumFileName}";
  }

  private async Task<bool> UploadChecksums(IList<PathWithChecksum> checksums, string remoteChecksumsPath)
  {
    var buffer = new CompressedXmlBuffer();
    SetupChecksumBufferWriter(buffer.Writer);
    Helper.StoreEnumerable(buffer, checksums);

    using MemoryStream stream = new MemoryStream(buffer.Flush());
    return await UploadData(FTP, remoteChecksumsPath, stream);
  }

  #endregion

  #region Static methods

  private static bool CopyLocalFile(string source, string destination)
  {
    if (source != destination)
    {
      try
      {
        // A destination that is not fully qualified is not copied to and is reported as failure.
        if (Path.IsPathRooted(destination))
        {
          File.Copy(source, destination, true);
        }
        else
        {
          return false;
        }
      }
      catch (Exception e)
      {
        ApplicationLog.Instance.AddException(e);
        return false;
      }
    }

    return true;
  }

  private static bool CreateLocalFile(string destination)
  {
    if (!File.Exists(destination))
    {
      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        // The stream is disposed at once so the empty placeholder is not left open while the
        // download writes to it.
        using ( File.Create(destination))
        {
        }
      }
      catch (Exception e)
      {
        ApplicationLog.Instance.AddException(e);
        return false;
      }
    }

    return true;
  }

  /// <exception cref="InvalidOperationException"/>
  /// <exception cref="XMLParserPerformanceLimitException"/>
  /// <exception cref="XMLParserSecurityLimitException"/>
  /// <exception cref="XMLReadException"/>
  private static IList<PathWithChecksum> ParseChecksumsData(byte[] data)
  {
    List<PathWithChecksum> items = null;

    // Null or zero-length data both give an empty list, never null, so callers can Add to the
    // result.
    if (data is { Length: > 0 })
    {
      var buffer = new CompressedXmlBuffer(data);
      SetupChecksumBufferReader(buffer.Reader);

      items = buffer.Query<PathWithChecksum>()?.ToList();
    }

    return items ?? new List<PathWithChecksum>();
  }

  private static void SetupChecksumBufferReader(IReader reader)
  {
    reader.Initializators.Add(
      a =>
      {
        LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(
          a.Version,
          a.Activators,
          a.XmlParsers);
      });
  }

  private static void SetupChecksumBufferWriter(IWriter writter)
  {
    LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(writter);
  }

  private static string TranslateLocalPathSeparators(string path)
  {
    return path.Replace(LocalPathSeparator, RemotePathSeparator);
  }

  private static string TranslateRemotePathSeparators(string path)
  {
    return path.Replace(RemotePathSeparator, LocalPathSeparator);
  }

  #endregion

  #endregion

  #region Nested types

  /// <summary>
  /// Carries the arguments of one FTP call into the helper delegate as a single value.
  /// </summary>
  private struct Input
  {
    public Input(
      IFTP ftp,
      string localPath,
      PathWithChecksum localPathWithChecksum,
      string remotePath,
      int attempts)
    {
      FTP = ftp;
      LocalPath = localPath;
      LocalPathWithChecksum = localPathWithChecksum;
      RemotePath = remotePath;
      Attempts = attempts;
    }

    public int Attempts { get; }

    public IFTP FTP { get; }

    public string LocalPath { get; }

    public PathWithChecksum LocalPathWithChecksum { get; }

    public string RemotePath { get; }
  }

  #region Sub-types

  /// <summary>
  /// Remote directory lock held as a file; disposing stops the refresh timer and deletes the file
  /// only if this instance created it.
  /// </summary>
  private class Locker : IAsyncDisposable
  {
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    public Locker(IFTP ftp, string lockPath)
    {
      ValidationHelper.ValidateNonNullArgument(ftp);
      ValidationHelper.ValidateNonNullOrEmptyArgument(lockPath);

      FTP = ftp;
      LockPath = lockPath;
      LockDirectory = TranslateLocalPathSeparators(Path.GetDirectoryName(LockPath));
    }

    private IFTP FTP { get; }

    private string LockDirectory { get; } 

    private string LockPath { get; }

    private System.Timers.Timer _timer;
    private bool _lockCreated;

    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    /// <exception cref="ObjectDisposedException"/>
    /// <exception cref="PlatformNotSupportedException"/>
    /// <exception cref="WebException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="SecurityException"/>
    /// <exception cref="UnauthorizedAccessException"/>
    /// <exception cref="PathTooLongException"/>
    public async Task<bool> Lock(int duration)
    {
      if (!await CanLock())
      {
        return false;
      }

      _lockCreated = await CreateLock(duration);
      if (_lockCreated)
      {
        // Any earlier timer is dropped first so a repeated Lock call does not leave two timers
        // rewriting the file.
        StopAndDestroyTimer();
        StartTimer(duration);
      }
      return _lockCreated;
    }

    public async ValueTask DisposeAsync()
    {
      StopAndDestroyTimer();
      if (_lockCreated)
      {
        await DeleteRemoteFile(FTP, LockPath);
      }
    }

    /// <summary>
    /// An empty, malformed or unparsable lock file is treated as breakable so a corrupt lock cannot
    /// block the directory forever.
    /// </summary>
    private bool CanBreakLock(string lockFile)
    {
      var se = File.ReadAllText(lockFile);
      if (string.IsNullOrEmpty(se))
      {
        return true;
      }

      const int dateTimeComponent = 0;
      var data = se.Split(';');
      // Expected content is "time;duration", as written by CreateLock.
      if (data.Length != 2)
      {
        return true;
      }

      if (!DateTime.TryParse(data[dateTimeComponent], Formatter.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime result))
      {
        return true;
      }

      if (!int.TryParse(data[1], NumberStyles.Integer, Formatter.InvariantCulture, out int duration))
      {
        return true;
      }

      // Example: written at 12:00:00 with duration 10, it can be broken from 12:00:10 UTC on.
      return (DateTime.UtcNow - result).TotalSeconds >= duration;
    }

    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    /// <exception cref="ObjectDisposedException"/>
    /// <exception cref="PlatformNotSupportedException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="WebException"/>
    /// <exception cref="SecurityException"/>
    /// <exception cref="UnauthorizedAccessException"/>
    /// <exception cref="PathTooLongException"/>
    private async Task<bool> CanLock()
    {
      if (!await RemoteFileExists(FTP, LockPath))
      {
        return true;
      }

      // The temp file is not deleted after being read.
      var lockFile = Path.GetTempFileName();
      if (!await DownloadRemoteFile(FTP, LockPath, lockFile))
      {
        return false;
      }

      return CanBreakLock(lockFile);
    }

    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    /// <exception cref="ObjectDisposedException"/>
    /// <exception cref="PlatformNotSupportedException"/>
    /// <exception cref="WebException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="SecurityException"/>
    /// <exception cref="UnauthorizedAccessException"/>
    /// <exception cref="PathTooLongException"/>
    private async Task<bool> CreateLock(int duration)
    {
      // Time is UTC in invariant culture so CanBreakLock on another machine parses it the same
      // way.
      var content = $"{DateTime.UtcNow.ToString(Formatter.InvariantCulture)};{duration.ToString(Formatter.InvariantCulture)}";
      byte[] lockContent = System.Text.Encoding.ASCII.GetBytes(content);
      using MemoryStream lockContentStream = new MemoryStream(lockContent);

      // The directory is created first because the lock may be the first item in a new remote
      // folder.
      await CreateDirectory(FTP, TranslateRemotePathSeparators(LockDirectory));
      return await UploadData(FTP, LockPath, lockContentStream);
    }

    private async void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // The duration is recovered from the timer interval in milliseconds, e.g. 5000 gives 10.
      var seconds = (int)((sender as System.Timers.Timer).Interval * 2 / 1000);
      await CreateLock(seconds);
    }

    private void StartTimer(int duration)
    {
      _timer = new System.Timers.Timer(duration * 1000 / 2);
      _timer.Elapsed += OnTimerElapsed;
      _timer.Start();
    }

    private void StopAndDestroyTimer()
    {
      if (_timer is { })
      {
        _timer.Stop();
        _timer.Elapsed -= OnTimerElapsed;
        _timer.Dispose();
        _timer = null;
      }
    }
  }

  #endregion

  #endregion
}
