using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using LorsaRa.Common;
using LorsaRa.Common.Bugs;
using WebServices;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// An error report sent by EmailIssueReporter, which the start creates, reaches the mail receiver of the web
    /// services stand-in (stubs/WebServices) started here on a free loopback port (App.config's mail settings name
    /// this machine's; the client here names the test's port).
    /// </summary>
    [TestClass]
    public class EmailIssueReporterTests
    {
        [TestMethod]
        public void ReportedIssueIsStoredByTheMailReceiver()
        {
            var port = CalreLor.Tests.Core.WebServiceStandInTests.FreeLoopbackPort();
            var folder = Path.Combine(Path.GetTempPath(), "CalreLor.Tests." + Guid.NewGuid().ToString("N"));
            // As the start's InitAppInfo (LorsaRa.UI.WPF.Helper) does: the report's title reads ApplicationInfo.Instance.
            ApplicationInfo.Init(new string[0]);

            using (var receiver = new MailReceiver(port, folder))
            using (var reporter = new EmailIssueReporter(new SmtpClient("localhost", port)))
            {
                receiver.Start();
                reporter.ReportIssue(new Issue(new InvalidOperationException("Cabinet list failed to load")) { Description = "Opened the catalog twice" });

                // ReportIssue does not wait for the sending.
                for (var i = 0; i < 100 && Directory.GetFiles(folder, "*.eml").Length == 0; i++)
                    Thread.Sleep(100);
                var message = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
                StringAssert.Contains(message, "Cabinet list failed to load");
                StringAssert.Contains(message, "Opened the catalog twice");
            }
            Directory.Delete(folder, true);
        }
    }
}
