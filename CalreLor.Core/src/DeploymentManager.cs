/*
 * Keeps the program's local folders, its version, the server configuration and the state of data
 * and application updates, as one instance whose properties notify changes. CheckOnlineDataAsync
 * refreshes the server configuration from the stored install id, updates translations and then
 * calls CheckForUpdatesAsync. That method either downloads the product database through
 * DownloadDatabaseFile or opens the local one, then reads the server's versions list to set
 * AvailableVersion and UpdatesState. StoreLoginData and DecryptString are a pair that protect
 * credentials for the current Windows user. Every web client and service gets its proxy from
 * CreateProxy. Clear cancels a running database download, drops the tools service and empties the
 * temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Data;
using CalreLor.Core.com.talratixTools.ws;
using CalreLor.Core.ServerServices;
using CalreLor.Core.Translations;

namespace CalreLor.Core
{
    /// <summary>
    /// Where the program keeps its data, its version, the server configuration, the product database
    /// download and the application update check.
    /// </summary>
    public class DeploymentManager : NotifyPropertyChange
    {
        /// <summary>
        /// The versions and setup file names are appended to this setting by plain concatenation,
        /// so the setting needs its trailing separator.
        /// </summary>
        private static string UpdateUrl => Properties.Settings.Default.UpdateUrl;
        private const string VersionsFileName = "CalreLorVersions.db";
        private const string SetupFileName = "CalreLorSetup.exe";

        /// <summary>
        /// Created when the class is first used. The constructor then creates the data directory.
        /// </summary>
        public static readonly DeploymentManager Instance = new DeploymentManager();

        private ServerConfiguration _serverConfiguration;
        private ServerDataState _serverDataState;
        /// <summary>
        /// Stays Valid until a check runs.
        /// </summary>
        private UpdatesState _updatesState = UpdatesState.Valid;
        private bool _searchUsingWebService = true;
        private Version _availableVersion;
        /// <summary>
        /// Empty until CheckForUpdatesAsync reads the versions list, so GetChanges returns nothing
        /// before then.
        /// </summary>
        private IList<ApplicationVersion> _versions = new ApplicationVersion[0];
        private TalratixToolsService _toolsService;
        /// <summary>
        /// The database download in progress, if any, kept so CancelDownloadingDatabaseFile can
        /// reach it.
        /// </summary>
        private WebClientEx _databaseClient;

        private DeploymentManager()
        {
            DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalreLor");
            TempDirectory = Path.Combine(Path.GetTempPath(), "CalreLor");
            BackupDirectory = Path.Combine(DataDirectory, "Backup");
            // Only the data directory is created here. The temp and backup folders are created
            // when they are needed.
            Directory.CreateDirectory(DataDirectory);
            // Falls back to this library's assembly when there is no entry assembly.
            Version = (Assembly.GetEntryAssembly() ?? typeof(DeploymentManager).Assembly).GetName().Version;
        }

        public string DataDirectory { get; }

        public string TempDirectory { get; }

        public string BackupDirectory { get; }

        public Version Version { get; }

        public string ToolsServiceApplicationName => "CalreLor";

        public string ToolsServiceApplicationVersion => Version.ToString(2);

        /// <summary>
        /// Created once, with the proxy in force at that moment. A later proxy change reaches it
        /// only after Clear drops it.
        /// </summary>
        public TalratixToolsService ToolsService => _toolsService ?? (_toolsService = new TalratixToolsService { Proxy = CreateProxy() });

        public ServerConfiguration ServerConfiguration
        {
            get { return _serverConfiguration; }
            set { SetValue(nameof(ServerConfiguration), _serverConfiguration != value, value, ref _serverConfiguration, false); }
        }

        public ServerDataState ServerDataState
        {
            get { return _serverDataState; }
            private set { SetValue(nameof(ServerDataState), _serverDataState != value, value, ref _serverDataState, false); }
        }

        public UpdatesState UpdatesState
        {
            get { return _updatesState; }
            private set { SetValue(nameof(UpdatesState), _updatesState != value, value, ref _updatesState, false); }
        }

        public Version AvailableVersion
        {
            get { return _availableVersion; }
            private set { SetValue(nameof(AvailableVersion), _availableVersion != value, value, ref _availableVersion, false); }
        }

        public bool SearchUsingWebService
        {
            get { return _searchUsingWebService; }
            set { SetValue(nameof(SearchUsingWebService), _searchUsingWebService != value, value, ref _searchUsingWebService, false); }
        }

        /// <summary>
        /// Stores the install id and the encrypted credentials of a successful login or registration.
        /// </summary>
        public static void StoreLoginData(string userName, string password, string installId)
        {
            // Without an install id nothing is stored, and the earlier credentials stay.
            if (string.IsNullOrEmpty(installId))
                return;

            var settings = Properties.Settings.Default;
            settings.InstallId = installId;
            // A null or empty name or password is stored as an empty string.
            settings.UserName = EncryptString(userName);
            settings.UserPassword = EncryptString(password);
            settings.Save();
        }

        /// <summary>
        /// Reverses StoreLoginData's encryption (Windows data protection, current user); empty when it cannot.
        /// </summary>
        public string DecryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            try
            {
                // Base64 is decoded and then unprotected. Data protected by another Windows user
                // or machine fails; the failure is logged and gives an empty string.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return string.Empty;
            }
        }

        private static string EncryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        public WebClientEx InitializeWebClient()
        {
            return new WebClientEx { Proxy = CreateProxy() };
        }

        private static System.Net.IWebProxy CreateProxy()
        {
            // A configured ProxySettings wins. Without one, the system proxy is used.
            return (ApplicationSettings.Instance.GetValue(Helper.ProxyConfigurationProperty) as ProxySettings)?.CreateProxy() ?? System.Net.WebRequest.GetSystemWebProxy();
        }

        /// <summary>
        /// Refreshes the server configuration of the stored install id, downloads newer translations, then
        /// checks the product database and the application for updates.
        /// </summary>
        public async Task CheckOnlineDataAsync()
        {
            var installId = Properties.Settings.Default.InstallId;
            // Without an install id, ServerDataState keeps its value, but translations and the
            // update check still run.
            if (!string.IsNullOrEmpty(installId))
            {
                ServerDataState = ServerDataState.DownloadingConfiguration;
                var configuration = await new TalratixServerConfigurationService(ToolsServiceApplicationName, ToolsServiceApplicationVersion).GetConfiguration(installId);
                // A failed fetch (null) keeps the previous configuration but marks the data
                // Invalid.
                if (configuration != null)
                    ServerConfiguration = configuration;
                ServerDataState = configuration != null ? ServerDataState.Valid : ServerDataState.Invalid;
            }

            try
            {
                // A missing initialization or service skips this step. Errors are logged and do
                // not stop the update check.
                var translations = CalreLorInitialization.Instance?.ServiceProvider?.GetService(typeof(ITranslationsUpdateService)) as ITranslationsUpdateService;
                if (translations != null && await translations.IsNewVersionAvailable())
                    await translations.Update();
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
            }

            await CheckForUpdatesAsync();
        }

        /// <summary>
        /// Downloads the product database when the server holds a newer one (or none is here), opens it,
        /// and looks for a newer application version.
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            // With no database path the local file is just opened. IsNewerOnServer returns false
            // on any error, so a failed check also opens the local file.
            var databaseUri = ServerConfiguration?.DatabaseFilePath;
            if (!string.IsNullOrEmpty(databaseUri) && await IsNewerOnServer(databaseUri, DataSource.Instance.FileName))
                await DownloadDatabaseFile();
            else
                DataSource.Instance.Open();

            UpdatesState = UpdatesState.Updating;
            try
            {
                var path = Path.Combine(TempDirectory, VersionsFileName);
                Directory.CreateDirectory(TempDirectory);
                using (var client = InitializeWebClient())
                {
                    File.WriteAllBytes(path, await client.DownloadDataTaskAsync(UpdateUrl + VersionsFileName, 3));
                }

                using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.None, path))
                {
                    // Deserializers are registered on the reader before the query reads the file.
                    source.Reader.Initializators.Add(reader =>
                    {
                        LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                        LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    });
                    _versions = source.Query<ApplicationVersion>().ToList();
                }
                // Reached only on success. After a failure the file stays in the temp folder until
                // that folder is cleared.
                TryDeleteFile(path);

                // The highest listed version, and the current one only when the list is empty.
                // With current 2.2, a list of 2.1 and 2.3 gives 2.3, which means UpdatesAvailable.
                // A list holding only 2.0 gives 2.0, which is not newer, so the state stays Valid.
                AvailableVersion = _versions.Select(v => v.Version).DefaultIfEmpty(Version).Max();
                UpdatesState = AvailableVersion > Version ? UpdatesState.UpdatesAvailable : UpdatesState.Valid;
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                // A failed download or parse leaves AvailableVersion unchanged.
                UpdatesState = UpdatesState.Invalid;
            }
        }

        /// <summary>
        /// The changes of the versions after <paramref name="from"/> up to <paramref name="to"/>, oldest first.
        /// </summary>
        public IEnumerable<IMultiCulture<string>> GetChanges(Version from, Version to)
        {
            // The range excludes from and includes to: going from 2.1 to 2.3 collects the changes
            // of 2.2 and 2.3.
            return _versions.Where(v => v.Version > from && v.Version <= to).OrderBy(v => v.Version).SelectMany(v => v.Changes).ToList();
        }

        public Uri GetUpdateFileUri()
        {
            return new Uri(UpdateUrl + SetupFileName);
        }

        public string GetLocalUpdateFilePath()
        {
            // Creates the folder so the caller can write the setup file there.
            Directory.CreateDirectory(TempDirectory);
            return Path.Combine(TempDirectory, SetupFileName);
        }

        /// <summary>
        /// Downloads the product database of the server configuration into the data directory, replacing
        /// the one there, and opens it.
        /// </summary>
        public async Task DownloadDatabaseFile()
        {
            var databaseUri = ServerConfiguration?.DatabaseFilePath;
            var dataSource = DataSource.Instance;
            if (!string.IsNullOrEmpty(databaseUri))
            {
                // Any earlier database download is cancelled first. Its own await then ends as
                // cancelled.
                CancelDownloadingDatabaseFile();
                Directory.CreateDirectory(TempDirectory);
                // The temp file takes the database's file name, so the copy below simply replaces
                // it.
                var tempPath = Path.Combine(TempDirectory, Path.GetFileName(dataSource.FileName));
                var client = _databaseClient = InitializeWebClient();
                // Bridges the event-based download into an awaitable task.
                var completion = new TaskCompletionSource<AsyncCompletedEventArgs>();
                client.DownloadFileCompleted += (s, e) => completion.TrySetResult(e);
                client.DownloadFileAsync(new Uri(databaseUri), tempPath, 3);
                var result = await completion.Task;
                // Cleared only if no newer download has taken its place in the meantime.
                if (_databaseClient == client)
                    _databaseClient = null;
                client.Dispose();

                if (result.Error != null)
                    ApplicationLog.Instance.AddException(result.Error);
                // On cancellation or error the existing database is reopened unchanged.
                if (result.Cancelled || result.Error != null)
                {
                    TryDeleteFile(tempPath);
                    dataSource.Open();
                    return;
                }

                // The database is closed before its file is overwritten. A failed copy is logged
                // and the file then on disk is reopened.
                dataSource.Close();
                try
                {
                    File.Copy(tempPath, dataSource.FileName, true);
                }
                catch (Exception ex)
                {
                    ApplicationLog.Instance.AddException(ex);
                }
                TryDeleteFile(tempPath);
            }
            // Also reached when there is no database path; the local file is then just opened.
            dataSource.Open();
        }

        public void CancelDownloadingDatabaseFile()
        {
            _databaseClient?.CancelAsync();
        }

        /// <summary>
        /// Keeps the current product database as the copy of the given country.
        /// </summary>
        public static void CopyDataSourceFileToBackup(string countryShortcut)
        {
            var fileName = DataSource.Instance.FileName;
            // Nothing is copied without a country or an existing database file.
            if (!string.IsNullOrEmpty(countryShortcut) && File.Exists(fileName))
                File.Copy(fileName, DataSource.GetLocalizedFileName(fileName, countryShortcut), true);
        }

        /// <summary>
        /// Makes the kept copy of the given country, if any, the current product database.
        /// </summary>
        public static void CopyDataSourceFileFromBackup(string countryShortcut)
        {
            var fileName = DataSource.Instance.FileName;
            if (string.IsNullOrEmpty(countryShortcut))
                return;
            var backup = DataSource.GetLocalizedFileName(fileName, countryShortcut);
            // Without a kept copy, the current database stays.
            if (File.Exists(backup))
                File.Copy(backup, fileName, true);
        }

        public void PrepareBackupDirectory()
        {
            Directory.CreateDirectory(BackupDirectory);
        }

        /// <summary>
        /// The backups are for a program that did not end normally; a normal end removes them.
        /// </summary>
        public void ClearBackupDirectory()
        {
            // Only files are deleted; subfolders stay.
            ClearDirectory(BackupDirectory);
        }

        public void ClearTempDirectory()
        {
            ClearDirectory(TempDirectory);
        }

        public void Clear()
        {
            CancelDownloadingDatabaseFile();
            // The next ToolsService access creates a fresh service with the current proxy.
            _toolsService?.Dispose();
            _toolsService = null;
            ClearTempDirectory();
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                // A file that is already gone counts as deleted. Only an exception returns false.
                if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
        }

        private static void ClearDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                return;
            // Files in all subfolders are included. A file that cannot be deleted is logged and
            // the rest continue.
            foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                TryDeleteFile(file);
        }

        /// <summary>
        /// Compares the server's Last-Modified with the local file's time; a missing local file counts as older.
        /// </summary>
        private async Task<bool> IsNewerOnServer(string uri, string localPath)
        {
            // A missing local file always counts as older, so the database is downloaded.
            if (!File.Exists(localPath))
                return true;
            try
            {
                using (var handler = new HttpClientHandler { Proxy = CreateProxy() })
                using (var client = new HttpClient(handler))
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, uri)))
                {
                    var lastModified = response.Content.Headers.LastModified;
                    // A server without Last-Modified counts as not newer. A server time of 10:05
                    // UTC against a local write at 10:00 UTC gives true.
                    return lastModified.HasValue && lastModified.Value.UtcDateTime > File.GetLastWriteTimeUtc(localPath);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                // Network or HTTP failures give false, so the local database is kept.
                return false;
            }
        }
    }
}
