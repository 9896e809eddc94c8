/*
 * Describes a single-parameter curve graph that maps g to the constant, reading one spline set on
 * a page normalized to 0 to 1 on both axes. CreatePage builds the empty page, and GetXAxisFromPage
 * and GetYAxisFromPage look the axes up again under the same keys. Evaluate feeds the cached axes
 * and the first spline set into a function that is evaluated at g. The nested Activator gives
 * GraphBase.Activator a fresh instance to fill from stored data.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Functions.Interpolations;
using System;

namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public class CConstantWithoutCoolingForSmallAeGraph
        : GraphBase
    {
        public CConstantWithoutCoolingForSmallAeGraph()
            : base(string.Format("{0} Ae <= 1.25", ResourceValue<string>.GetValue("ConstantC_Name")), null, null) { }

        public double Evaluate(double g)
        {
            // The curve-selecting argument is fixed at 1 instead of being passed in, so only g
            // varies between calls.
            return
                SplineSetsWithAxes.Function(XAxis, YAxis, SplineSetInterpolation, 1d, v => v, v => v, v => v)
                .Evaluate(g);
        }

        public override string XAxisName { get { return "g"; } }
        public override string YAxisName { get { return ResourceValue<string>.GetValue("ConstantC_Name"); } }

        public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
        {
            PlacedSplineSetsWithAxes graph = new PlacedSplineSetsWithAxes
            {
                XRange = new LorsaRa.Common.Containments.Interval<double>(0d, true, 1d, true, false),
                YRange = new LorsaRa.Common.Containments.Interval<double>(0d, true, 1d, true, false)
            };

            // Each axis maps its value range linearly onto the page's 0 to 1 span: with minXValue
            // 0 and maxXValue 4, g = 2 lands at 0.5, and the Y axis works the same way with its
            // own bounds.
            graph.XAxes[Graphs.GAxisKey] = new LorsaRa.Math.Axis(
                new LinearSplineInterpolation(
                        new LorsaRa.Math.LinearAlgebra.Vector2(minXValue, 0),
                        new LorsaRa.Math.LinearAlgebra.Vector2(maxXValue, 1)),
                new LorsaRa.Common.Containments.Interval<double>(minXValue, true, maxXValue, true, false));

            graph.YAxes[Graphs.CAxisKey] = new LorsaRa.Math.Axis(
                new LinearSplineInterpolation(
                        new LorsaRa.Math.LinearAlgebra.Vector2(minYValue, 0),
                        new LorsaRa.Math.LinearAlgebra.Vector2(maxYValue, 1)),
                new LorsaRa.Common.Containments.Interval<double>(minYValue, true, maxYValue, true, false));

            // The key is not used when reading back, because SplineSetInterpolation takes the
            // first spline set on the page, so this entry is the one Evaluate uses.
            graph.SplineSets[Graphs.CSplineKey] = new SplineSetInterpolation();

            SplineSetsWithAxesPage page = new SplineSetsWithAxesPage(graph);
            page.XRange = new LorsaRa.Common.Containments.Interval<double>(0d, true, 1d, true, false);
            page.YRange = new LorsaRa.Common.Containments.Interval<double>(0d, true, 1d, true, false);

            return page;
        }

        protected override LorsaRa.Math.Axis GetYAxisFromPage()
        {
            return Page.SingleItem.YAxes[Graphs.CAxisKey];
        }

        protected override LorsaRa.Math.Axis GetXAxisFromPage()
        {
            return Page.SingleItem.XAxes[Graphs.GAxisKey];
        }

        public class Activator : GraphBase.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CConstantWithoutCoolingForSmallAeGraph();
            }
        }
    }
}
