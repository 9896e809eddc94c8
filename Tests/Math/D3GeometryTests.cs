using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class D3GeometryTests
    {
        private static void AreEqual(Vector3 expected, Vector3 actual, double tolerance = 1e-9)
        {
            Assert.IsTrue(expected.Distance(actual) <= tolerance, $"Expected {expected}, got {actual}.");
        }

        [TestMethod]
        public void RayParameterCountWithForcedSplit()
        {
            // A ray is infinitely long, so no step count can be derived; the two ends are used.
            var ray = new Line(Vector3.Zero, Vector3.E1, true, LineTypes.Ray);
            Assert.AreEqual(2, ((IParametricCurve<Vector3>)ray).TCount(0.5, true));

            var segment = new Line(Vector3.Zero, new Vector3(10, 0, 0));
            Assert.AreEqual(5, ((IParametricCurve<Vector3>)segment).TCount(3, true));
        }

        [TestMethod]
        public void EllipseSectorSurfaceMeshCoversTheArcOnly()
        {
            // A quarter of a unit circle in the XY plane closed by its centre: the fan from the
            // centre covers the quarter's area, less the chords' cut-offs, and nothing beyond the
            // arc's ends.
            var sector = new Ellipse(new Size2(2, 2), GeometryWithBorderModes.All,
                new LorsaRa.Common.Containments.Interval<double>(0, true, System.Math.PI / 2, true)) { ArcMode = ArcModes.ClosedByCenter };
            var parameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(0.5), new UniformParametricSurfaceMesher(0.5));

            TriangleMesh mesh = sector.ToTriangles(parameters);

            double area = mesh.ChildrenIndexes.Sum(t =>
                (mesh.Points[t.Index2] - mesh.Points[t.Index1]).CrossProduct(mesh.Points[t.Index3] - mesh.Points[t.Index1]).Norm / 2);
            Assert.IsTrue(area <= System.Math.PI / 4 && area > System.Math.PI / 4 - 0.02, $"Area {area}.");
        }

        [TestMethod]
        public void ExtrudedBoxBoundsApplyOwnTransformationBeforeCallers()
        {
            // A 2 x 2 square extruded by 1 along z, turned by its own transformation so that z
            // points along x, then lifted by the caller's transformation by 5 along z.
            var solid = new ExtrudedGeometryVector(new Rectangle(2, 2), new Vector3(0, 0, 1));
            solid.Transformation = MatrixD3.Rotation(Vector3.E3, Vector3.E1);

            var min = Vector3.NaN;
            var max = Vector3.NaN;
            solid.GrowBoundingBox(ref min, ref max, MatrixD3.Translation(0, 0, 5));

            AreEqual(new Vector3(0, -1, 4), min);
            AreEqual(new Vector3(1, 1, 6), max);
        }

        [TestMethod]
        public void CuboidClosestPointsWithLeftFrontBottomOrigin()
        {
            // A 2 x 2 x 2 box whose origin is its left-front-bottom corner spans x 0..2, y 0..2, z -2..0.
            var box = new Cuboid(2) { OriginLocation = OriginLocation3D.LeftFrontBottom };

            AreEqual(new Vector3(2, 1, -1), box.ClosestPointToSurface(new Vector3(3, 1, -1)));
            AreEqual(new Vector3(0.5, 1, -1), box.ClosestPointToSurface(new Vector3(0.5, 1, -1)));
            AreEqual(new Vector3(2, 1, -1), box.ClosestPointTo(new Vector3(3, 1, -1)));
        }

        [TestMethod]
        public void CuboidClosestPointToMovesOnlyTheNearestFacesCoordinate()
        {
            var box = new Cuboid(2);

            AreEqual(new Vector3(1, 0, 0), box.ClosestPointTo(new Vector3(0.9, 0, 0)));
            AreEqual(new Vector3(0.5, 1, 0.2), box.ClosestPointTo(new Vector3(0.5, 3, 0.2)));
            AreEqual(new Vector3(0.2, 0.1, -1), box.ClosestPointTo(new Vector3(0.2, 0.1, -0.7)));
        }

        [TestMethod]
        public void RectangleOutlineClosestPointsLieOnTheNearestEdge()
        {
            // Outline of a centred 4 x 2 rectangle in the XY plane: the point moves onto the nearest edge.
            var border = new Rectangle(4, 2, OriginLocation.Center, GeometryWithBorderModes.Border);
            AreEqual(new Vector3(0, 1, 0), border.ClosestPointTo(new Vector3(0, 5, 0)));
            AreEqual(new Vector3(2, 0, 0), border.ClosestPointTo(new Vector3(1.9, 0, 0)));
            AreEqual(new Vector3(0, -1, 0), border.ClosestPointTo(new Vector3(0, -0.9, 0)));
        }

        [TestMethod]
        public void SphereClosestPointToInnerPointIsOnItsSurface()
        {
            // ClosestPointTo gives the surface point; ClosestPointToSurface, as for a box, keeps an inner point.
            var sphere = new Ellipsoid(2);

            AreEqual(new Vector3(0, 1, 0), sphere.ClosestPointTo(new Vector3(0, 0.5, 0)));
            AreEqual(new Vector3(0, 0.5, 0), sphere.ClosestPointToSurface(new Vector3(0, 0.5, 0)));
        }
    }
}
