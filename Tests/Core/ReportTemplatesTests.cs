using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CalreLor.Core.Report;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    [TestClass]
    public class ReportTemplatesTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The templates as DocumentFactory.CreateReport finds them: Report/ beside the program's assemblies.</summary>
        private static XDocument LoadTemplate(string fileName)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ReportSettingsData).Assembly.Location), "Report", fileName);
            Assert.IsTrue(File.Exists(path), path);
            return XDocument.Load(path);
        }

        [TestMethod]
        public void EachReportSectionHasItsTemplateInTheProjectTemplate()
        {
            var document = LoadTemplate("ProjectTemplate.xaml");
            var keys = document.Descendants().Select(e => (string)e.Attribute(Xaml + "Key")).Where(k => k != null).ToArray();

            // The sections a project's report settings list, by the Id the list entries look their template up with.
            foreach (var item in ReportSettingsData.CreateItems(true, true, true, true, true, true, true, true, true, true))
                CollectionAssert.Contains(keys, item.Id);
        }

        [TestMethod]
        public void TemplatesAreReportTemplatesWhoseNamespacesNameTheirAssemblies()
        {
            foreach (var fileName in new[] { "ProjectTemplate.xaml", "TypeLabelTemplate.xaml" })
            {
                var root = LoadTemplate(fileName).Root;

                // ReportTemplate.Load gives null for any other root; XamlReader finds CLR types only by assembly.
                Assert.AreEqual(XName.Get("ReportTemplate", "clr-namespace:LorsaRa.UI.WPF.Reports;assembly=LorsaRa.UI.WPF"), root.Name, fileName);
                foreach (var ns in root.Attributes().Where(a => a.IsNamespaceDeclaration).Select(a => a.Value).Where(v => v.StartsWith("clr-namespace:")))
                    StringAssert.Contains(ns, ";assembly=", fileName);
            }
        }
    }
}
