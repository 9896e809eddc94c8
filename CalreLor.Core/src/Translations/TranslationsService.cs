using LorsaRa.Common;
using LorsaRa.Common.Collections;
using CalreLor.Core.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CalreLor.Core.Translations
{
    /// <summary>
    /// Downloads the translation XML for the current culture, checks it for updates and turns it
    /// into a file-based resource set merged with the built-in strings.
    /// </summary>
    public class TranslationsService : ITranslationsUpdateService, ITranslationsService, IDisposable
    {
        #region Fields

        private IWebProxy _proxy;
        private ResourceManager _manager;

        private string _translationsFolder;
        private string _remoteUrl;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationsService"/> class.
        /// </summary>
        /// <param name="translationsFolder">The local folder where the translations files should be located.</param>
        /// <param name="remoteUrl">The URL of the database server.</param>
        /// <param name="proxy">The used proxy, if any.</param>
        public TranslationsService(string translationsFolder, string remoteUrl, IWebProxy proxy)
        {
            this._translationsFolder = translationsFolder;
            this._remoteUrl = remoteUrl;
            this._proxy = proxy;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the name of the translations file for the current language.
        /// </summary>
        /// <param name="culture">The current language.</param>
        /// <returns>
        /// The name of the translations file.
        /// </returns>
        public static string GetTranslationsFileName(CultureInfo culture)
        {
            if (culture == null)
                return null;

            // Culture names are lowercased and a few are mapped to the server's file names, e.g.
            // en-US gives "calrelor_translation_en-uk.xml".
            string key = culture.Name.ToLower();
            if (key == "en-us")
                key = "en-uk";
            else if (key == "sr-latn-rs")
                key = "sr-rs";
            else if (key == "bs-latn-ba")
                key = "hr-ba";

            return string.Concat("calrelor_translation_", key, ".xml");
        }

        /// <summary>
        /// Checks if there is a new version of the database available remotely.
        /// </summary>
        /// <returns>True if a new database is available, false if the database is up to date.</returns>
        public async Task<bool> IsNewVersionAvailable()
        {
            GetFilePaths(out string localPath, out string remotePath);

            // A missing local file yields the earliest possible file time, so any remote date
            // counts as newer.
            DateTime localDatabaseChangeDate = File.GetLastWriteTimeUtc(localPath);
            DateTime? result = await this.CheckForUpdates(remotePath);
            return result != null && result > localDatabaseChangeDate;
        }

        /// <summary>
        /// Updates the database and releases the database connection.
        /// </summary>
        /// <returns>Async task.</returns>
        public async Task Update()
        {
            GetFilePaths(out string localPath, out string remotePath);

            // Make sure the translations directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));

            // The target folder was created above because the download needs it to exist; an
            // existing local file is overwritten.
            ApplicationLog.Instance.AddEntry($"Downloading new translations from {remotePath}.");
            ApplicationLog.Instance.AddEntry($"Downloading new translations to {localPath}.");
            using (WebClientEx client = DeploymentManager.Instance.InitializeWebClient())
            {
                await client.DownloadFileTaskAsync(remotePath, localPath);
            }
        }


        /// <summary>
        /// Initialize the translations file.
        /// </summary>
        public void InitResources()
        {
            // The resource file is built only once per instance; later calls just register the
            // existing manager again.
            if (this._manager == null)
            {
                GetFilePaths(out string localPath, out string remotePath);

                // This will fail for an invalid translations file
                try
                {
                    XDocument translations = XDocument.Load(localPath);

                    string directory = Path.GetDirectoryName(localPath);

                    // E.g. "calrelor_translation_de-de.xml" becomes
                    // "calrelor_translation_de-de.resources" in the same folder.
                    string file = localPath.Replace(".xml", ".resources");

                    HashSet<string> addedKeys = new HashSet<string>();

                    using (ResourceWriter bw = new ResourceWriter(file))
                    {
                        foreach (XElement translation in translations.Root.Descendants("translation"))
                        {
                            // A translation without a key attribute throws here, and a duplicate
                            // key makes AddResource throw; either way the catch falls back to the
                            // built-in resources.
                            string key = translation.Attribute("key").Value;
                            string custom = translation.Value;
                            bw.AddResource(key, custom);
                            addedKeys.Add(key);
                        }

                        // Add the default values for the keys missing from the translations file
                        foreach (DictionaryEntry entry in Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true).OfType<DictionaryEntry>())
                        {
                            if (!addedKeys.Contains((string)entry.Key))
                                bw.AddResource((string)entry.Key, (string)entry.Value);
                        }

                        bw.Generate();
                        bw.Close();
                    }

                    // The base name is the file name without extension, so the manager reads
                    // exactly the file written above.
                    this._manager = ResourceManager.CreateFileBasedResourceManager(Path.GetFileNameWithoutExtension(file), directory, null);
                }
                catch (Exception ex)
                {
                    // Silent fail
                    ApplicationLog.Instance.AddException(ex);
                    // Any failure leaves the compiled resources in use, so the UI still has text.
                    this._manager = Resources.ResourceManager;
                }
            }

            // Every listed set name is pointed at the same manager, so all of them read the merged
            // translations.
            ResourceValue<string>.AddResourceSet(this._manager);
            ResourceValue<string>.AddResourceSet("LorsaRa_UI_WPF", this._manager);
            ResourceValue<string>.AddResourceSet("LorsaRa_Common", this._manager);
            ResourceValue<string>.AddResourceSet("LorsaRa_Data", this._manager);
            ResourceValue<string>.AddResourceSet("LorsaRa_Products_Electrical", this._manager);
            ResourceValue<string>.AddResourceSet("LorsaRa_Modelling", this._manager);
            ResourceValue<string>.AddResourceSet("CalreLor", this._manager);
        }

        #endregion

        #region Private Methods

        #region Check for updates

        /// <summary>
        /// Checks for updates of the currently applied translation file.
        /// </summary>
        /// <param name="dabaseUrl">The base url for the current translation file.</param>
        /// <returns>The last modification date for the current translation file.</returns>
        private async Task<DateTime?> CheckForUpdates(string dabaseUrl)
        {
            // This check is outside the try, so a null remote path, as produced when no remote URL
            // is set, is not caught below.
            ValidationHelper.ValidateNonNullOrEmptyArgument(dabaseUrl, "dabaseUrl");

            try
            {
                using (HttpClientHandler handler = new HttpClientHandler { Proxy = this._proxy })
                using (HttpClient client = new HttpClient(handler))
                {
                    // Bypasses caches so the Last-Modified header reflects the file on the server.
                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                    {
                        NoCache = true,
                        NoStore = true
                    };

                    HttpResponseMessage response = await client.GetAsync(dabaseUrl);

                    // A response without a Last-Modified header throws here and ends in the catch.
                    return response.Content.Headers.LastModified.Value.UtcDateTime;
                }
            }
            catch (Exception ex)
            {
                // Silent fail
                ApplicationLog.Instance.AddException(ex);
                // Failures return today's date rather than null.
                return DateTime.Today;
            }
        }

        #endregion

        /// <summary>
        /// Both paths follow CultureInfo.CurrentCulture, so changing the culture changes which file
        /// is checked, downloaded and loaded.
        /// </summary>
        private void GetFilePaths(out string localPath, out string remotePath)
        {
            // Get the translation file name that will be retrieved from the server based on the selected language
            var fileName = TranslationsService.GetTranslationsFileName(CultureInfo.CurrentCulture);

            // Build the local file path based on the translation file name. This file will hold the translation values from the translations file stored on the server
            localPath = Path.Combine(this._translationsFolder, fileName);

            // Build the remote file path based on the translation file name
            remotePath = this._remoteUrl == null ? null : Path.Combine(this._remoteUrl, fileName);
        }

        #endregion

        public void Dispose()
        {
            if (this._manager != null)
            {
                // Closes the resource sets and with them the .resources file; with the manager
                // cleared, the next InitResources builds it again.
                this._manager.ReleaseAllResources();
                this._manager = null;
            }
        }
    }
}
