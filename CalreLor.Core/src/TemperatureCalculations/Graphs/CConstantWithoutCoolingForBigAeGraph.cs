/*
 * Describes a curve graph whose value is read from a family of splines at a chosen
 * cabinetPlacementRatio and then at f. Both axes are mapped onto a page normalized to 0 to 1.
 * CreatePage builds the empty page with one spline set, and the two axis getters find those axes
 * again through the same keys so GraphBase can cache them. Evaluate combines the cached axes with
 * the page's first spline set. The nested Activator supplies a bare instance that
 * GraphBase.Activator then fills from stored data.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using System;


namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public class CConstantWithoutCoolingForBigAeGraph
        : GraphBase
    {
        public CConstantWithoutCoolingForBigAeGraph()
            : base(string.Format("{0} Ae > 1.25", ResourceValue<string>.GetValue("ConstantC_Name")), null, null) { }

        /// <summary>
        /// Builds the function for the curve selected by cabinetPlacementRatio from the cached axes
        /// and the page's first spline set, passing identity transforms, then evaluates it at f.
        /// The page must already be set, since the axes and splines are read from it.
        /// </summary>
        public double Evaluate(double cabinetPlacementRatio, double f)
        {
            return SplineSetsWithAxes.Function(XAxis, YAxis, SplineSetInterpolation, cabinetPlacementRatio, v => v, v => v, v => v)
                .Evaluate(f);
        }

        public override string XAxisName => "f";
        public override string YAxisName => ResourceValue<string>.GetValue("ConstantC_Name");

        public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
        {
            PlacedSplineSetsWithAxes graph = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(0d, true, 1d, true, false),
                YRange = new Interval<double>(0d, true, 1d, true, false)
            };

            graph.XAxes[Graphs.FAxisKey] = new Axis(new LinearSplineInterpolation(new Vector2(minXValue, 0), new Vector2(maxXValue, 1)), new Interval<double>(minXValue, true, maxXValue, true, false));
            graph.YAxes[Graphs.CAxisKey] = new Axis(new LinearSplineInterpolation(new Vector2(minYValue, 0), new Vector2(maxYValue, 1)), new Interval<double>(minYValue, true, maxYValue, true, false));

            graph.SplineSets[Graphs.KSplineKey] = new SplineSetInterpolation();

            SplineSetsWithAxesPage page = new SplineSetsWithAxesPage(graph);
            page.XRange = new Interval<double>(0d, true, 1d, true, false);
            page.YRange = new Interval<double>(0d, true, 1d, true, false);

            return page;
        }

        protected override LorsaRa.Math.Axis GetYAxisFromPage()
        {
            return Page.SingleItem.YAxes[Graphs.CAxisKey];
        }

        protected override LorsaRa.Math.Axis GetXAxisFromPage()
        {
            return Page.SingleItem.XAxes[Graphs.FAxisKey];
        }

        public class Activator : GraphBase.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CConstantWithoutCoolingForBigAeGraph();
            }
        }
    }
}
