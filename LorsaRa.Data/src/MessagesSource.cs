/*
 * Loads and uploads a list of Message objects that are kept as compressed XML on an FTP host, one
 * file per culture language. Each public call builds a new WebClientEx from FtpSettings, wraps it
 * with the culture and root directory in an Input, and passes a static worker to
 * Common.Helper.ProcessAsync. DoLoadMessages downloads the culture's Messages.db and deserializes
 * it with the activators registered by SetupMessagesReader. DoUploadMessages first creates the
 * culture folder through Ftp, then serializes the messages into a CompressedXmlBuffer and uploads
 * the bytes. Exceptions in either worker are written to ApplicationLog and reported as null or
 * false instead of being thrown.
 */
using LorsaRa.Common;
using LorsaRa.Common.WelcomePage;
using LorsaRa.Common.XML;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Data
{
    public class MessagesSource : IMessagesSource, IName
    {
        #region constructors...
        public MessagesSource(string name, string remoteRootDirectoryName, FtpSettings ftpSettings, string[] availableHeaders)
        {
            // AvailableHeaders returns this same array reference, so any change made through it is
            // seen by every caller.
            _availableHeaders = availableHeaders;

            this.Name = name;
            this.RemoteRootDirectoryName = remoteRootDirectoryName;
            _ftpSettings = ftpSettings;
            // Reads Name, so it has to come after Name is assigned; CreateWebClient sends this
            // string as the User-Agent header of every request.
            this.WebclientIdentifier = "Contoso Apps / " + Name + " messages";
        }
        #endregion

        #region interfaces...
        public string[] AvailableHeaders { get { return _availableHeaders; } }

        public string Name { get; private set; }

        public string RemoteRootDirectoryName { get; private set; }

        public string WebclientIdentifier { get; private set; }

        /// <summary>
        /// Runs DoLoadMessages as a long-running task that cancellationToken can cancel; the result
        /// is null when culture is null, when the download returns nothing or when any step throws.
        /// </summary>
        public Task<Message[]> LoadMessages(CultureInfo culture, CancellationToken cancellationToken)
        {
            var webClient = CreateWebClient();
            var input = new Input(culture, _ftpSettings, this.RemoteRootDirectoryName, webClient);

            return Common.Helper.ProcessAsync<Message[], Input>(input, DoLoadMessages, cancellationToken, longRunning: true);
        }

        /// <summary>
        /// If the first file is not prepared and this function is called then an incomplete empty file will be sent to the server. This is intended.
        /// </summary>
        public Task<bool> UploadMessages(Message[] messages, CultureInfo culture)
        {
            var webClient = CreateWebClient();
            var input = new Input(culture, _ftpSettings, this.RemoteRootDirectoryName, webClient);

            // Unlike LoadMessages, this passes no cancellation token and no long-running flag.
            return Common.Helper.ProcessAsync<bool, Message[], Input>(messages, DoUploadMessages, input);
        }
        #endregion

        #region implementation...
        private WebClientEx CreateWebClient()
        {
            return new WebClientEx
            {
                Proxy = _ftpSettings.Proxy,
                Headers = { { HttpRequestHeader.UserAgent, WebclientIdentifier } },
                Credentials = new NetworkCredential(_ftpSettings.UserName, _ftpSettings.Password)
            };
        }

        private static Message[] DoLoadMessages(Input input)
        {
            var culture = input.Culture;
            var webClient = input.WebClient;
            var host = input.FtpSettings.Host;
            var remoteRootDirectoryName = input.RemoteRootDirectoryName;

            // A null culture gives no remote path, so there is nothing to download.
            if (culture == null)
                return null;

            using (webClient)
            {
                try
                {
                    var source = GetMessagesRemoteFilePath(host, remoteRootDirectoryName, culture);

                    var responseData = webClient.DownloadData(source, tryOuts: 3);
                    if (responseData != null)
                    {
                        using (var buffer = new CompressedXmlBuffer(responseData))
                        {
                            // Registers SetupMessagesReader before Query runs, so the Message
                            // activators are in place when the data is deserialized.
                            buffer.Reader.Initializators.Add(SetupMessagesReader);
                            // The null-conditional makes a null query result come back as null
                            // rather than as an empty array.
                            return buffer.Query<Message>()?.ToArray();
                        }
                    }
                    return null;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                    return null;
                }
            }
        }

        private static bool DoUploadMessages(Message[] messages, Input input)
        {
            ValidationHelper.ValidateNonNullArgument(input, nameof(input));

            var culture = input.Culture;
            var remoteRootDirectoryName = input.RemoteRootDirectoryName;
            var webClient = input.WebClient;
            var target = GetMessagesRemoteFilePath(input.FtpSettings.Host, remoteRootDirectoryName, culture);

            byte[] bufferData = null;

            // Folder creation and serialization have their own try because the client is disposed
            // in two places: by hand when this part fails, and by the using block around the
            // upload when it succeeds.
            try
            {
                EnsureRemoteFolder(input);

                using (var buffer = new CompressedXmlBuffer())
                {
                    Common.Helper.AddXMLBasicTypeSerializators(buffer.Writer);

                    // A null messages array throws here and is caught below, which gives false; an
                    // empty array uploads a buffer that holds no messages.
                    foreach (var message in messages)
                        buffer.Store(message);

                    bufferData = buffer.Flush();
                }
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
                webClient.Dispose();
                return false;
            }

            using (webClient)
            {
                try
                {
                    var responseData = webClient.UploadData(target, bufferData);
                    return ValidateResponseData(responseData);
                }
                catch (Exception exception)
                {
                    ApplicationLog.Instance.AddException(exception);
                    return false;
                }
            }
        }

        private static void EnsureRemoteFolder(Input input)
        {
            // For root "Msgs" and culture en-US this is Path.Combine("Msgs", "en"), which gives
            // "Msgs\en" on Windows; Ftp takes its connection data from FtpSettings, not from the
            // web client.
            var directory = GetMessagesRemoteFileDirectory(input.RemoteRootDirectoryName, input.Culture);
            var ftp = new Ftp(input.FtpSettings);

            ftp.CreateDirectory(directory);
        }

        private static string GetMessagesRemoteFileDirectory(string remoteDirectory, CultureInfo culture)
        {
            if (culture.IsNull())
                return null;

            var cultureFolderName = GetCultureFolderName(culture);
            return Path.Combine(remoteDirectory, cultureFolderName);
        }

        private static string GetMessagesRemoteFilePath(string host, string remoteDirectory, CultureInfo culture)
        {
            if (culture.IsNull())
                return null;

            var separator = "//";
            var cultureFolderName = GetCultureFolderName(culture);

            return host + separator + remoteDirectory + separator + cultureFolderName + separator + "Messages.db";
        }

        private static string GetCultureFolderName(CultureInfo culture)
        {
            ValidationHelper.ValidateNonNullArgument(culture, nameof(culture));
            // Only the language part is used, so en-US and en-GB read and write the same "en"
            // folder.
            return culture.TwoLetterISOLanguageName;
        }

        private static void SetupMessagesReader(IReader reader)
        {
            ValidationHelper.ValidateNonNullArgument(reader, nameof(reader));

            Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);

            // The same activator is registered under two keys, the literal
            // "BuildingDesign.Message" and the current full name of Message, so data stored under
            // either type name deserializes into Message.
            reader.Activators["BuildingDesign.Message"] = new Message.Activator();
            reader.Activators[typeof(Message).ToString()] = new Message.Activator();

            // Lets the reader create Message arrays as well as single messages.
            reader.Activators.AddArrayActivator<Message>();
        }

        private static bool ValidateResponseData(byte[] responseData)
        {
            return true;
        }
        #endregion

        #region helpers...
        /// <summary>
        /// Immutable bundle of everything a worker needs, passed to ProcessAsync as its single
        /// state argument.
        /// </summary>
        public struct Input
        {
            public Input(CultureInfo culture, FtpSettings ftpSettings, string remoteRootDirectoryName, WebClientEx webClient)
            {
                this.Culture = culture;
                this.FtpSettings = ftpSettings;
                this.RemoteRootDirectoryName = remoteRootDirectoryName;
                this.WebClient = webClient;
            }

            public CultureInfo Culture { get; }

            public FtpSettings FtpSettings { get; }

            public string RemoteRootDirectoryName { get; }

            public WebClientEx WebClient { get; }
        }
        #endregion

        #region attributes...
        private string[] _availableHeaders;
        private FtpSettings _ftpSettings;
        #endregion
    }
}
