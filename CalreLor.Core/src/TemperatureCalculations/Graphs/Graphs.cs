/*
 * Holds the six temperature-calculation graphs as one shared object, reachable through the static
 * Instance. Instance is set in one of two ways: LoadFromDatabase reads it from a compressed XML
 * file in the application's Data folder, or CreateDefault builds fresh graphs with fixed axis
 * ranges. SaveToDatabase writes Instance to a Data folder found relative to the application
 * folder. Serialize and the nested Activator write and read the six graphs under matching property
 * names. The static key strings name the axes and spline sets that the graph classes use to store
 * and find parts of their pages.
 */
using System;
using System.Linq;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.UI.WPF;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;

namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public class Graphs :
        NotifyPropertyChange,
        ISerializable
    {
        #region Class Initialization ******************************************

        /// <summary>
        /// Private, so instances come only from CreateDefault and the nested Activator.
        /// </summary>
        private Graphs() { }

        /// <summary>
        /// Stays null until LoadFromDatabase or CreateDefault runs.
        /// </summary>
        public static Graphs Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// The initializer is registered before FileName is set and the query runs. For each reader
        /// it adds the basic-type, common and math activators, then this project's activators, so
        /// the graph types stored in the file can be created.
        /// </summary>
        public static void LoadFromDatabase()
        {
            using (var source = new LorsaRa.Data.CompressedXmlDataSource(
                    writeFormat: LorsaRa.Data.CompressedXmlDataSource.WriteFormat.Rezip))
            {
                source.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(
                        reader.Version,
                        reader.Activators,
                        reader.XmlParsers);

                    LorsaRa.Common.Helper.AddXMLActivators(
                        reader.Version,
                        reader.Activators,
                        reader.XmlParsers);

                    LorsaRa.Math.Helper.AddXMLActivators(
                        reader.Version,
                        reader.Activators,
                        reader.XmlParsers);

                    CalreLor.Core.Helper.AddXmlActivators(source.Reader);
                });

                // The file read is <application folder>/Data/TemperatureCalculationGraphs.db.
                source.FileName = System.IO.Path.Combine(ApplicationInfo.Instance.Folder,"Data", "TemperatureCalculationGraphs.db");

                // FirstOrDefault yields null when the file holds no Graphs, and that null replaces
                // any Instance already set.
                Instance = source.Query<Graphs>().FirstOrDefault();
            }
        }
        /// <summary>
        /// Writes without compression to a path derived from the application folder, which is not
        /// the Data folder that LoadFromDatabase reads.
        /// </summary>
        public static void SaveToDatabase()
        {
            using (var source = new LorsaRa.Data.CompressedXmlDataSource(writeFormat: LorsaRa.Data.CompressedXmlDataSource.WriteFormat.NoCompression))
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(source.Writer);
                LorsaRa.Math.Helper.AddXMLSerializators(source.Writer);
                // With a base of C:/Work/App/bin/Debug/ (trailing slash), this resolves to
                // C:/Work/CalreLor.Core/Data. Without the trailing slash, the last segment is
                // dropped first and the result lands one level higher.
                var relativeUri = new Uri("../../../CalreLor.Core/Data", UriKind.Relative);
                Uri temp;
                // If the relative path cannot be combined with the base, this throws
                // InvalidOperationException. Constructing the absolute Uri itself throws if Folder
                // is not an absolute path.
                if (!Uri.TryCreate(new Uri(ApplicationInfo.Instance.Folder, UriKind.Absolute), relativeUri, out temp))
                {
                    throw new InvalidOperationException();
                }
                source.FileName = System.IO.Path.Combine(temp.LocalPath,"TemperatureCalculationGraphs.db");
                // Existing content is removed before storing, so the file holds at most one
                // Graphs. If Instance is null, the file is left empty.
                source.RemoveAll();
                if (!Instance.IsNull())
                {
                    source.Store(Instance);
                }
            }
            
        }

        /// <summary>
        /// Builds all six graphs on a local object and assigns Instance only at the end, so
        /// Instance never refers to a partly filled set. Ranges not passed here default to a
        /// minimum of 0.
        /// </summary>
        public static void CreateDefault()
        {
            var temp = new Graphs();
            {
                var graph = KConstantWithoutCoolingGraph.CreateForBigAe();
                graph.Page = graph.CreatePage(
                    maxXValue: 12.0,
                    maxYValue: 1.0);
                temp.KConstantWithoutCoolingGraph = graph;
            }
            {
                // Uses the same class as the large-Ae K graph and differs only in name and ranges.
                // Ae 0.05..1.30 maps onto 0..1, so Ae 0.675 sits at 0.5.
                var graph = KConstantWithoutCoolingGraph.CreateForSmallAe();
                graph.Page = graph.CreatePage(
                    maxXValue: 1.30,
                    maxYValue: 5.0,
                    minXValue: 0.05,
                    minYValue: 0.5);
                temp.KConstantWithoutCoolingForSmallAeGraph = graph;
            }
            {
                // This graph and the two C graphs without cooling are built with a public
                // constructor rather than a factory.
                var graph = new KConstantWithCoolingGraph();
                graph.Page = graph.CreatePage(
                    maxXValue: 700.00,
                    maxYValue: 0.38,
                    minYValue: 0.04);
                temp.KConstantWithCoolingGraph = graph;
            }
            {
                var graph = CConstantWithCoolingGraph.CreateForBigAe();
                graph.Page = graph.CreatePage(
                    maxXValue: 700.00,
                    maxYValue: 2.20,
                    minYValue: 1);
                temp.CConstantWithCoolingGraph = graph;
            }
            {
                var graph = new CConstantWithoutCoolingForSmallAeGraph();
                graph.Page = graph.CreatePage(
                    maxXValue: 2.80,
                    maxYValue: 1.280,
                    minYValue: 1);
                temp.CConstantWithoutCoolingForSmallAeGraph = graph;
            }
            {
                var graph = new CConstantWithoutCoolingForBigAeGraph();
                graph.Page = graph.CreatePage(
                    maxXValue: 13.00,
                    maxYValue: 1.70,
                    minXValue: 1.6,
                    minYValue: 1);
                temp.CConstantWithoutCoolingForBigAeGraph = graph;
            }
            Instance = temp;
        }

        #endregion
        #region Properties ****************************************************

        /// <summary>
        /// Each setter raises the change notification only when a different instance is assigned.
        /// The setters are private, so only this class and its nested Activator can assign graphs.
        /// </summary>
        private KConstantWithCoolingGraph _konstantWithCoolingGraph;
        public KConstantWithCoolingGraph KConstantWithCoolingGraph
        {
            get { return _konstantWithCoolingGraph; }
            private set 
            { 
                SetValue(
                    nameof(KConstantWithCoolingGraph), 
                    !ReferenceEquals(_konstantWithCoolingGraph, value), 
                    value, 
                    ref _konstantWithCoolingGraph); 
            }
        }

        private KConstantWithoutCoolingGraph _kConstantWithoutCoolingGraph;
        public KConstantWithoutCoolingGraph KConstantWithoutCoolingGraph
        {
            get { return _kConstantWithoutCoolingGraph; }
            private set
            {
                SetValue(
                    nameof(KConstantWithoutCoolingGraph),
                    !ReferenceEquals(_kConstantWithoutCoolingGraph, value),
                    value,
                    ref _kConstantWithoutCoolingGraph);
            }
        }

        private KConstantWithoutCoolingGraph _kConstantWithoutCoolingForSmallAeGraph;
        public KConstantWithoutCoolingGraph KConstantWithoutCoolingForSmallAeGraph
        {
            get { return _kConstantWithoutCoolingForSmallAeGraph; }
            private set
            {
                SetValue(
                    nameof(KConstantWithoutCoolingForSmallAeGraph),
                    !ReferenceEquals(_kConstantWithoutCoolingForSmallAeGraph, value),
                    value,
                    ref _kConstantWithoutCoolingForSmallAeGraph);
            }
        }

        private CConstantWithCoolingGraph _cConstantWithCoolingGraph;
        public CConstantWithCoolingGraph CConstantWithCoolingGraph
        {
            get { return _cConstantWithCoolingGraph; }
            private set 
            { 
                SetValue(
                    nameof(CConstantWithCoolingGraph), 
                    !ReferenceEquals(_cConstantWithCoolingGraph, value), 
                    value, 
                    ref _cConstantWithCoolingGraph); 
            }
        }
        private CConstantWithoutCoolingForSmallAeGraph _cConstantWithoutCoolingForSmallAeGraph;
        public CConstantWithoutCoolingForSmallAeGraph CConstantWithoutCoolingForSmallAeGraph
        {
            get { return _cConstantWithoutCoolingForSmallAeGraph; }
            private set
            {
                SetValue(
                    nameof(CConstantWithoutCoolingForSmallAeGraph),
                    !ReferenceEquals(_cConstantWithoutCoolingForSmallAeGraph, value),
                    value,
                    ref _cConstantWithoutCoolingForSmallAeGraph);
            }
        }
        private CConstantWithoutCoolingForBigAeGraph _cConstantWithoutCoolingForBigAeGraph;
        public CConstantWithoutCoolingForBigAeGraph CConstantWithoutCoolingForBigAeGraph
        {
            get { return _cConstantWithoutCoolingForBigAeGraph; }
            private set
            {
                SetValue(
                    nameof(CConstantWithoutCoolingForBigAeGraph),
                    !ReferenceEquals(_cConstantWithoutCoolingForBigAeGraph, value),
                    value,
                    ref _cConstantWithoutCoolingForBigAeGraph);
            }
        }

        /// <summary>
        /// These strings are used as dictionary keys on graph pages. Changing one would make
        /// GetXAxisFromPage and GetYAxisFromPage miss axes stored on pages built with the old
        /// value.
        /// </summary>
        public static readonly string AeAxisKey = "AeAxis";
        public static readonly string KAxisKey = "KAxis";
        public static readonly string KSplineKey = "KSpline";
        /// <summary>
        /// Its value equals its own name, "CoolingAreaSurface".
        /// </summary>
        public static readonly string CoolingAreaSurface = nameof(CoolingAreaSurface);
        public static readonly string FAxisKey = "FAxis";
        public static readonly string GAxisKey = "GAxis";
        public static readonly string CAxisKey = "CAxis";
        public static readonly string CSplineKey = "CSpline";
        
        #endregion
        #region ISerializable Members *****************************************

        /// <summary>
        /// CreateObject returns an empty Graphs, and FillProperties then assigns its graphs through
        /// the private setters.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members ******************************************

            public bool CanFillProperties
            {
                get { return true; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new Graphs();
            }

            /// <summary>
            /// item must be a Graphs, or the as-cast yields null and the first assignment throws.
            /// Each property is read by the same name Serialize writes, with null as the default,
            /// so a graph missing from the file leaves its property null. The small-Ae K graph is
            /// read as KConstantWithoutCoolingGraph.
            /// </summary>
            public void FillProperties(IDeserializationData data, object item)
            {
                (item as Graphs).KConstantWithoutCoolingGraph = data.GetPropertyValue<KConstantWithoutCoolingGraph>("KConstantWithoutCoolingGraph", null);
                (item as Graphs).KConstantWithoutCoolingForSmallAeGraph = data.GetPropertyValue<KConstantWithoutCoolingGraph>("KConstantWithoutCoolingForSmallAeGraph", null);
                (item as Graphs).KConstantWithCoolingGraph = data.GetPropertyValue<KConstantWithCoolingGraph>("KConstantWithCoolingGraph", null);
                (item as Graphs).CConstantWithCoolingGraph = data.GetPropertyValue<CConstantWithCoolingGraph>("CConstantWithCoolingGraph", null);
                (item as Graphs).CConstantWithoutCoolingForSmallAeGraph = data.GetPropertyValue<CConstantWithoutCoolingForSmallAeGraph>("CConstantWithoutCoolingForSmallAeGraph", null);
                (item as Graphs).CConstantWithoutCoolingForBigAeGraph = data.GetPropertyValue<CConstantWithoutCoolingForBigAeGraph>("CConstantWithoutCoolingForBigAeGraph", null);

            }

            #endregion
        }

        /// <summary>
        /// The names written here must match those read in FillProperties. Null graphs are passed
        /// as they are.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
            data.AddReferenceType(KConstantWithoutCoolingGraph, "KConstantWithoutCoolingGraph");
            data.AddReferenceType(KConstantWithoutCoolingForSmallAeGraph, "KConstantWithoutCoolingForSmallAeGraph");
            data.AddReferenceType(KConstantWithCoolingGraph, "KConstantWithCoolingGraph");
            data.AddReferenceType(CConstantWithCoolingGraph, "CConstantWithCoolingGraph");
            data.AddReferenceType(CConstantWithoutCoolingForSmallAeGraph, "CConstantWithoutCoolingForSmallAeGraph");
            data.AddReferenceType(CConstantWithoutCoolingForBigAeGraph, "CConstantWithoutCoolingForBigAeGraph");

        }

        #endregion
    }
}
