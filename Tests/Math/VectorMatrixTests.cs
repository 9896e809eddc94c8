/*
 * Checks vector products, 3D and 2D matrix transforms, and 2D geometry helpers against values
 * worked out by hand. Vectors are compared by their distance within a tolerance through the two
 * AreEqual overloads, and 3D matrices entry by entry through IsNear.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class VectorMatrixTests
    {
        /// <summary>
        /// Compares by the distance between the vectors rather than per component, so one tolerance
        /// bounds the whole error.
        /// </summary>
        private static void AreEqual(Vector3 expected, Vector3 actual, double tolerance = 1e-12)
        {
            Assert.IsTrue(expected.Distance(actual) <= tolerance, $"Expected {expected}, got {actual}.");
        }

        private static void AreEqual(Vector2 expected, Vector2 actual, double tolerance = 1e-12)
        {
            Assert.IsTrue(expected.Distance(actual) <= tolerance, $"Expected {expected}, got {actual}.");
        }

        [TestMethod]
        public void VectorProducts()
        {
            // Right-handed: E1 × E2 = E3, and the product is perpendicular to both factors.
            AreEqual(Vector3.E3, Vector3.E1.CrossProduct(Vector3.E2));
            AreEqual(Vector3.E1, Vector3.E2.CrossProduct(Vector3.E3));
            AreEqual(Vector3.E3Negated, Vector3.E2.CrossProduct(Vector3.E1));
            var a = new Vector3(1, 2, 3);
            var b = new Vector3(-4, 0.5, 2);
            // Here c = (2·2 − 3·0.5, 3·(−4) − 1·2, 1·0.5 − 2·(−4)) = (2.5, −14, 8.5).
            var c = a.CrossProduct(b);
            Assert.AreEqual(0, c.DotProduct(a), 1e-12);
            Assert.AreEqual(0, c.DotProduct(b), 1e-12);
            Assert.AreEqual(-4 + 1 + 6, a.DotProduct(b), 1e-12);
            Assert.AreEqual(System.Math.Sqrt(14), a.Norm, 1e-12);
            Assert.AreEqual(1, a.Normalized.Norm, 1e-12);
            AreEqual(new Vector3(-3, 2.5, 5), a + b);
            AreEqual(new Vector3(2, 4, 6), 2 * a);
            // So (1, 2) becomes (−2, 1), a counterclockwise quarter turn.
            AreEqual(new Vector2(-2, 1), new Vector2(1, 2).Perpendicular);
            Assert.AreEqual(0, a.DotProduct(a.Perpendicular), 1e-12);
        }

        [TestMethod]
        public void MatrixD3RotationAndInverse()
        {
            // A positive quarter turn about E3 takes E1 to E2 (row vectors: p·M).
            var rotation = MatrixD3.Rotation(Vector3.E3, System.Math.PI / 2);
            AreEqual(Vector3.E2, rotation.TransformVector(Vector3.E1));

            // Rotation keeps each point's distance to the point it turns about, here (1, 2, 3);
            // the translation then carries that point to (6, 1, 5), so q is as far from (6, 1, 5)
            // as p was from (1, 2, 3).
            var m = MatrixD3.Rotation(new Vector3(1, 1, 0), 0.7, new Vector3(1, 2, 3));
            m.Append(MatrixD3.Translation(5, -1, 2));
            var p = new Vector3(0.3, -2, 7);
            var q = m.TransformPoint(p);
            Assert.AreEqual(p.Distance(new Vector3(1, 2, 3)), (q - new Vector3(6, 1, 5)).Norm, 1e-12);
            AreEqual(p, m.Inverse.TransformPoint(q));
            Assert.IsTrue(IsNear(m * m.Inverse, MatrixD3.Identity));

            // Append means "then": translate, then rotate about the origin.
            var t = MatrixD3.Translation(1, 0, 0);
            t.Append(rotation);
            // The origin goes to (1, 0, 0) first and the quarter turn then carries it to (0, 1,
            // 0); the reverse order would leave it at (1, 0, 0).
            AreEqual(new Vector3(0, 1, 0), t.TransformPoint(Vector3.Zero));

            // The rotation that takes one direction to another.
            AreEqual(new Vector3(0, 0, 2), MatrixD3.Rotation(Vector3.E1, Vector3.E3).TransformVector(new Vector3(2, 0, 0)));
            // Opposite directions have a zero cross product, so no turning axis follows from them;
            // E2 must still land on its negation.
            AreEqual(Vector3.E2Negated, MatrixD3.Rotation(Vector3.E2, Vector3.E2Negated).TransformVector(Vector3.E2));

            // Decompose splits scale, rotation and offset again.
            var axis = new Vector3(1, -2, 2).Normalized;
            // With row vectors the left factor acts first: a point is scaled, then turned about
            // the origin, then moved, which is the order Decompose must undo.
            var composed = MatrixD3.Scaling(new Vector3(2, 3, 4)) * MatrixD3.Rotation(axis, 1.1) * MatrixD3.Translation(1, 2, 3);
            composed.Decompose(out var quaternion, out var scale, out var offset);
            AreEqual(new Vector3(2, 3, 4), scale);
            AreEqual(new Vector3(1, 2, 3), offset);
            Assert.AreEqual(1.1, quaternion.Angle, 1e-12);
            AreEqual(axis, quaternion.Axis);
        }

        [TestMethod]
        public void MatrixD2TransformsAndViewport()
        {
            // (2, 1) lies one unit right of the centre (1, 1); a quarter turn puts it one unit
            // above, at (1, 2).
            var m = MatrixD2.Rotation(System.Math.PI / 2, new Vector2(1, 1));
            AreEqual(new Vector2(1, 2), m.TransformPoint(new Vector2(2, 1)));
            AreEqual(new Vector2(2, 1), m.Inverse.TransformPoint(new Vector2(1, 2)));
            // A rotation keeps area and orientation, so its determinant is 1.
            Assert.AreEqual(1, m.Determinant, 1e-12);
            // Viewport: (-1, 1) is the top left corner, (1, -1) the bottom right.
            var viewport = MatrixD2.HomogenousToViewport(new Size2(800, 600));
            // x from −1..1 maps to 0..800, while y is flipped so that +1 maps to 0 and −1 to 600.
            AreEqual(new Vector2(0, 0), viewport.TransformPoint(new Vector2(-1, 1)));
            AreEqual(new Vector2(800, 600), viewport.TransformPoint(new Vector2(1, -1)));
            // Twice the signed area of the triangle (0,0), (2,0), (0,3).
            Assert.AreEqual(6, MatrixD2.GetDeterminant2(0, 0, 2, 0, 0, 3), 1e-12);
        }

        [TestMethod]
        public void GeometryOnVectors()
        {
            // An L shape: a 2 × 2 square without its upper right quarter.
            var polygon = new Polygon(new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2));
            Assert.AreEqual(3, polygon.Area, 1e-12);

            var triangle = new Triangle(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4)).CreateIntersectable(null);
            // Inside the triangle x + y ≤ 4: (1, 1) gives 2, (3, 3) gives 6.
            Assert.IsTrue(triangle.SurfaceContains(new Vector2(1, 1), 1e-9));
            Assert.IsFalse(triangle.SurfaceContains(new Vector2(3, 3), 1e-9));
            // (2, 2) lies on the hypotenuse x + y = 4, while (1, 1) is inside but on no edge.
            Assert.IsTrue(triangle.CurveContains(new Vector2(2, 2), 1e-9));
            Assert.IsFalse(triangle.CurveContains(new Vector2(1, 1), 1e-9));

            // A triangle moved by a rotation matrix still holds the rotated point.
            var moved = new Triangle(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4)).CreateIntersectable(MatrixD2.Rotation(System.Math.PI / 2));
            // The quarter turn maps the triangle to (0, 0), (0, 4), (−4, 0), which holds (−1, 1)
            // but not (1, 1).
            Assert.IsTrue(moved.SurfaceContains(new Vector2(-1, 1), 1e-9));
            Assert.IsFalse(moved.SurfaceContains(new Vector2(1, 1), 1e-9));

            // Ellipse with half axes 3 and 2: the nearest curve point and the perimeter of a circle.
            var halfSize = new Size2(3, 2);
            AreEqual(new Vector2(0, 2), Ellipse.ClosestPointOnEllipse(halfSize, new Vector2(0, 5)), 1e-9);
            AreEqual(new Vector2(-3, 0), Ellipse.ClosestPointOnEllipse(halfSize, new Vector2(-7, 0)), 1e-9);
            Assert.IsTrue(Ellipse.EllipseCurveContains(halfSize, new Vector2(3 * System.Math.Cos(1), 2 * System.Math.Sin(1)), 1e-6));
            Assert.AreEqual(2 * System.Math.PI, Ellipse.GetCircumference(1, 1, -1), 1e-12);
        }

        [TestMethod]
        public void LineThroughAPolylineVertexHitsItOnce()
        {
            // The line x + y = 1 meets the polyline (0,0)-(1,0)-(1,1) only at its corner (1,0), which
            // both segments report.
            var points = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) };
            var hits = new System.Collections.Generic.List<Vector2>();

            // The line is given by the point (0, 1) and the direction (1, −1).
            PolylineBase.IntersectionPoints(points, false, hits, new Vector2(0, 1), new Vector2(1, -1), LorsaRa.Math.LinearAlgebra.Geometry.LineTypes.Line, 1e-9);

            Assert.AreEqual(1, hits.Count);
            AreEqual(new Vector2(1, 0), hits[0], 1e-9);
        }

        private static bool IsNear(MatrixD3 a, MatrixD3 b)
        {
            // Compares all 16 entries of the 4 × 4 matrices and fails on the first one off by more
            // than 1e-12.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (System.Math.Abs(a[i, j] - b[i, j]) > 1e-12)
                        return false;
            return true;
        }
    }
}
