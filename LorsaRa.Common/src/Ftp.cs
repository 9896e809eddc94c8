/*
 * Performs FTP operations against one server through FtpWebRequest, and each call builds a fresh
 * request from the stored host, credentials, SSL flag and proxy. CreateRequest joins host and
 * path, SetupRequest applies the shared transfer settings, and each public method sends the
 * request and reads or closes the response. Most operations retry a given number of times, log
 * each failure and return false or null once the attempts run out. UploadData, TryUploadData,
 * FileExists, CreateDirectory and GetFiles make a single attempt. No state changes after
 * construction, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace LorsaRa.Common
{
    public class Ftp
    {
        private string _host;
        private string _user;
        private string _pass;
        private int _bufferSize;
        private bool _useSsl;
        private IWebProxy _proxy;
        
        /// <summary>
        /// Only hostIP is checked, and the user name, password and proxy are stored as given.
        /// hostIP must carry the scheme, because requests are built as host + "/" + path.
        /// </summary>
        public Ftp(string hostIP, string userName, string password, bool useSsl, IWebProxy proxy)
        {
            ValidationHelper.ValidateNonNullArgument(hostIP, nameof(hostIP));

            _host = hostIP;
            _user = userName;
            _pass = password;
            _useSsl = useSsl;
            // Fixed chunk size for copying data into upload request streams.
            _bufferSize = 2048;
            _proxy = proxy;
        }

        /// <summary>
        /// A default FtpSettings has a null Host, so it fails the hostIP check.
        /// </summary>
        public Ftp(FtpSettings settings)
            : this(settings.Host, settings.UserName, settings.Password, settings.UseSsl, settings.Proxy)
        {
        }

        public string Host => _host;

        public string Password => _pass;

        public IWebProxy Proxy => _proxy;

        public string User => _user;

        public bool UseSsl => _useSsl;

        public bool UploadFile(string remoteFileName, string localFileName, int tryOuts = 3)
        {
            // Checked once before the retry loop, so a missing local file throws instead of
            // counting as a failed attempt.
            if (!File.Exists(localFileName))
            {
                throw new ArgumentException(string.Format("File: {0} does not exists.", localFileName));
            }

            // Each attempt reopens the local file from the start. A tryOuts of 0 or less makes no
            // attempt and returns false.
            for (int tryNo = 0; tryNo < tryOuts; tryNo++)
            {
                try
                {
                    using (Stream requestStream = CreateRequest(remoteFileName, WebRequestMethods.Ftp.UploadFile).GetRequestStream())
                    {
                        using (FileStream inputStream = new FileStream(localFileName, FileMode.Open))
                        {
                            byte[] buffer = new byte[_bufferSize];
                            // Copies in chunks until Read returns 0 at the end of the file.
                            int read = inputStream.Read(buffer, 0, _bufferSize);
                            while (read != 0)
                            {
                                requestStream.Write(buffer, 0, read);
                                read = inputStream.Read(buffer, 0, _bufferSize);
                            }
                        }
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                }
            }

            return false;
        }

        public bool UploadData(string remoteFileName, Stream stream)
        {
            // Wraps TryUploadData and turns any exception into a logged false, with no retry.
            try
            {
                TryUploadData(remoteFileName, stream);
                return true;
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
                return false;
            }
        }

        public void TryUploadData(string remoteFileName, Stream stream)
        {
            // Reads from the stream's current position without rewinding it, so the caller must
            // position the stream first. An exception here reaches the caller.
            using (Stream requestStream = CreateRequest(remoteFileName, WebRequestMethods.Ftp.UploadFile).GetRequestStream())
            {
                byte[] buffer = new byte[_bufferSize];
                int read = stream.Read(buffer, 0, _bufferSize);
                while (read != 0)
                {
                    requestStream.Write(buffer, 0, read);
                    read = stream.Read(buffer, 0, _bufferSize);
                }
            }
        }

        public bool FileExists(string remoteFileName)
        {
            bool result = true;
            try
            {
                // Asks for the file size and treats any failure as absence, so a network or login
                // error also yields false.
                CreateRequest(remoteFileName, WebRequestMethods.Ftp.GetFileSize).GetResponse().Close();
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public bool DeleteFile(string remoteFileName, int tryOuts = 3)
        {
            for (int tryNo = 0; tryNo < tryOuts; tryNo++)
            {
                try
                {
                    CreateRequest(remoteFileName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
                    return true;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                }
            }

            return false;
        }

        public bool DeleteDirectory(string directory, int tryOuts = 3)
        {
            for (int tryNo = 0; tryNo < tryOuts; tryNo++)
            {
                try
                {
                    CreateRequest(directory, WebRequestMethods.Ftp.RemoveDirectory).GetResponse().Close();
                    return true;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                }
            }

            return false;
        }

        public IList<string> ListDirectory(string directory, int tryOuts = 3)
        {
            for (int tryNo = 0; tryNo < tryOuts; tryNo++)
            {
                try
                {
                    // A new list per attempt keeps a partly read failed listing out of the next
                    // try.
                    List<string> list = new List<string>();
                    using (WebResponse response = CreateRequest(directory, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                while (!reader.EndOfStream)
                                {
                                    list.Add(reader.ReadLine());
                                }
                            }
                        }
                    }

                    return list;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                }
            }

            // Returns null, not an empty list, only after every attempt has failed.
            return null;
        }

        public void CreateDirectory(string directory)
        {
            ValidationHelper.ValidateNonNullArgument(directory, nameof(directory));

            // Creates each level in turn: for segments a, b and c joined by the platform
            // separator, requests go out for a, then a+b, then a+b+c. Errors such as an existing
            // folder are ignored, so the later levels are still tried.
            string path = string.Empty;
            foreach (string folder in directory.Split(Path.DirectorySeparatorChar))
            {
                path = Path.Combine(path, folder);
                try
                {
                    CreateRequest(path, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
                }
                catch
                {
                }
            }
        }

        public string[] GetFiles(string directory)
        {
            ValidationHelper.ValidateNonNullArgument(directory, nameof(directory));

            FtpWebRequest ftpRequest = CreateRequest(directory, WebRequestMethods.Ftp.ListDirectory);
            List<string> result = new List<string>();
            // Single attempt: on an error the failure is logged and the names read up to that
            // point, possibly none, are returned.
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            // Skips blank lines and entries ending in /. or /.., and strips any
                            // path prefix so only names remain.
                            if (!string.IsNullOrEmpty(line) && !line.EndsWith("/..") && !line.EndsWith("/."))
                            {
                                result.Add(Path.GetFileName(line));
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
            }

            return result.ToArray();
        }

        public bool RenameFile(string oldFileName, string newFileNameRelativeToOldFileName, int tryOuts = 3)
        {
            for (int tryNo = 0; tryNo < tryOuts; tryNo++)
            {
                try
                {
                    // The rename request is built like other requests, with the second argument
                    // set as RenameTo as given.
                    CreateRenameRequest(oldFileName, newFileNameRelativeToOldFileName, WebRequestMethods.Ftp.Rename).GetResponse().Close();
                    return true;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                }
            }

            return false;
        }

        private FtpWebRequest CreateRequest(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_host + "/" + path);
            request.Method = method;
            SetupRequest(request);
            return request;
        }

        private FtpWebRequest CreateRenameRequest(string oldFilePath, string newFilePathRelativeToOldPath, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_host + "/" + oldFilePath);
            request.Method = method;
            SetupRequest(request);
            request.RenameTo = newFilePathRelativeToOldPath;
            return request;
        }

        private void SetupRequest(FtpWebRequest ftpRequest)
        {
            // Binary mode keeps file bytes unaltered, and passive mode has the client open the
            // data connection. The 5000 ms timeout bounds the wait for responses and request
            // streams. The no-cache policy sends every call to the server.
            ftpRequest.Credentials = new NetworkCredential(_user, _pass);
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            ftpRequest.EnableSsl = _useSsl;
            ftpRequest.Proxy = _proxy;
            ftpRequest.Timeout = 5000;
            ftpRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        }
    }
}
