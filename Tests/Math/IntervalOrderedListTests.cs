/*
 * Checks that the interval lookup on a set of spline items stays within the list's indices, first
 * with three items and again after two of them have been removed.
 */
using LorsaRa.Math.Functions.Interpolations;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class IntervalOrderedListTests
    {
        [TestMethod]
        public void IntervalIndexStaysInsideTheListAfterItemsAreRemoved()
        {
            var items = new SplineSetItems(true,
                new SplineSetItem(new LinearSplineInterpolation(new Vector2(0, 0), new Vector2(1, 1)), 1),
                new SplineSetItem(new LinearSplineInterpolation(new Vector2(0, 0), new Vector2(1, 2)), 2),
                new SplineSetItem(new LinearSplineInterpolation(new Vector2(0, 0), new Vector2(1, 3)), 3));

            // 5 lies above the last item.
            Assert.AreEqual(2, items.GetIntervalIndex(5));

            // Removing the higher index first keeps index 1 valid for the second call, which
            // leaves only the item built with 1.
            items.RemoveAt(2);
            items.RemoveAt(1);

            Assert.AreEqual(0, items.GetIntervalIndex(5));
        }
    }
}
