using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CalreLor.Core;
using CalreLor.Core.com.talratixTools.ws;
using CalreLor.Core.Properties;
using CalreLor.Core.ServerServices;
using WebServices;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The sign-in and the catalog search through the program's own services, against the web services stand-in
    /// (stubs/WebServices) started here on a free loopback port.
    /// </summary>
    [TestClass]
    public class WebServiceStandInTests
    {
        const string ToolsSetting = "CalreLor_Core_com_talratixTools_ws_TalratixToolsService";
        const string CommonSetting = "CalreLor_Core_com_talratix_ws_TalratixCommonWebService";
        static StandInServer _server;

        [ClassInitialize]
        public static void StartStandIn(TestContext context)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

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
    }
}
