/*
 * Unit tests for EditorData<Vector3>. Assigning Width, Height, Depth, Distance or Radius through
 * the property marks that value as fixed, while the Set methods store it without fixing it.
 * Assigning Distance, Radius or Position leaves the last confirmed point unchanged. Reset zeroes
 * the dimensions, angle and offset and clears every fixed flag, but keeps the position and the
 * last confirmed point. Each test builds its own instance, so no state carries over between tests.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene
{
    [TestClass]
    public class EditorDataTests
    {
        [TestMethod]
        public void PropertiesIsFixed()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            // The property setter both stores the value and raises the matching fixed flag; both
            // are checked right after each assignment.
            editorData.Width = 2.0;
            Assert.IsTrue(editorData.IsWidthFixed);
            Assert.AreEqual(2.0, editorData.Width);
            editorData.Height = 3.0;
            Assert.IsTrue(editorData.IsHeightFixed);
            Assert.AreEqual(3.0, editorData.Height);
            editorData.Depth = 4.0;
            Assert.IsTrue(editorData.IsDepthFixed);
            Assert.AreEqual(4.0, editorData.Depth);
            editorData.Distance = 5.0;
            Assert.IsTrue(editorData.IsDistanceFixed);
            Assert.AreEqual(5.0, editorData.Distance);
            editorData.Radius = 6.0;
            Assert.IsTrue(editorData.IsRadiusFixed);
            Assert.AreEqual(6.0, editorData.Radius);
        }

        [TestMethod]
        public void Methods()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            // The Set methods store the same value as the property setters, but the fixed flag
            // must stay false, which is the contrast with the previous test.
            editorData.SetWidth(2.0);
            Assert.IsFalse(editorData.IsWidthFixed);
            Assert.AreEqual(2.0, editorData.Width);
            editorData.SetHeight(3.0);
            Assert.IsFalse(editorData.IsHeightFixed);
            Assert.AreEqual(3.0, editorData.Height);
            editorData.SetDepth(4.0);
            Assert.IsFalse(editorData.IsDepthFixed);
            Assert.AreEqual(4.0, editorData.Depth);
            // Distance is not covered here; this test only checks Width, Height, Depth and Radius.
            editorData.SetRadius(5.0);
            Assert.IsFalse(editorData.IsRadiusFixed);
            Assert.AreEqual(5.0, editorData.Radius);
        }

        [TestMethod]
        public void DistanceSetDoesNotChangesLastConfirmedPoint()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            // The position (2,0,0) sits 1 unit from the confirmed point (1,0,0), so the Distance
            // of 2 assigned below differs from it; only the confirmed point is checked afterwards,
            // within a tolerance of 1e-12.
            editorData.Position = new Vector3(2.0, 0.0, 0.0);
            editorData.SetLastConfirmedPoint(new Vector3(1.0, 0.0, 0.0));
            editorData.Distance = 2.0;
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), editorData.LastConfirmedPosition, 1e-12);
        }

        [TestMethod]
        public void RadiusSetDoesNotChangesLastConfirmedPoint()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            editorData.Position = new Vector3(2.0, 0.0, 0.0);
            editorData.SetLastConfirmedPoint(new Vector3(1.0, 0.0, 0.0));
            // Same setup as the Distance test, so that the two quantities are checked under
            // identical starting points.
            editorData.Radius = 2.0;
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), editorData.LastConfirmedPosition, 1e-12);
        }

        [TestMethod]
        public void PositionSetDoesNotChangesLastConfirmedPoint()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            // The order is reversed here: the confirmed point is set first, so the test shows that
            // a later Position assignment does not overwrite it.
            editorData.SetLastConfirmedPoint(new Vector3(1.0, 0.0, 0.0));
            editorData.Position = new Vector3(2.0, 0.0, 0.0);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), editorData.LastConfirmedPosition, 1e-12);
        }

        [TestMethod]
        public void Reset()
        {
            EditorData<Vector3> editorData = new EditorData<Vector3>();
            // Every field is set to a non-zero value first, so that reading 0.0 after Reset shows
            // that Reset actually cleared it.
            editorData.Width = 1.0;
            editorData.Depth = 1.0;
            editorData.Height = 1.0;
            editorData.Distance = 1.0;
            editorData.Radius = 1.0;
            editorData.Angle = 1.0;
            editorData.Offset = new Vector3(1.0);
            editorData.Position = new Vector3(2.0);
            editorData.SetLastConfirmedPoint(new Vector3(3.0));
            editorData.Reset();

            Assert.AreEqual(0.0, editorData.Width);
            Assert.AreEqual(0.0, editorData.Depth);
            Assert.AreEqual(0.0, editorData.Height);
            Assert.AreEqual(0.0, editorData.Distance);
            Assert.AreEqual(0.0, editorData.Radius);
            Assert.AreEqual(0.0, editorData.Angle);
            Assert.IsFalse(editorData.IsWidthFixed);
            Assert.IsFalse(editorData.IsDepthFixed);
            Assert.IsFalse(editorData.IsHeightFixed);
            Assert.IsFalse(editorData.IsDistanceFixed);
            Assert.IsFalse(editorData.IsRadiusFixed);

            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.0), editorData.Offset, 1e-12);
            // Position and the last confirmed point survive Reset; their distinct values 2.0 and
            // 3.0 would reveal if either were swapped or cleared.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(2.0), editorData.Position, 1e-12);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(3.0), editorData.LastConfirmedPosition, 1e-12);
        }
    }
}
