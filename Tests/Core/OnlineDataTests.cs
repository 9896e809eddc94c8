using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalreLor.Core;
using CalreLor.Core.Properties;
using CalreLor.Core.Translations;
using LorsaRa.Common;
using LorsaRa.Data;
using WebServices;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The translations and the update check against the files the web services stand-in (stubs/WebServices), started
    /// here on a free loopback port, serves under the UpdateUrl setting. DeploymentManager.InitializeWebClient, whose
    /// client both downloads take, adds the proxy of the settings through CalreLor.Core.Helper, which loads WPF types:
    /// the downloads take a plain WebClientEx here, the rest is the program's.
    /// </summary>
    [TestClass]
    public class OnlineDataTests
    {
        static StandInServer _server;
        static string _folder;

        [ClassInitialize]
        public static void StartStandIn(TestContext context)
        {
            var port = WebServiceStandInTests.FreeLoopbackPort();

            _server = new StandInServer(port, null);
            _server.Start();
            Settings.Default["UpdateUrl"] = _server.UpdateAddress;
            _folder = Path.Combine(Path.GetTempPath(), "CalreLor.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [ClassCleanup]
        public static void StopStandIn()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// As CalreLorInitialization sets the service up (local folder, the setting's address) for en-US, which reads
        /// the en-uk file: a newer file is found, downloaded (as TranslationsService.Update does), then no longer newer,
        /// and InitResources gives its text for a key.
        /// </summary>
        [TestMethod]
        public void TranslationsDownloadAndGiveTheServedTexts()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var service = new TranslationsService(Path.Combine(_folder, "Translations"), Settings.Default.UpdateUrl, null);
                Assert.IsTrue(service.IsNewVersionAvailable().Result);

                var fileName = TranslationsService.GetTranslationsFileName(CultureInfo.CurrentCulture);
                Directory.CreateDirectory(Path.Combine(_folder, "Translations"));
                using (var client = new WebClientEx())
                    client.DownloadFile(Settings.Default.UpdateUrl + fileName, Path.Combine(_folder, "Translations", fileName));
                Assert.IsFalse(service.IsNewVersionAvailable().Result);

                service.InitResources();
                // Keys of CalreLor.Core's resources alone: the managers other tests register come first here.
                Assert.AreEqual("Grid Lines Colour", CalreLor.Core.ResourceValue<string>.GetValue("GridLinesColor"));
                Assert.AreEqual("Add to Favourites", CalreLor.Core.ResourceValue<string>.GetValue("AddToFavorited"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// A culture the stand-in holds no translations for, downloaded as TranslationsService.Update awaits it: the
        /// download's WebException ends at the awaiting code, whose caller (CheckOnlineDataAsync) logs it.
        /// </summary>
        [TestMethod, Timeout(20000)]
        public async Task UnservedTranslationsDownloadEndsInItsWebExceptionAtTheAwaitingCode()
        {
            var fileName = TranslationsService.GetTranslationsFileName(new CultureInfo("de-DE"));
            using (var client = new WebClientEx())
            {
                var exception = await Assert.ThrowsExceptionAsync<WebException>(() => client.DownloadFileTaskAsync(Settings.Default.UpdateUrl + fileName, Path.Combine(_folder, fileName)));
                Assert.AreEqual(WebExceptionStatus.ProtocolError, exception.Status);
            }
        }

        /// <summary>
        /// The versions file CheckForUpdatesAsync downloads from the setting's address reads with its reader set-up, and
        /// holds a version above the program's 1.0.0 with its changes; the installer at GetUpdateFileUri is there.
        /// </summary>
        [TestMethod]
        public void UpdateCheckFindsANewerVersionWithItsChanges()
        {
            var path = Path.Combine(_folder, "CalreLorVersions.db");
            using (var client = new WebClientEx())
                File.WriteAllBytes(path, client.DownloadData(Settings.Default.UpdateUrl + "CalreLorVersions.db"));

            ApplicationVersion[] versions;
            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.None, path))
            {
                source.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                });
                versions = source.Query<ApplicationVersion>().ToArray();
            }

            var newer = versions.Single(v => v.Version > new Version(1, 0, 0, 0));
            Assert.IsTrue(newer.Changes.Select(c => c.Current).Any(c => c.Contains("stand-in")));

            var request = WebRequest.CreateHttp(DeploymentManager.Instance.GetUpdateFileUri());
            request.Method = "HEAD";
            using (var response = (HttpWebResponse)request.GetResponse())
                Assert.AreEqual(newer.DateOfPublication, response.LastModified.ToUniversalTime());
        }
    }
}
