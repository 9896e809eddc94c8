using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.XML;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// An item added to a list with no current item becomes current (NotifyChangeListWithCurrent), as the
    /// projects, a project's enclosure items and the one-page wizards expect.
    /// </summary>
    [TestClass]
    public class CurrentItemTests
    {
        [ClassInitialize]
        public static void RegisterResources(TestContext context)
        {
            // Documents names a new document from CalreLor's Document_DefaultNameFormat.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(CalreLor.Core.Properties.Resources.ResourceManager);
        }

        /// <summary>
        /// The start's first project (ProjectsViewModel.OnLoaded: Model.Create, then Settings with Model.Current)
        /// is current. CalreLor.Core's DocumentFactory loads WPF types, so the factory creates a plain project.
        /// </summary>
        [TestMethod]
        public void CreatedDocumentIsCurrent()
        {
            var documents = new Documents(new XMLOpcDocumentFactory(() => new Document<LorsaRa.Data.Project.Project>(new LorsaRa.Data.Project.Project()), new DocumentType("project", ".talratix")));
            documents.Create();
            Assert.AreSame(documents.Single(), documents.Current);
            Assert.IsTrue(documents.HasCurrent);
        }

        /// <summary>
        /// New and Open (the Open dialog, the recent list) while a project is shown, as always after the start:
        /// the created project, then the opened one, is current, so the main window's tab and the project
        /// commands follow it.
        /// </summary>
        [TestMethod]
        public void CreatedAndOpenedDocumentsBecomeCurrent()
        {
            var factory = CalreLor.Tests.Data.SerializationTests.CreateDocumentFactory(() => new Document<LorsaRa.Data.Project.Project>(new LorsaRa.Data.Project.Project()));
            var documents = new Documents(factory);
            documents.Create();
            documents.Create();
            Assert.AreSame(documents[1], documents.Current);

            var uri = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".talratix"));
            var saved = factory.Create();
            factory.Save(saved, uri);
            factory.Close(saved);
            try
            {
                documents.Open(false, new[] { uri }, false);
                Assert.AreSame(documents[2], documents.Current);
                Assert.AreEqual(uri, documents.Current.Uri);
            }
            finally { File.Delete(uri.LocalPath); }
        }

        /// <summary>
        /// A project's EnclosureItems as Project.CreateInitialized makes it (Project and SwitchgearItem load WPF
        /// types, so plain items stand in for the cabinets): the first cabinet added becomes current and says so,
        /// a further one leaves the current one, removing the current one makes the remaining one current, and
        /// after the list is emptied the next cabinet added is current again.
        /// </summary>
        [TestMethod]
        public void FirstAddedCabinetIsCurrentAndRemovalsFollow()
        {
            var items = new NotifyChangeListWithCurrent<object>(true);
            var raised = new List<string>();
            items.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            object first = "first", second = "second", third = "third";

            items.Add(first);
            Assert.AreSame(first, items.Current);
            CollectionAssert.Contains(raised, "Current");
            items.Add(second);
            Assert.AreSame(first, items.Current);
            items.Remove(first);
            Assert.AreSame(second, items.Current);
            items.Clear();
            Assert.AreEqual(-1, items.CurrentIndex);
            items.Add(third);
            Assert.AreSame(third, items.Current);
        }

        /// <summary>
        /// The project properties dialog the start opens (ShowPropertiesWizard.Data, a one-page wizard) is its own
        /// current page, which LorsaRa.UI.WPF's Wizard style shows through its data template.
        /// </summary>
        [TestMethod]
        public void OnePageWizardIsItsOwnCurrentPage()
        {
            var wizard = new CalreLor.Core.ShowPropertiesWizard.Data(new LorsaRa.Data.Project.Project(), false);
            Assert.AreSame(wizard, wizard.CurrentPage);
        }
    }
}
