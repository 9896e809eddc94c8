/*
 * Reads constant K off a digitized chart. CreatePage builds a page whose X and Y axes each map a
 * value range linearly onto 0..1, and registers an empty spline set under KSplineKey.
 * GetXAxisFromPage and GetYAxisFromPage fetch those axes back from the page's single item by the
 * same keys. Evaluate combines XAxis, YAxis and SplineSetInterpolation from the base class into a
 * function of area for one ae value. Activator recreates an instance through the parameterless
 * constructor.
 */
using System;
using System.Text;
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
    /// <summary>
    /// Chart of constant K against area, with one curve per Ae value.
    /// </summary>
    public class KConstantWithCoolingGraph:GraphBase
    {
        #region Class Initialization ******************************************

        /// <summary>
        /// Public, so Activator and CreateDefault both use this single constructor. The X unit is
        /// square centimetres.
        /// </summary>
        public KConstantWithCoolingGraph():base($"{ResourceValue<string>.GetValue("ConstantK_Name")} Ae > 1.25", LorsaRa.Common.Qualities.SI.Derived.SquareCentiMeter, null)
        {
            
        }

        #endregion
        #region Properties ****************************************************

        /// <summary>
        /// ae selects the curve. The ventilation area is given in square metres and converted to
        /// the X axis unit before the chart is read.
        /// </summary>
        public double Evaluate(double ae, double areaOfVentilationOpenings)
        {
            // The first lambda converts square metres to the X unit and the second converts back,
            // so 1 square metre is looked up as 10,000 square centimetres. The third lambda leaves
            // Y untouched, so K comes back in the chart's own Y scale.
            var splines = SplineSetsWithAxes.Function(
                            XAxis,
                            YAxis,
                            SplineSetInterpolation,
                            ae,
                            value => value.Convert(SquareMeter, XAxisQuality),
                            value => value.Convert(XAxisQuality, SquareMeter),
                            value => value);

            // The caller passes square metres here, because the conversion lambdas above already
            // handle the change to square centimetres.
            return splines.Evaluate(areaOfVentilationOpenings);

        #endregion

        }

        /// <summary>
        /// The label reuses the cooling surface resource, the same one the C chart uses for its X
        /// axis.
        /// </summary>
        public override string XAxisName
        {
            get { return ResourceValue<string>.GetValue("CoolingAreaSurface_Name"); }
        }

        public override string YAxisName
        {
            // Uses the same resource string as the name prefix in the constructor.
            get { return ResourceValue<string>.GetValue("ConstantK_Name"); }
        }

        #region Methods *******************************************************

        /// <summary>
        /// Both axes map their range linearly onto 0..1. For example, with minY 0.04 and maxY 0.38,
        /// a value of 0.21 lands at 0.5.
        /// </summary>
        public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
        {

            var splines = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
                YRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true)
            };
            // Stored under CoolingAreaSurface, and GetXAxisFromPage reads that key back, so the
            // two must change together.
            splines.XAxes[Graphs.CoolingAreaSurface] = new Axis(
                    range: new Interval<double>(from: minXValue, includedFrom: true, to: maxXValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minXValue, 0.00),
                            new Vector2(maxXValue, 1.00)
                        }));

            // Both range ends are included, so a value equal to maxYValue maps to exactly 1 on the
            // page.
            splines.YAxes[Graphs.KAxisKey] = new Axis(
                    range: new Interval<double>(from: minYValue, includedFrom: true, to: maxYValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minYValue, 0.00),
                            new Vector2(maxYValue, 1.00)
                        }));

            // The spline set starts with no curves. Curves are not added here.
            splines.SplineSets[Graphs.KSplineKey] = new SplineSetInterpolation(new SplineSetItem[]
            {
                            });

            // The page covers the same 0..1 square as the placed spline sets, so placed
            // coordinates land directly on it.
            var res = new SplineSetsWithAxesPage(splines)
            {
                XRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
                YRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
            };

            return res;
        }

        /// <summary>
        /// The key must match the one used in CreatePage.
        /// </summary>
        protected override Axis GetYAxisFromPage()
        {
            return Page.SingleItem.YAxes[Graphs.KAxisKey];
        }

        protected override Axis GetXAxisFromPage()
        {
            // Must use the same key as the XAxes entry in CreatePage, or the lookup fails.
            return Page.SingleItem.XAxes[Graphs.CoolingAreaSurface];
        }

        #endregion
        #region ISerializable Members *****************************************

        public class Activator : GraphBase.Activator
        {
            #region GraphBase.Activator Members **********************************

            public override object CreateObject(IDeserializationData data)
            {
                // The data argument is not read here. The instance gets the constructor's fixed
                // name and square centimetre X unit.
                return new KConstantWithCoolingGraph();
            }

            #endregion
        }

        #endregion
    }
}
