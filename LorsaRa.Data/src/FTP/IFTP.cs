using System.Collections.Generic;
using System.IO;

namespace LorsaRa.Data.FTP;

/// <summary>
/// Service for performing FTP operations. 
/// </summary>
public interface IFTP
{
    /// <summary>
    /// Gets FTP parameter for performing FTP operations. 
    /// </summary>
    FTPSettings FTPSettings { get; }
    /// <summary>
    /// Creates a new directory. 
    /// </summary>
    /// <param name="directory">Directory name.</param>
    void CreateDirectory(string directory);
    /// <summary>
    /// Deletes a directory from a FTP server. 
    /// </summary>
    /// <param name="directory">Directory name.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>True if operation succeeded.</returns>
    bool DeleteDirectory(string directory, int tryOuts);
    /// <summary>
    /// Deletes a file from FTP server.
    /// </summary>
    /// <param name="remoteFileName">File name.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>True for successfull operation.</returns>
    bool DeleteFile(string remoteFileName, int tryOuts);
    /// <summary>
    /// Downloads a file from an FTP server.
    /// </summary>
    /// <param name="remoteFileName">Remote file name.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>True for successfull operation, and the downloaded data.</returns>
    (bool, byte[]) DownloadData(string remoteFileName, int tryOuts);
    /// <summary>
    /// Downloads a file from an FTP server.
    /// </summary>
    /// <param name="remoteFileName">Remote file name.</param>
    /// <param name="localFileName">Local file name.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>True for successfull operation.</returns>
    bool DownloadFile(string remoteFileName, string localFileName, int tryOuts);
    /// <summary>
    /// Tests if a file exists on a remote server. 
    /// </summary>
    /// <param name="remoteFileName">File name.</param>
    /// <returns>True if exists.</returns>
    bool FileExists(string remoteFileName);
    /// <summary>
    /// Retrieves a list of files in a specified directory. 
    /// </summary>
    /// <param name="directory">Directory</param>
    /// <returns>Array of files.</returns>
    string[] GetFiles(string directory);
    /// <summary>
    /// Retrieves list of items from an FTP server in a specified directory. 
    /// </summary>
    /// <param name="directory">Directory.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>List of items.</returns>
    IList<string> ListDirectory(string directory, int tryOuts);
    /// <summary>
    /// Renames file.
    /// </summary>
    /// <param name="oldFileName">Old file name. Can be relative to current path or full path.</param>
    /// <param name="newFileNameRelativeToOldFileName">New file name. Have to be only a file name without path.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    bool RenameFile(string oldFileName, string newFileNameRelativeToOldFileName, int tryOuts);
    /// <summary>
    /// Uploads binary data to a specified location of the current FTP server.
    /// </summary>
    /// <param name="remoteFileName">File name.</param>
    /// <param name="stream">Data to upload.</param>
    /// <returns>True for successfull operation.</returns>
    bool UploadData(string remoteFileName, Stream stream);
    /// <summary>
    /// Uploads a file to the current FTP server.
    /// </summary>
    /// <param name="remoteFileName">File name.</param>
    /// <param name="localFileName">Local file name.</param>
    /// <param name="tryOuts">Number of attempts.</param>
    /// <returns>True for successfull operation.</returns>
    bool UploadFile(string remoteFileName, string localFileName, int tryOuts);
}
