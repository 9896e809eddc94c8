/*
 * Defines the graph that maps Ae to a K constant. Two instances of the class are distinguished
 * only by their names, one for Ae up to 1.25 and one above. CreatePage builds linear axes, keyed
 * by AeAxisKey and KAxisKey, that map each range onto 0..1, plus an empty spline set. The
 * GetAxisFromPage overrides read those axes back with the same keys. Evaluate reads the curve at a
 * fixed parameter of 1 with no unit conversion, and the nested Activator creates a blank instance
 * for deserialization.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Math;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;

namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public class KConstantWithoutCoolingGraph : GraphBase
    {
        #region Class Initialization ******************************************

        /// <summary>
        /// Private and parameterless, so the nested Activator is its only caller shown here.
        /// </summary>
        private KConstantWithoutCoolingGraph()
        {

        }
        /// <summary>
        /// Passes square metres to the base, whereas the C graph passes square centimetres.
        /// </summary>
        private KConstantWithoutCoolingGraph(String name) : base(name, LorsaRa.Common.Qualities.SI.Derived.SquareMeter, null)
        {

        }

        /// <summary>
        /// The parameter is fixed at 1 and all three converters are identities, so ae is taken
        /// as-is and the K value is returned unconverted.
        /// </summary>
        public double Evaluate(double ae)
        {
            var splines = SplineSetsWithAxes.Function(
                            XAxis,
                            YAxis,
                            SplineSetInterpolation,
                            1,
                            value => value,
                            value => value,
                            value => value);

            return splines.Evaluate(ae);

            #endregion

        }

        public override string XAxisName
        {
            get { return ResourceValue<string>.GetValue("Ae_Name"); }
        }

        public override string YAxisName
        {
            get { return ResourceValue<string>.GetValue("ConstantK_Name"); }
        }


        #region New Methods

        /// <summary>
        /// Both factories build the same class and differ only in name. Evaluate does not check the
        /// 1.25 threshold, so the caller must choose the matching graph.
        /// </summary>
        public static KConstantWithoutCoolingGraph CreateForSmallAe()
        {
            return new KConstantWithoutCoolingGraph(
                    name: $"{ResourceValue<string>.GetValue("ConstantK_Name")} Ae <= 1.25");
        }
        public static KConstantWithoutCoolingGraph CreateForBigAe()
        {
            return new KConstantWithoutCoolingGraph(
                    name: $"{ResourceValue<string>.GetValue("ConstantK_Name")} Ae > 1.25");
        }




        #endregion

        /// <summary>
        /// With the large-Ae defaults (x 0..12, y 0..1), Ae 3 maps to 0.25 and the y mapping is the
        /// identity. For the small-Ae graph, the lower bounds 0.05 and 0.5 shift the start of each
        /// axis.
        /// </summary>
        public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
        {

            var splines = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true),
                YRange = new Interval<double>(from: 0, includedFrom: true, to: 1, includedTo: true)
            };
            splines.XAxes[Graphs.AeAxisKey] = new Axis(
                    range: new Interval<double>(from: minXValue, includedFrom: true, to: maxXValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minXValue, 0.00),
                            new Vector2(maxXValue, 1.00)
                        }));

            splines.YAxes[Graphs.KAxisKey] = new Axis(
                    range: new Interval<double>(from: minYValue, includedFrom: true, to: maxYValue, includedTo: true),
                    axisFunction: new LinearSplineInterpolation(
                        new Vector2[]
                        {
                            new Vector2(minYValue, 0.00),
                            new Vector2(maxYValue, 1.00)
                        }));

            // The spline set is created with no items.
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
        /// Must use the key that CreatePage used, or the lookup fails.
        /// </summary>
        protected override Axis GetYAxisFromPage()
        {
            return Page.SingleItem.YAxes[Graphs.KAxisKey];
        }

        protected override Axis GetXAxisFromPage()
        {
            return Page.SingleItem.XAxes[Graphs.AeAxisKey];
        }

        public class Activator : GraphBase.Activator
        {
            #region GraphBase.Activator Members **********************************

            /// <summary>
            /// Returns a blank graph; no name or page is set here.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new KConstantWithoutCoolingGraph();
            }

            #endregion
        }
    }
}
