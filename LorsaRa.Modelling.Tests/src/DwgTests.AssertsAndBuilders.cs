/*
 * Provides shared helpers for the DWG tests: a scene view mode built from the fixture's mesh
 * parameters, per-axis assertions for points and vectors, and a sample hatch. The hatch boundary
 * is made of two cubic spline edges, and the whole hatch is translated before it is returned.
 */
using System.Collections.Generic;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Primitives;
using LorsaRa.Math.Trigonometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Primitives;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.IO.WWCAD;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Base;
using WW.Cad.Drawing;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Math;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        private SceneViewMode<Vector3> CreateViewModel()
        {
            // Surfaces are drawn solid and curves black at width 1.0. Both materials use the same
            // _meshParameters field.
            return new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(
                    SurfaceModes.Solid,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(
                        1.0,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                    new TextMaterial<Vector3>());
        }

        private static void AssertEqual(
            Point3D expected,
            Point3D actual,
            double tolerance)
        {
            // Each axis is checked on its own, so this limits every coordinate difference rather
            // than the distance. With tolerance 0.1, offsets of 0.09 on all three axes pass even
            // though the distance is about 0.156.
            Assert.AreEqual(expected.X, actual.X, tolerance);
            Assert.AreEqual(expected.Y, actual.Y, tolerance);
            Assert.AreEqual(expected.Z, actual.Z, tolerance);
        }

        private static void AssertEqual(
            Vector3D expected,
            Vector3D actual,
            double tolerance)
        {
            // This uses the same per-component check as the point overload.
            Assert.AreEqual(expected.X, actual.X, tolerance);
            Assert.AreEqual(expected.Y, actual.Y, tolerance);
            Assert.AreEqual(expected.Z, actual.Z, tolerance);
        }

        private static DxfHatch CreateDxfHatch()
        {
            var hatch = new DxfHatch();
            var path = new DxfHatch.BoundaryPath();
            var edge = new DxfHatch.BoundaryPath.SplineEdge
            {
                Degree = 3
            };

            // The upper edge runs from (-1, 0) to (1, 0) with its inner control points at y = 2.
            // The lower edge mirrors it at y = -2 and returns to (-1, 0), so the two control
            // polygons meet at both ends.
            edge.ControlPoints.Add(new Point2D(-1.0, 0.0));
            edge.ControlPoints.Add(new Point2D(-1.0, 2.0));
            edge.ControlPoints.Add(new Point2D(1.0, 2.0));
            edge.ControlPoints.Add(new Point2D(1.0, 0.0));
            // The knots come from the library default for degree 3 with four control points.
            edge.Knots.AddRange(BSplineD.CreateDefaultKnotValues(edge.Degree, 4, false));
            path.Edges.Add(edge);

            // Reusing the variable is fine because the first edge is already in path.Edges.
            edge = new DxfHatch.BoundaryPath.SplineEdge
            {
                Degree = 3
            };

            edge.ControlPoints.Add(new Point2D(1.0, 0.0));
            edge.ControlPoints.Add(new Point2D(1.0, -2.0));
            edge.ControlPoints.Add(new Point2D(-1.0, -2.0));
            edge.ControlPoints.Add(new Point2D(-1.0, 0.0));
            edge.Knots.AddRange(BSplineD.CreateDefaultKnotValues(edge.Degree, 4, false));
            path.Edges.Add(edge);
            hatch.BoundaryPaths.Add(path);

            ((DxfEntity)hatch).TransformMe(new TransformConfig(), Dwg.ToMatrix4D(MatrixD3.Translation(1.0, 2.0, 3.0)));

            // The hatch is returned already moved by (1, 2, 3) from the coordinates written above.
            return hatch;
        }
    }
}
