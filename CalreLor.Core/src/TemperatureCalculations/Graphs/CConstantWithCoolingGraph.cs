/*
 * Defines the graph that maps a cooling surface area to a C constant for large Ae. CreatePage
 * builds a page with two linear axes, each mapping its [min, max] range onto 0..1, plus an empty
 * spline set. GetXAxisFromPage and GetYAxisFromPage read those axes back using the same keys that
 * CreatePage used. Evaluate puts the page's axes and spline set into a function of area and
 * converts the input between square metres and the x-axis quality. The nested Activator creates an
 * empty instance for deserialization.
 */
using System;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;
using LorsaRa.Math.Functions;
using static LorsaRa.Common.Qualities.SI.Derived;

namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public class CConstantWithCoolingGraph : GraphBase
    {
        #region Class Initialization ******************************************

        /// <summary>
        /// Parameterless and private, so the nested Activator is its only caller shown here; no
        /// name or quality is set.
        /// </summary>
        private CConstantWithCoolingGraph()
        {

        }
        /// <summary>
        /// Passes square centimetres to the base, unlike the K graph without cooling, which passes
        /// square metres.
        /// </summary>
        private CConstantWithCoolingGraph(String name) : base(name, LorsaRa.Common.Qualities.SI.Derived.SquareCentiMeter, null)
        {

        }

        /// <summary>
        /// The name is the "ConstantC_Name" resource followed by " Ae &gt; 1.25". The threshold
        /// appears only in this text; nothing here checks Ae.
        /// </summary>
        public static CConstantWithCoolingGraph CreateForBigAe()
        {
            return new CConstantWithCoolingGraph(
                    name: $"{ResourceValue<string>.GetValue("ConstantC_Name")} Ae > 1.25");
        }


        #endregion
        #region Properties ****************************************************

        /// <summary>
        /// f is the curve parameter handed to the spline-set function. The first converter turns
        /// the square-metre input into the x-axis quality, and the second converts back, so callers
        /// pass areaOfCoolingSurface in square metres; y values pass through unchanged.
        /// </summary>
        public double Evaluate(double f, double areaOfCoolingSurface)
        {
            var splines = SplineSetsWithAxes.Function(
                            XAxis,
                            YAxis,
                            SplineSetInterpolation,
                            f,
                            value => value.Convert(SquareMeter, XAxisQuality),
                            value => value.Convert(XAxisQuality, SquareMeter),
                            value => value);

            return splines.Evaluate(areaOfCoolingSurface);
        }



        public override string XAxisName
        {
            get { return ResourceValue<string>.GetValue("CoolingAreaSurface_Name"); }
        }

        public override string YAxisName
        {
            get { return ResourceValue<string>.GetValue("ConstantC_Name"); }
        }

        #endregion
        #region Methods *******************************************************

        /// <summary>
        /// Each axis is a two-point linear spline from its range onto 0..1. With the defaults used
        /// for this graph (x 0..700, y 1..2.20), an area of 350 maps to 0.5 and C = 1.6 maps to
        /// 0.5.
        /// </summary>
        public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
        {

            var splines = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
                YRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true)
            };
            splines.XAxes[Graphs.CoolingAreaSurface] = new Axis(
                    range: new Interval<double>(from: minXValue, includedFrom: true, to: maxXValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minXValue, 0.00),
                            new Vector2(maxXValue, 1.00)
                        }));

            // The y axis is stored under KAxisKey even though this graph holds a C constant;
            // GetYAxisFromPage must use the same key.
            splines.YAxes[Graphs.KAxisKey] = new Axis(
                    range: new Interval<double>(from: minYValue, includedFrom: true, to: maxYValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minYValue, 0.00),
                            new Vector2(maxYValue, 1.00)
                        }));

            // The spline set starts with no items, so the page carries no curve when it is
            // created.
            splines.SplineSets[Graphs.KSplineKey] = new SplineSetInterpolation(new SplineSetItem[]
            {
                            });

            var res = new SplineSetsWithAxesPage(splines)
            {
                XRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
                YRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
            };

            return res;
        }

        /// <summary>
        /// Must use the same key as CreatePage, or the lookup on a page built there fails.
        /// </summary>
        protected override LorsaRa.Math.Axis GetYAxisFromPage()
        {
            return Page.SingleItem.YAxes[Graphs.KAxisKey];
        }

        protected override LorsaRa.Math.Axis GetXAxisFromPage()
        {
            return Page.SingleItem.XAxes[Graphs.CoolingAreaSurface];
        }

        #endregion
        #region ISerializable Members *****************************************

        public class Activator : GraphBase.Activator
        {
            #region GraphBase.Activator Members **********************************

            /// <summary>
            /// Returns a blank graph through the private constructor; no name, quality or page is
            /// set here.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new CConstantWithCoolingGraph();
            }

            #endregion
        }

        #endregion
    }
}
