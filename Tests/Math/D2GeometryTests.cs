/*
 * Unit tests for two-dimensional geometry: ellipse texture mapping and sector meshing, copying and
 * editing polyline meshes, plane transformation, and closest points and line intersections of
 * rectangles. Each test builds one shape, calls one operation and compares the result with values
 * worked out by hand. Vectors go through the local AreEqual, and the tests share no state.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class D2GeometryTests
    {
        /// <summary>
        /// Compares by Euclidean distance rather than per coordinate, so one tolerance bounds the
        /// whole error of a point.
        /// </summary>
        private static void AreEqual(Vector2 expected, Vector2 actual, double tolerance = 1e-12)
        {
            Assert.IsTrue(expected.Distance(actual) <= tolerance, $"Expected {expected}, got {actual}.");
        }

        [TestMethod]
        public void EllipseTextureCoordinatesFollowTheSampledPositions()
        {
            // A 4 x 2 ellipse: u = 0 on the outline is its right end, u = π/2 its top.
            var surface = (IParametricSurface<Vector2>)new Ellipse(4, 2);

            // Both samples use v = 1, the outline. The two u values are a quarter turn apart, so
            // the expected pairs fix the mapping at two separate points.
            AreEqual(new Vector2(1, -0.5), surface.TextureCoordinate(new Vector2(0, 1)));
            AreEqual(new Vector2(0.5, -1), surface.TextureCoordinate(new Vector2(System.Math.PI / 2, 1)));
        }

        [TestMethod]
        public void EllipseSectorSurfaceMeshCoversTheArcOnly()
        {
            // A quarter of a unit circle closed by its centre: the fan from the centre covers the
            // quarter's area, less the chords' cut-offs, and nothing beyond the arc's ends.
            var sector = new Ellipse(new Size2(2, 2), GeometryWithBorderModes.All,
                new LorsaRa.Common.Containments.Interval<double>(0, true, System.Math.PI / 2, true), ArcModes.ClosedByCenter);
            // Both meshers take a step of 0.5. A finer step only shrinks the gap below π/4 that
            // the area check allows.
            var parameters = new SurfaceMeshParameters<Vector2>(new UniformParametricCurveMesher(0.5), new UniformParametricSurfaceMesher(0.5));

            TriangleMesh mesh = sector.ToTriangles(parameters);

            // Sums the triangle areas of the fan, so the total can be compared with the quarter
            // circle's area.
            double area = mesh.ChildrenIndexes.Sum(t =>
            {
                Vector2 a = mesh.Points[t.Index1], b = mesh.Points[t.Index2], c = mesh.Points[t.Index3];
                // Half the absolute cross product of two edges is the triangle's area whatever its
                // winding, so no triangle counts as negative.
                return System.Math.Abs((b.X1 - a.X1) * (c.X2 - a.X2) - (c.X1 - a.X1) * (b.X2 - a.X2)) / 2;
            });
            // Chords lie inside a convex arc, so a correct fan stays at or below π/4. Any part of
            // the ellipse beyond the arc's ends would push it over. For example, five equal chords
            // give 5·sin(π/10)/2 ≈ 0.773, inside the allowed 0.02.
            Assert.IsTrue(area <= System.Math.PI / 4 && area > System.Math.PI / 4 - 0.02, $"Area {area}.");
        }

        [TestMethod]
        public void PolylineMeshToPolylinesWithoutParametersCopiesTheMesh()
        {
            var source = new PolylineMesh(new List<Vector2> { Vector2.Zero, new Vector2(1, 0), new Vector2(1, 1) }, new IndexPolyline(0, 1, 2));

            // The cast fixes which overload a bare null binds to.
            var copy = source.ToPolylines((ICurveMeshParameters<Vector2>)null);

            CollectionAssert.AreEqual(source.Points.ToList(), copy.Points.ToList());
            Assert.AreEqual(1, copy.ChildrenIndexes.Count);
            CollectionAssert.AreEqual(new[] { 0, 1, 2 }, copy.ChildrenIndexes[0].Data.ToList());
            // The copy holds its own index polyline object, not the source's instance.
            Assert.AreNotSame(source.ChildrenIndexes[0], copy.ChildrenIndexes[0]);
        }

        [TestMethod]
        public void PolylineMeshBuiltFromIndexArgumentsRemovesAChild()
        {
            // Two children are passed as separate arguments. Removing index 0 must leave only the
            // (1, 2) polyline, which Single also checks.
            var mesh = new PolylineMesh(new List<Vector2> { Vector2.Zero, new Vector2(1, 0), new Vector2(1, 1) }, new IndexPolyline(0, 1), new IndexPolyline(1, 2));

            mesh.RemoveChild(0);

            CollectionAssert.AreEqual(new[] { 1, 2 }, mesh.ChildrenIndexes.Single().Data.ToList());
        }

        [TestMethod]
        public void PlaneTransformsAsItsIsTransformableReports()
        {
            var plane = new Plane();
            Assert.IsTrue(plane.IsTransformable);

            plane.Transform(MatrixD2.Translation(new Vector2(1, 2)));

            // The query point is expected back unchanged after the shift, as it was before. The
            // test thus mainly shows that Transform goes through when IsTransformable reports
            // true.
            AreEqual(new Vector2(3, 4), plane.ClosestPointTo(new Vector2(3, 4)));
        }

        [TestMethod]
        public void RectangleClosestPointsWithLeftBottomOrigin()
        {
            // Filled 4 x 2 rectangle whose origin is its left-bottom corner, so it spans (0,0)-(4,2).
            var filled = new Rectangle(4, 2, OriginLocation.LeftBottom);
            // (5, 1) lies right of the x = 4 edge and is clamped onto it. The inner point (1, 0.5)
            // stays, since the rectangle is filled.
            AreEqual(new Vector2(4, 1), filled.ClosestPointTo(new Vector2(5, 1)));
            AreEqual(new Vector2(1, 0.5), filled.ClosestPointTo(new Vector2(1, 0.5)));
        }

        [TestMethod]
        public void RectangleLineIntersectionsCarryTheirEdgesNormals()
        {
            // A horizontal line through a filled, centred 4 x 2 rectangle crosses its right and left edges.
            var buffer = new List<PointIntersection<Vector2>>();
            // Both points lie on y = 0, so the line meets the centred rectangle at x = ±2. The
            // tolerance 1e-9 is passed to the intersection search.
            new Rectangle(4, 2).CreateIntersectable(null).IntersectionPoints(buffer, new Vector2(-5, 0), new Vector2(10, 0), LineTypes.Line, 1e-9);

            Assert.AreEqual(2, buffer.Count);
            // The test fixes the order, right edge first, with each normal pointing outward from
            // its edge.
            AreEqual(new Vector2(2, 0), buffer[0].Point);
            AreEqual(Vector2.E1, buffer[0].Normal);
            AreEqual(new Vector2(-2, 0), buffer[1].Point);
            AreEqual(Vector2.E1Negated, buffer[1].Normal);
        }

        [TestMethod]
        public void RectangleOutlineClosestPointsLieOnTheNearestEdge()
        {
            // Outline of a centred 4 x 2 rectangle: the point moves onto the nearest edge.
            var border = new Rectangle(4, 2, OriginLocation.Center, GeometryWithBorderModes.Border);
            AreEqual(new Vector2(0, 1), border.ClosestPointTo(new Vector2(0, 5)));
            // The rectangle is an outline, so inner points move too. (1.9, 0) is 0.1 from the
            // right edge but 1 from the top, so it goes to (2, 0). Likewise (0, -0.9) goes to the
            // bottom edge.
            AreEqual(new Vector2(2, 0), border.ClosestPointTo(new Vector2(1.9, 0)));
            AreEqual(new Vector2(0, -1), border.ClosestPointTo(new Vector2(0, -0.9)));
        }
    }
}
