/*
 * Tests for the line and rectangle dimension helpers, which turn geometry into dimension data: a
 * formatted measured value, the caller's tag, and positions that each hold two end points plus a
 * list of outgoing directions. Each test calls the helper with fixed inputs, with or without a
 * matrix, and compares every returned point and direction to hand-worked values. The comparisons
 * use a 1e-12 tolerance, so results must match exactly up to rounding.
 */
namespace LorsaRa.Modelling.Tests
{
    using LorsaRa.Math.LinearAlgebra;
    using D3 = LorsaRa.Modelling.Dimensions.D3;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;
    using System.Linq;

    public partial class HelperMethodTests
    {
        #region Methods

        /// <summary>
        /// Covers five line cases: default or explicit directions, each with no matrix, a
        /// translation or a rotation.
        /// </summary>
        [TestMethod]
        public void LineDimensionsData()
        {
            // A fresh object is used as the tag so that the equality check only passes if the
            // helper hands back the same instance it was given.
            var tag = new object();
            // No direction list and a null matrix: the points come back unchanged and the value is
            // the length 1.0 run through the formatter. The expected "1,0" holds only under a
            // current culture whose decimal separator is a comma, since ToString("F1") formats
            // with the current culture.
            var data1 = D3.Helper.LineDimensionsData(Vector3.Zero, new Vector3(1.0, 0.0, 0.0),
                                                  v => v.ToString("F1"), null, tag);
            Assert.AreEqual("1,0", data1.Value);
            Assert.AreEqual(tag, data1.Tag);
            Assert.AreEqual(1, data1.Positions.Count);
            // Without an explicit list, a line along X gets four directions perpendicular to it,
            // in the order -Z, -Y, +Z, +Y.
            Assert.AreEqual(4, data1.Positions[0].OutgoingDirections.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), data1.Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data1.Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data1.Positions[0].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data1.Positions[0].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data1.Positions[0].OutgoingDirections[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data1.Positions[0].OutgoingDirections[3], 1e-12);
            // A translation by (1, 2, 3) shifts both points, (0,0,0) to (1,2,3) and (1,0,0) to
            // (2,2,3). The directions stay as in the first case because a translation does not
            // turn vectors.
            var data2 = D3.Helper.LineDimensionsData(Vector3.Zero, new Vector3(1.0, 0.0, 0.0),
                                                  v => v.ToString("F1"), MatrixD3.Translation(1.0, 2.0, 3.0), tag);
            Assert.AreEqual("1,0", data2.Value);
            Assert.AreEqual(tag, data2.Tag);
            Assert.AreEqual(1, data2.Positions.Count);
            Assert.AreEqual(4, data2.Positions[0].OutgoingDirections.Count);
            Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), data2.Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 2.0, 3.0), data2.Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data2.Positions[0].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data2.Positions[0].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data2.Positions[0].OutgoingDirections[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data2.Positions[0].OutgoingDirections[3], 1e-12);
            // An explicit direction list replaces the four defaults, so one given direction (E2)
            // gives exactly one outgoing direction.
            var data3 = D3.Helper.LineDimensionsData(Vector3.Zero, new Vector3(1.5, 0.0, 0.0),
                                                  new[] { Vector3.E2 }, v => v.ToString("F1"), null, tag);
            Assert.AreEqual("1,5", data3.Value);
            Assert.AreEqual(tag, data3.Tag);
            Assert.AreEqual(1, data3.Positions.Count);
            Assert.AreEqual(1, data3.Positions[0].OutgoingDirections.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), data3.Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(1.5, 0.0, 0.0), data3.Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data3.Positions[0].OutgoingDirections[0], 1e-12);
            // Same as before with the translation: B moves from (1.5, 0, 0) to (2.5, 2, 3), while
            // the E2 direction is unchanged.
            var data4 = D3.Helper.LineDimensionsData(Vector3.Zero, new Vector3(1.5, 0.0, 0.0),
                                                  new[] { Vector3.E2 }, v => v.ToString("F1"),
                                                  MatrixD3.Translation(1.0, 2.0, 3.0), tag);
            Assert.AreEqual("1,5", data4.Value);
            Assert.AreEqual(tag, data4.Tag);
            Assert.AreEqual(1, data4.Positions.Count);
            Assert.AreEqual(1, data4.Positions[0].OutgoingDirections.Count);
            Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), data4.Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(2.5, 2.0, 3.0), data4.Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data4.Positions[0].OutgoingDirections[0], 1e-12);
            // A rotation by pi/2 about E3 maps (x, y, z) to (-y, x, z): B (1.5, 0, 0) becomes (0,
            // 1.5, 0), E2 becomes (-1, 0, 0) and its negation becomes (1, 0, 0). The value stays
            // "1,5" because rotation keeps the length, and the directions keep their input order.
            var data5 = D3.Helper.LineDimensionsData(Vector3.Zero, new Vector3(1.5, 0.0, 0.0),
                                                  new[] { Vector3.E2, Vector3.E2Negated },
                                                  v => v.ToString("F1"), MatrixD3.Rotation(Vector3.E3, Math.PI/2.0), tag);
            Assert.AreEqual("1,5", data5.Value);
            Assert.AreEqual(tag, data5.Tag);
            Assert.AreEqual(1, data5.Positions.Count);
            Assert.AreEqual(2, data5.Positions[0].OutgoingDirections.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), data5.Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.5, 0.0), data5.Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data5.Positions[0].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data5.Positions[0].OutgoingDirections[1], 1e-12);
        }

        /// <summary>
        /// Checks the two dimensions produced for a rectangle placed by a translation.
        /// </summary>
        [TestMethod]
        public void RectangleDimensionsData()
        {
            var tag = new object();
            // The expected points show Size2(2, 3) used as half extents about the origin: x runs
            // from -2 to 2 and y from -3 to 3. After the (1, 2, 3) translation that becomes x
            // -1..3 and y -1..5 at z = 3, giving lengths 4 and 6. ToArray allows indexing and
            // counting the results.
            var datas = D3.Helper.RectangleDimensionsData(new Size2(2.0, 3.0),
                                                       v => v.ToString("F1"), MatrixD3.Translation(1.0, 2.0, 3.0), tag).ToArray();
            Assert.AreEqual(2, datas.Length);
            Assert.AreEqual("4,0", datas[0].Value);
            Assert.AreEqual(tag, datas[0].Tag);
            Assert.AreEqual("6,0", datas[1].Value);
            Assert.AreEqual(tag, datas[1].Tag);
            // Each dimension carries two positions, one on each of the two opposite edges it
            // measures.
            Assert.AreEqual(2, datas[0].Positions.Count);
            Assert.AreEqual(2, datas[1].Positions.Count);
            Assert.AreEqual(3, datas[0].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(3, datas[0].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(3, datas[1].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(3, datas[1].Positions[1].OutgoingDirections.Count);
            // The first result measures along X, on the lower edge (y = -1) and then the upper
            // edge (y = 5).
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 3.0), datas[0].Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 3.0), datas[0].Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 3.0), datas[0].Positions[1].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 3.0), datas[0].Positions[1].PointB, 1e-12);
            // The second result measures along Y, on the left edge (x = -1) and then the right
            // edge (x = 3).
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 3.0), datas[1].Positions[0].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 3.0), datas[1].Positions[0].PointB, 1e-12);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 3.0), datas[1].Positions[1].PointA, 1e-12);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 3.0), datas[1].Positions[1].PointB, 1e-12);
            // Every position has +Z and -Z plus the in-plane direction pointing away from the
            // rectangle. That outward direction comes last for the X dimension but first for the Y
            // dimension, and the asserts fix this order.
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), datas[0].Positions[0].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), datas[0].Positions[0].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), datas[0].Positions[0].OutgoingDirections[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), datas[0].Positions[1].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), datas[0].Positions[1].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), datas[0].Positions[1].OutgoingDirections[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), datas[1].Positions[0].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), datas[1].Positions[0].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), datas[1].Positions[0].OutgoingDirections[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), datas[1].Positions[1].OutgoingDirections[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), datas[1].Positions[1].OutgoingDirections[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), datas[1].Positions[1].OutgoingDirections[2], 1e-12);
        }

        #endregion
    }
}
