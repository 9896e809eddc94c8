using System;
using System.IO;
using System.Linq;
using CalreLor.Core.TemperatureCalculations.Graphs;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Data
{
    /// <summary>
    /// What the program saves reads back, through the reader and writer set-ups the program uses (those that
    /// load no WPF type: CalreLor.Core.Helper's static fields load PresentationFramework types).
    /// </summary>
    [TestClass]
    public class SerializationTests
    {
        /// <summary>
        /// Holds the scene node on the project, as the program's project holds its scenes.
        /// </summary>
        private static readonly DynamicProperty SceneProperty = DynamicProperty.Register<object>("SerializationTestsScene", null);

        /// <summary>
        /// Holds a cabinet on the project, as the program's project holds its cabinets (in its switchgear items).
        /// </summary>
        private static readonly DynamicProperty CabinetProperty = DynamicProperty.Register<object>("SerializationTestsCabinet", null);

        /// <summary>
        /// Holds a further value on the project, as the program's items hold their lists and versions.
        /// </summary>
        private static readonly DynamicProperty ValueProperty = DynamicProperty.Register<object>("SerializationTestsValue", null);

        private string _folder;

        [TestInitialize]
        public void CreateFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), "CalreLorSerializationTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TestCleanup]
        public void DeleteFolder()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A document whose project has a customer (an item with its origin) and a scene node (vectors, a
        /// matrix), saved and opened through XMLOpcDocumentFactory with DocumentFactory's reader and writer
        /// set-up (InitWriter, InitReader) less its WPF parts.
        /// </summary>
        [TestMethod]
        public void DocumentWithCustomerAndSceneNodeRoundTrips()
        {
            var factory = CreateDocumentFactory();
            var customer = new Company { SourceId = Guid.NewGuid(), OriginalId = Guid.NewGuid() };
            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(0, 0, 0), new Vector3(1, 2, 0)));
            node.Transform(MatrixD3.Translation(4, 2, 3));
            var project = new LorsaRa.Data.Project.Project { Customer = customer };
            project.SetValue(SceneProperty, node);

            var read = SaveAndReopen(factory, project);

            var readCustomer = read.Data.Customer;
            Assert.AreEqual(customer.Id, readCustomer.Id);
            Assert.AreEqual(customer.SourceId, readCustomer.SourceId);
            Assert.AreEqual(customer.OriginalId, readCustomer.OriginalId);
            var readNode = (LorsaRa.Modelling.Scene.Nodes.D3.GeometryNode<Line>)read.Data.GetValue(SceneProperty);
            Assert.AreEqual(new Vector3(1, 2, 0), readNode.Geometry.End);
            Assert.AreEqual(node.GlobalBoundingBox.MaxCorner, readNode.GlobalBoundingBox.MaxCorner);
        }

        /// <summary>
        /// A project named by a MultiCulture (as Project.CreateInitialized names every new project) holding a
        /// default cabinet (named as Helper.CreateDefaultCabinet names it, by a resource key) saves and reopens
        /// with its name and the cabinet's key.
        /// </summary>
        [TestMethod]
        public void DocumentWithDefaultCabinetRoundTrips()
        {
            var factory = CreateDocumentFactory();
            var project = new LorsaRa.Data.Project.Project { Name = new MultiCulture<string>("Plant 1") };
            project.SetValue(CabinetProperty, new LorsaRa.Products.Product { Name = new CalreLor.Core.ResourceValue<string>("DefaultCabinet") });

            var read = SaveAndReopen(factory, project);

            Assert.AreEqual("Plant 1", read.Data.Name.Invariant);
            var name = ((LorsaRa.Products.Product)read.Data.GetValue(CabinetProperty)).Name;
            Assert.IsInstanceOfType(name, typeof(CalreLor.Core.ResourceValue<string>));
            Assert.AreEqual("DefaultCabinet", ((ResourceValueBase<string>)name).Name);
        }

        /// <summary>
        /// An empty notify-change list (as a new item's lists are) of an element type with no activator of its own
        /// reads back as a notify-change list through the reader's NotifyChangeListActivator, not as a plain list.
        /// </summary>
        [TestMethod]
        public void EmptyNotifyChangeListReadsBackAsNotifyChangeList()
        {
            var project = new LorsaRa.Data.Project.Project();
            project.SetValue(ValueProperty, new NotifyChangeList<string>());

            var read = SaveAndReopen(CreateDocumentFactory(), project);

            Assert.IsInstanceOfType(read.Data.GetValue(ValueProperty), typeof(NotifyChangeList<string>));
        }

        /// <summary>
        /// A two-part version (Build and Revision unset, so written as -1) reads back equal.
        /// </summary>
        [TestMethod]
        public void TwoPartVersionReadsBack()
        {
            var project = new LorsaRa.Data.Project.Project();
            project.SetValue(ValueProperty, new Version(2, 1));

            var read = SaveAndReopen(CreateDocumentFactory(), project);

            Assert.AreEqual(new Version(2, 1), read.Data.GetValue(ValueProperty));
        }

        /// <summary>The project saved as a document by the factory, closed and opened again.</summary>
        private Document<LorsaRa.Data.Project.Project> SaveAndReopen(XMLOpcDocumentFactory factory, LorsaRa.Data.Project.Project project)
        {
            var uri = new Uri(Path.Combine(_folder, "project.talratix"));
            var document = new Document<LorsaRa.Data.Project.Project>(project);
            factory.Save(document, uri);
            factory.Close(document);
            var readOnly = false;
            return (Document<LorsaRa.Data.Project.Project>)factory.Open(uri, ref readOnly);
        }

        /// <summary>
        /// XMLOpcDocumentFactory with the program's DocumentFactory reader and writer set-up (InitWriter,
        /// InitReader) less its WPF and CalreLor.Core.Helper parts, creating documents by createMethod.
        /// </summary>
        internal static XMLOpcDocumentFactory CreateDocumentFactory(Func<IDocument> createMethod = null)
        {
            var factory = new XMLOpcDocumentFactory(createMethod, new DocumentType("project", ".talratix"));
            LorsaRa.Common.Helper.AddXMLSerializators(factory.Writer);
            LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(factory.Writer);
            LorsaRa.Math.Helper.AddXMLSerializators(factory.Writer);
            LorsaRa.Modelling.Helper.AddXMLSerializators(factory.Writer);
            factory.Writer.BinaryDataStream = new MemoryStream();
            factory.Reader.Initializators.Add(reader =>
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                LorsaRa.Modelling.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                LorsaRa.Products.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                reader.Activators[typeof(Document<LorsaRa.Data.Project.Project>).ToString()] = new Document<LorsaRa.Data.Project.Project>.Activator();
            });
            return factory;
        }

        /// <summary>
        /// Products exported as a catalog .db (CatalogsContainer.OnExport) and imported back (OnImport), with the
        /// products data source set-up (Helper.SetupProductsDataSourceReaders/Writers) less its CalreLor.Core part.
        /// </summary>
        [TestMethod]
        public void ProductsExportedAsCatalogImportBack()
        {
            var product = new LorsaRa.Products.Product
            {
                Name = new InvariantValue<string>("Custom breaker"),
                Groups = new[] { new Group(new InvariantValue<string>("Custom"), null) { Id = CalreLor.Core.ImportedProductsDataSource.CustomProductGroupId } },
                SourceId = Guid.NewGuid(),
                OriginalId = Guid.NewGuid(),
            };
            product.SetValue(LorsaRa.Products.Helper.WidthProperty, 0.05);
            product.Appearances.Add(new ImageAppearance(new InvariantValue<string>("Image"), "thumbnails", new UriContainer(new Uri("http://localhost/breaker.png"))));

            var fileName = Path.Combine(_folder, "export.db");
            using (var dataSource = CreateProductsDataSource(fileName))
            {
                dataSource.RemoveAll();
                dataSource.Store(product);
            }

            LorsaRa.Products.Product[] imported;
            using (var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Compressed, fileName))
            {
                dataSource.Reader.Initializators.Add(SetupProductsDataSourceReaders);
                imported = dataSource.Query<LorsaRa.Products.Product>().ToArray();
            }

            var read = imported.Single();
            Assert.AreEqual(product.Id, read.Id);
            Assert.AreEqual(product.OriginalId, read.OriginalId);
            Assert.AreEqual("Custom breaker", read.Name.Current);
            Assert.AreEqual(CalreLor.Core.ImportedProductsDataSource.CustomProductGroupId, read.Groups.Single().Id);
            Assert.AreEqual(0.05, read.Value<double>(LorsaRa.Products.Helper.WidthProperty));
            Assert.AreEqual(new Uri("http://localhost/breaker.png"), ((ImageAppearance)read.Appearances.Single()).Uri.Value);
        }

        /// <summary>
        /// A custom product stored by the custom product wizard's Finish into the user data source, with the
        /// group ImportedProductsDataSource.CreateCustomProductGroup makes (named by a resource key; made here,
        /// as the method's image path needs ApplicationInfo), reads back with its group.
        /// </summary>
        [TestMethod]
        public void CustomProductStoredInUserDataSourceReadsBackWithItsGroup()
        {
            var product = new LorsaRa.Products.Product
            {
                Name = new InvariantValue<string>("Custom breaker"),
                Groups = new[] { new Group(new CalreLor.Core.ResourceValue<string>("CustomGroupName"), null) { Id = CalreLor.Core.ImportedProductsDataSource.CustomProductGroupId } },
            };
            var fileName = Path.Combine(_folder, "UserDatabase.db");
            using (var dataSource = CreateProductsDataSource(fileName))
                dataSource.Store(product);

            using (var dataSource = CreateProductsDataSource(fileName))
            {
                var group = dataSource.Query<LorsaRa.Products.Product>().Single().Groups.Single();
                Assert.AreEqual(CalreLor.Core.ImportedProductsDataSource.CustomProductGroupId, group.Id);
                Assert.AreEqual("CustomGroupName", ((ResourceValueBase<string>)group.Name).Name);
            }
        }

        /// <summary>
        /// A source emptied (RemoveAll) and closed, then used again, keeps the item its first save wrote when
        /// it saves the next one.
        /// </summary>
        [TestMethod]
        public void SourceUsedAgainAfterEmptiedSaveKeepsItsItems()
        {
            var fileName = Path.Combine(_folder, "UserDatabase.db");
            using (var dataSource = CreateProductsDataSource(fileName))
            {
                dataSource.RemoveAll();
                dataSource.Store(new LorsaRa.Products.Product { Name = new InvariantValue<string>("First") });
                dataSource.Close();
                dataSource.Store(new LorsaRa.Products.Product { Name = new InvariantValue<string>("Second") });
            }

            using (var dataSource = CreateProductsDataSource(fileName))
                CollectionAssert.AreEquivalent(new[] { "First", "Second" },
                    dataSource.Query<LorsaRa.Products.Product>().Select(p => p.Name.Current).ToArray());
        }

        /// <summary>
        /// The products data source as ImportedProductsDataSource sets it up (Helper.SetupProductsDataSourceReaders
        /// and Writers) less its CalreLor.Core part.
        /// </summary>
        private static CompressedXmlDataSource CreateProductsDataSource(string fileName)
        {
            var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed, fileName);
            dataSource.Reader.Initializators.Add(SetupProductsDataSourceReaders);
            LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(dataSource.Writer);
            LorsaRa.Common.Helper.AddXMLSerializators(dataSource.Writer);
            LorsaRa.Math.Helper.AddXMLSerializators(dataSource.Writer);
            LorsaRa.Modelling.Helper.AddXMLSerializators(dataSource.Writer);
            return dataSource;
        }

        private static void SetupProductsDataSourceReaders(IReader reader)
        {
            LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Products.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Modelling.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
        }

        /// <summary>
        /// The recent files written by DocumentsViewModel.SaveRecentProjects into the program's Recent.db
        /// source (ProjectsViewModel.CreateXMLRecentFileDataSource) load back into a new view model.
        /// </summary>
        [TestMethod]
        public void RecentFilesSaveAndLoadBack()
        {
            var fileName = Path.Combine(_folder, "Recent.db");
            var project = new Uri(Path.Combine(_folder, "project.talratix"));
            var documents = new Documents(new XMLOpcDocumentFactory(() => null, new DocumentType("project", ".talratix")));
            var viewModel = new DocumentsViewModel(documents);
            viewModel.LoadRecentFilesAsync(LorsaRa.Data.Project.ProjectsViewModel.CreateXMLRecentFileDataSource(fileName)).Wait();
            documents.AddToRecent(new RecentFile(new UriContainer(project)));
            viewModel.SaveRecentProjects();

            var reloaded = new DocumentsViewModel(new Documents(new XMLOpcDocumentFactory(() => null, new DocumentType("project", ".talratix"))));
            reloaded.LoadRecentFilesAsync(LorsaRa.Data.Project.ProjectsViewModel.CreateXMLRecentFileDataSource(fileName)).Wait();

            Assert.AreEqual(project, reloaded.Recent.Single().Uri.Value);
        }

        /// <summary>
        /// A project's report settings keep their template type (a type label report stays one), with the
        /// activator CalreLor.Core.Helper.AddXmlActivators registers for them.
        /// </summary>
        [TestMethod]
        public void ReportSettingsKeepTheirTemplateType()
        {
            var settings = new CalreLor.Core.Report.ReportSettingsData { TemplateType = CalreLor.Core.Report.ReportTemplateType.TypeLabel };
            var fileName = Path.Combine(_folder, "settings.db");
            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed, fileName))
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(source.Writer);
                LorsaRa.Common.Helper.AddXMLSerializators(source.Writer);
                source.Store(settings);
            }

            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.None))
            {
                source.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    reader.Activators[typeof(CalreLor.Core.Report.ReportSettingsData).FullName] = new CalreLor.Core.Report.ReportSettingsData.Activator();
                });
                source.FileName = fileName;
                Assert.AreEqual(CalreLor.Core.Report.ReportTemplateType.TypeLabel, source.Query<CalreLor.Core.Report.ReportSettingsData>().Single().TemplateType);
            }
        }

        /// <summary>
        /// A temperature chart (page, placed spline sets with Origin and Size, axes with their spline functions,
        /// spline points) stored as Graphs.SaveToDatabase stores it and read as Graphs.LoadFromDatabase reads it.
        /// </summary>
        [TestMethod]
        public void ChartPageWithAxesRoundTripsAndEvaluatesTheSame()
        {
            var graph = KConstantWithoutCoolingGraph.CreateForBigAe();
            graph.Page = graph.CreatePage(maxXValue: 12.0, maxYValue: 1.0);
            graph.Graph.Origin = new Vector2(0.1, 0.2);
            graph.Graph.Size = new Size2(0.7, 0.6);
            graph.SplineSetInterpolation.Items.Add(new SplineSetItem(new LinearSplineInterpolation(
                new Vector2(0, 0.9), new Vector2(0.3, 0.55), new Vector2(1, 0.2)), 1));
            graph.SplineSetInterpolation.Items.Add(new SplineSetItem(new CubicSplineInterpolation(
                new Vector2(0, 0.8), new Vector2(0.25, 0.5), new Vector2(0.6, 0.3), new Vector2(1, 0.1)), 2));

            // Evaluated before it is stored, as a chart in use is: its splines then store their segments too.
            var aes = new[] { 0.5, 3.0, 7.25, 11.0 };
            var values = aes.Select(graph.Evaluate).ToArray();

            var fileName = Path.Combine(_folder, "TemperatureCalculationGraphs.db");
            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.NoCompression, fileName))
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(source.Writer);
                LorsaRa.Math.Helper.AddXMLSerializators(source.Writer);
                source.Store(graph);
            }

            KConstantWithoutCoolingGraph read;
            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Rezip))
            {
                source.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                });
                source.FileName = fileName;
                read = source.Query<KConstantWithoutCoolingGraph>().Single();
            }

            Assert.AreEqual(new Vector2(0.1, 0.2), read.Graph.Origin);
            Assert.AreEqual(new Size2(0.7, 0.6), read.Graph.Size);
            Assert.AreEqual(12.0, read.XAxis.Range.ToValue);
            Assert.AreEqual(2, read.SplineSetInterpolation.Items.Count);
            for (int i = 0; i < aes.Length; i++)
                Assert.AreEqual(values[i], read.Evaluate(aes[i]), 1e-12, "Ae " + aes[i]);
            Assert.AreEqual(graph.Graph.Transform(new Vector2(0.4, 0.9), true), read.Graph.Transform(new Vector2(0.4, 0.9), true));
        }

        /// <summary>
        /// A 2D mesher made in fixed-count mode with its own fallback step (as PdfPigDrawingService makes one)
        /// reads back with that fallback step, not with its count. The step is read from the fallback curve
        /// mesher itself, as only curves of a type the mesher does not know reach it.
        /// </summary>
        [TestMethod]
        public void FixedCountMesherReadsBackWithItsFallbackStep()
        {
            var steps = SaveAndReadMesherSteps(LorsaRa.Math.LinearAlgebra.Geometry.D2.SimpleMesher.FixedCount(25, 0.1));
            Assert.AreEqual(0.1, steps.FallbackStep);
            Assert.AreEqual(25d, steps.MeshStep);
        }

        /// <summary>
        /// The same for a 3D mesher made in fixed-count mode (as SceneViewerHost makes one).
        /// </summary>
        [TestMethod]
        public void FixedCount3DMesherReadsBackWithItsFallbackStep()
        {
            var steps = SaveAndReadMesherSteps(LorsaRa.Math.LinearAlgebra.Geometry.D3.SimpleMesher.FixedCount(25, 0.1));
            Assert.AreEqual(0.1, steps.FallbackStep);
            Assert.AreEqual(25d, steps.MeshStep);
        }

        /// <summary>
        /// A flipped ellipsoid reads back flipped: its surface still starts at the bottom pole, not at the top one.
        /// </summary>
        [TestMethod]
        public void FlippedEllipsoidReadsBackFlipped()
        {
            var ellipsoid = new Ellipsoid(2, 4, 6);
            ellipsoid.Flip();
            var project = new LorsaRa.Data.Project.Project();
            project.SetValue(ValueProperty, ellipsoid);

            var read = (Ellipsoid)SaveAndReopen(CreateDocumentFactory(), project).Data.GetValue(ValueProperty);

            Assert.AreEqual(-3, LorsaRa.Math.LinearAlgebra.Geometry.Helper.Position(read, false, Vector2.Zero).X3, 1e-12);
        }

        /// <summary>
        /// Saves a 2D or 3D SimpleMesher, reopens it and gives its mesh step and the step of its fallback curve
        /// mesher.
        /// </summary>
        private (double MeshStep, double FallbackStep) SaveAndReadMesherSteps(object mesher)
        {
            var project = new LorsaRa.Data.Project.Project();
            project.SetValue(ValueProperty, mesher);

            var read = SaveAndReopen(CreateDocumentFactory(), project).Data.GetValue(ValueProperty);

            var fallback = read.GetType().GetField("_fallbackCurveMesher", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(read);
            return ((double)read.GetType().GetProperty("MeshStep").GetValue(read), (double)fallback.GetType().GetProperty("Step").GetValue(fallback));
        }
    }
}
