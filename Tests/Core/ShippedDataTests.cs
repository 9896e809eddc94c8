using System;
using System.IO;
using System.Linq;
using CalreLor.Core.Report.LabelPrint;
using CalreLor.Core.TemperatureCalculations.Graphs;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The data files the build copies to Data/ beside the program read back with the program's readers:
    /// Graphs.LoadFromDatabase's and LabelPrintViewModel.LoadLabelPrinterMaterials's set-ups, with the chart and
    /// material lines of CalreLor.Core.Helper.AddXmlActivators registered here (that Helper's static fields load
    /// PresentationFramework types, which Mono lacks).
    /// </summary>
    [TestClass]
    public class ShippedDataTests
    {
        private static T[] Read<T>(string fileName, CompressedXmlDataSource.WriteFormat writeFormat)
        {
            // The program has built the SI qualities (CalreLor.Core.Helper's properties) before it reads the charts,
            // whose axes refer to them by id.
            GC.KeepAlive(LorsaRa.Common.Qualities.SI.Derived.SquareCentiMeter);
            using (var source = new CompressedXmlDataSource(writeFormat))
            {
                source.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);

                    reader.Activators[typeof(Graphs).FullName] = new Graphs.Activator();
                    reader.Activators[typeof(KConstantWithCoolingGraph).FullName] = new KConstantWithCoolingGraph.Activator();
                    reader.Activators[typeof(KConstantWithoutCoolingGraph).FullName] = new KConstantWithoutCoolingGraph.Activator();
                    reader.Activators[typeof(CConstantWithCoolingGraph).FullName] = new CConstantWithCoolingGraph.Activator();
                    reader.Activators[typeof(CConstantWithoutCoolingForBigAeGraph).FullName] = new CConstantWithoutCoolingForBigAeGraph.Activator();
                    reader.Activators[typeof(CConstantWithoutCoolingForSmallAeGraph).FullName] = new CConstantWithoutCoolingForSmallAeGraph.Activator();
                    reader.Activators[typeof(Material).FullName] = new Material.Activator();
                    reader.Activators[typeof(LabelArea).FullName] = new LabelArea.Activator();
                    LorsaRa.Common.XML.Helper.AddListActivator<LabelArea>(reader.Activators);
                });
                source.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);
                return source.Query<T>().ToArray();
            }
        }

        /// <summary>
        /// IEC 60890's worked case: a free-standing 600 × 800 × 250 mm cabinet without openings (Ae = 1.434 m²,
        /// f = 4.93) reads k from the big-Ae chart (Fig. 3) and c from curve 1 of Fig. 4, as CalculationData.Compute
        /// does; the six charts are all there.
        /// </summary>
        [TestMethod]
        public void TemperatureChartsGiveIec60890Factors()
        {
            var graphs = Read<Graphs>("TemperatureCalculationGraphs.db", CompressedXmlDataSource.WriteFormat.Rezip).Single();

            Assert.AreEqual(0.35, graphs.KConstantWithoutCoolingGraph.Evaluate(2.0), 1e-9);
            Assert.AreEqual(0.461, graphs.KConstantWithoutCoolingGraph.Evaluate(1.434), 0.001);
            Assert.AreEqual(1.4125, graphs.CConstantWithoutCoolingForBigAeGraph.Evaluate(1, System.Math.Pow(0.8, 1.35) / (0.6 * 0.25)), 0.001);
            Assert.IsNotNull(graphs.KConstantWithoutCoolingForSmallAeGraph.Page);
            Assert.IsNotNull(graphs.KConstantWithCoolingGraph.Page);
            Assert.IsNotNull(graphs.CConstantWithCoolingGraph.Page);
            Assert.IsNotNull(graphs.CConstantWithoutCoolingForSmallAeGraph.Page);
        }

        /// <summary>
        /// The default pick of the label print view model is there, 20 × 8 mm with a label area a 3 mm text fits.
        /// </summary>
        [TestMethod]
        public void LabelMaterialsHoldTheDefaultPick()
        {
            var material = Read<Material>("LabelPrinterMaterials.db", CompressedXmlDataSource.WriteFormat.Package)
                .Single(m => m.Name == "TR_EML(20X8)R");

            Assert.AreEqual(20.0, material.LabelSize.Width);
            Assert.AreEqual(8.0, material.LabelSize.Height);
            Assert.AreEqual(1, material.LabelAreasCount);
            Assert.IsTrue(material.GetArea(0).Size.Height >= 3);
        }
    }
}
