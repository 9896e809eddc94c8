using LorsaRa.Math.Functions.Interpolations;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class CubicSplineInterpolationTests
    {
        [TestMethod]
        public void ClampedSplineReproducesAParabola()
        {
            // y = x² through 0, 1 and 2 with the end slopes 0 and 4: the clamped cubic spline is the
            // parabola itself.
            var spline = new CubicSplineInterpolation(0.0, 4.0, new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 4));

            Assert.AreEqual(0.25, spline.Evaluate(0.5), 1e-12);
            Assert.AreEqual(2.25, spline.Evaluate(1.5), 1e-12);
        }

        [TestMethod]
        public void SplineCurvesCrossingAtTheSameParameterIntersect()
        {
            // Both straight curves pass (0.25, 0.35) at t = 0.5; the X and Y roots are computed
            // apart and differ in the last bits.
            var curve1 = new SplineCurve(new LinearSplineInterpolation(new Vector2(0, 0.1), new Vector2(1, 0.4)),
                new LinearSplineInterpolation(new Vector2(0, 0.2), new Vector2(1, 0.5)));
            var curve2 = new SplineCurve(new LinearSplineInterpolation(new Vector2(0, 0.2), new Vector2(1, 0.3)),
                new LinearSplineInterpolation(new Vector2(0, 0.1), new Vector2(1, 0.6)));

            var intersections = curve1.Intersect(curve2, null, null);

            Assert.IsNotNull(intersections);
            Assert.AreEqual(1, intersections.Count);
            Assert.AreEqual(0.25, intersections[0].X1, 1e-12);
            Assert.AreEqual(0.35, intersections[0].X2, 1e-12);
        }
    }
}
