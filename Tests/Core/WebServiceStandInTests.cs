using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalreLor.Core;
using CalreLor.Core.com.talratixTools.ws;
using CalreLor.Core.Properties;
using CalreLor.Core.ServerServices;
using CalreLor.Tests.Modelling;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using WebServices;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The sign-in, the catalog search and the catalog's symbol download through the program's own services, against
    /// the web services stand-in (stubs/WebServices) started here on a free loopback port.
    /// </summary>
    [TestClass]
    public class WebServiceStandInTests
    {
        const string ToolsSetting = "CalreLor_Core_com_talratixTools_ws_TalratixToolsService";
        const string CommonSetting = "CalreLor_Core_com_talratix_ws_TalratixCommonWebService";
        static StandInServer _server;

        /// <summary>A loopback port free at the time, for a stand-in started by a test.</summary>
        internal static int FreeLoopbackPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [ClassInitialize]
        public static void StartStandIn(TestContext context)
        {
            var port = FreeLoopbackPort();

            _server = new StandInServer(port, null);
            _server.Start();
            Settings.Default[ToolsSetting] = _server.ToolsServiceAddress;
            Settings.Default[CommonSetting] = _server.CommonWebServiceAddress;
        }

        [ClassCleanup]
        public static void StopStandIn()
        {
            _server.Dispose();
            Settings.Default.InstallId = Settings.Default.UserName = Settings.Default.UserPassword = "";
            Settings.Default.Save();
            Settings.Default.Reload();
        }

        static string Register(string email, string password)
        {
            var result = new TalratixRegisterUserService("4.1").Register(false, "Jana", "Nováková", "CZ", email, password).Result;
            Assert.IsTrue(result.Successfull, result.ErrorMessage);
            return result.InstallationId;
        }

        [TestMethod]
        public void RegisteredUserSignsInAndGetsAnInstallIdWhileAWrongPasswordIsRefused()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.org";
            Assert.IsFalse(string.IsNullOrEmpty(Register(email, "heslo-1")));

            var installId = new TalratixLoginService().Login(email, "heslo-1").Result;
            Assert.IsFalse(string.IsNullOrEmpty(installId));
            Assert.AreEqual(installId, Settings.Default.InstallId);

            var configuration = new TalratixServerConfigurationService().GetConfiguration(installId).Result;
            Assert.AreEqual("Jana", configuration.FirstName);
            Assert.AreEqual(_server.CatalogAddress, configuration.DatabaseFilePath);

            Assert.IsNull(new TalratixLoginService().Login(email, "heslo-2").Result);
            Assert.IsNull(new TalratixLoginService().Login("nobody@example.org", "heslo-1").Result);
            Assert.IsFalse(new TalratixRegisterUserService("4.1").Register(true, "Eva", "Nová", "CZ", email, "heslo-3").Result.Successfull);
        }

        [TestMethod]
        public void CatalogSearchOfTheToolsServiceFindsTheArticlesOfTheSampleCatalog()
        {
            // As CatalogBase asks it: the async call, with the install id of a sign-in (DeploymentManager's client,
            // which adds the proxy of the settings, loads WPF types).
            var installId = Register(Guid.NewGuid().ToString("N") + "@example.org", "heslo-1");
            var service = new TalratixToolsService();
            var completed = new TaskCompletionSource<search_articles_v10CompletedEventArgs>();
            service.search_articles_v10Completed += (s, e) => completed.TrySetResult(e);
            service.search_articles_v10Async("CalreLor", "4.1", installId, "jistic b16", 0, true, int.MaxValue, true, this);

            Assert.IsTrue(completed.Task.Wait(10000));
            CollectionAssert.AreEqual(new[] { "JB-1B16" }, completed.Task.Result.articles.sku);
        }

        [TestMethod]
        public void CatalogProductsSymbolsDownloadFromTheDataPathAndReadAtTheProductsSize()
        {
            // A product of the sample catalog as DataSource reads it: its urls by typ (the checksum on the child, the
            // path its text) and its width and height in millimetres, numbers in Czech.
            var article = XDocument.Load(_server.CatalogAddress).Descendants("article").Single(a => (string)a.Element("basedata").Element("catalognr") == "JB-3C25");
            var urls = article.Descendants("url").ToDictionary(u => (string)u.Attribute("typ"), u => u.Element("link"));
            Func<string, double> size = name => double.Parse(article.Descendants("property").Single(p => (string)p.Attribute("name") == name).Value, new CultureInfo("cs-CZ")) / 1000;
            CollectionAssert.AreEquivalent(new[] { "cadsymbol", "singleline", "multiline" }, urls.Keys.ToArray());

            // FileProvider.DownloadFile less DeploymentManager's web client (its proxy comes from Helper, which loads WPF).
            Settings.Default["DataPath"] = _server.DataAddress;
            var dataPath = new ServerConfiguration().DataPath;
            // The texts the DXF reader's types look up, as the program's start registers them.
            DxfSymbolTests.RegisterResources(null);
            foreach (var pair in urls)
            {
                string path = pair.Value.Value, localPath = FileProvider.Instance.GetFullPath(path);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                    using (var client = new WebClientEx())
                        client.DownloadFile(Path.Combine(dataPath, path), localPath, 1);
                    Assert.IsFalse(FileProvider.Instance.NeedsToDownloadFile(path, (string)pair.Value.Attribute("checksum")), path);

                    // ParseDxfContent's reading; ConvertTo2D takes only geometry that collapses to 2D.
                    var points = DxfSymbolTests.ParseDxfContent(localPath).SelectMany(n => n.ThisAndAllChildren()).OfType<IGeometryNode<Vector3>>()
                        .SelectMany(n => DxfSymbolTests.CollapseTo2D(n).Points).ToList();
                    Assert.IsTrue(points.Count > 0, path);
                    if (pair.Key == "cadsymbol")
                    {
                        Assert.AreEqual(size("NtoBreite"), points.Max(p => p.X1) - points.Min(p => p.X1), 1e-9);
                        Assert.AreEqual(size("NtoHoehe"), points.Max(p => p.X2) - points.Min(p => p.X2), 1e-9);
                    }
                }
                finally
                {
                    File.Delete(localPath);
                }
            }
        }
    }
}
