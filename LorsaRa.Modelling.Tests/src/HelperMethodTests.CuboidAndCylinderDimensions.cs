/*
 * Checks that the 3D dimension helper turns a box size, a value formatter, a transform and a tag
 * into three dimension entries, one per axis, for both the cuboid and the cylinder variant. Each
 * test passes half-extents (2, 3, 4) and a translation to (1, 2, 3), collects the result into an
 * array, and then checks the labels, the shared tag, the four edge segments in each entry and the
 * two outward axis directions at each segment. The expected numbers in both tests are identical,
 * so the cylinder variant is held to the same geometry and ordering as the cuboid one.
 */
using System;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Dimensions;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests
{
    public partial class HelperMethodTests
    {
        /// <summary>
        /// The size acts as half-extents about the translated origin: x spans 1 ± 2 = -1..3, y
        /// spans 2 ± 3 = -1..5 and z spans 3 ± 4 = -1..7, which yields every corner coordinate
        /// asserted below.
        /// </summary>
        [TestMethod]
        public void CuboidDimensionsData()
        {
            // A fresh object compares equal only to itself, so the tag checks pass only if this
            // exact instance is carried into every entry.
            var tag = new object();
            // ToArray enumerates the result once and allows indexing. The formatter receives the
            // full edge length, so half-extents 2, 3 and 4 become 4, 6 and 8 before formatting.
            var datas = Dimensions.D3.Helper.CuboidDimensionsData(new Size3(2, 3, 4),  v => v.ToString("F1"), MatrixD3.Translation(1, 2, 3), tag).
                ToArray();

            // There is one entry per axis, in the order x, y, z, as the values and segment
            // orientations below show.
            Assert.AreEqual(3, datas.Length);

            // F1 formats with the current culture, so these comma-separated strings match only
            // when the test runs under a culture that uses a comma as its decimal separator.
            Assert.AreEqual("4,0", datas[0].Value);
            Assert.AreEqual(tag, datas[0].Tag);
            Assert.AreEqual("6,0", datas[1].Value);
            Assert.AreEqual(tag, datas[1].Tag);
            Assert.AreEqual("8,0", datas[2].Value);
            Assert.AreEqual(tag, datas[2].Tag);

            // Each axis has four parallel box edges, and every entry lists all four of them.
            Assert.AreEqual(4, datas[0].Positions.Count);
            Assert.AreEqual(4, datas[1].Positions.Count);
            Assert.AreEqual(4, datas[2].Positions.Count);

            // Every edge gets exactly two directions, one for each axis perpendicular to it.
            Assert.AreEqual(2, datas[0].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[3].OutgoingDirections.Count);

            Assert.AreEqual(2, datas[1].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[3].OutgoingDirections.Count);

            Assert.AreEqual(2, datas[2].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[3].OutgoingDirections.Count);

            // The x-entry edges run from x = -1 to x = 3. They are ordered by z high then low and,
            // within that, by y low then high, so (y, z) goes (-1, 7), (5, 7), (-1, -1), (5, -1).
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[0].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[0].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[0].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[0].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[0].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[0].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[0].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[0].Positions[3].PointB);
            
            // The y-entry edges run from y = -1 to y = 5. They are ordered by z high then low and,
            // within that, by x low then high.
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[1].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[1].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[1].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[1].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[1].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[1].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[1].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[1].Positions[3].PointB);
            
            // The z-entry edges run from the top, z = 7, down to z = -1. They are ordered by y low
            // then high and, within that, by x low then high.
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[2].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[2].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[2].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[2].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[2].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[2].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[2].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[2].Positions[3].PointB);

            // Each direction is a unit axis vector pointing away from the centre on the side where
            // the edge lies. For example, the edge at y = -1, z = 7 gets +z first and then -y. For
            // the x entry, the z direction always comes first.
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[0].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[0].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[0].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[0].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[0].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[0].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[0].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[0].Positions[3].OutgoingDirections[1]);

            // For the y entry, the x direction comes first and the z direction second. For
            // example, the edge at x = -1, z = 7 gets -x and then +z.
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[1].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[1].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[1].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[1].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[1].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[1].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[1].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[1].Positions[3].OutgoingDirections[1]);
            
            // For the z entry, the x direction comes first and the y direction second. For
            // example, the edge at x = 3, y = -1 gets +x and then -y.
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[2].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[2].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[2].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[2].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[2].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[2].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[2].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[2].Positions[3].OutgoingDirections[1]);
        }
        
        /// <summary>
        /// Calls the cylinder variant with the same size, transform and tag plus a second
        /// formatter, and expects exactly the same entries as the cuboid test.
        /// </summary>
        [TestMethod]
        public void CylinderDimensionsData()
        {
            var tag = new object();
            // The first formatter writes one decimal and the second writes two. All three expected
            // values below have one decimal, so they come from the first formatter.
            var datas = Dimensions.D3.Helper.CylinderDimensionsData(new Size3(2, 3, 4),  v => v.ToString("F1"), v => v.ToString("F2"), MatrixD3.Translation(1, 2, 3), tag).
                ToArray();

            Assert.AreEqual(3, datas.Length);

            // The values depend on the current culture in the same way as in the cuboid test: the
            // comma separator comes from F1 under the running culture.
            Assert.AreEqual("4,0", datas[0].Value);
            Assert.AreEqual(tag, datas[0].Tag);
            Assert.AreEqual("6,0", datas[1].Value);
            Assert.AreEqual(tag, datas[1].Tag);
            Assert.AreEqual("8,0", datas[2].Value);
            Assert.AreEqual(tag, datas[2].Tag);

            // The cylinder's extents are checked as a box, with four edges per axis at the same
            // corners as the cuboid's.
            Assert.AreEqual(4, datas[0].Positions.Count);
            Assert.AreEqual(4, datas[1].Positions.Count);
            Assert.AreEqual(4, datas[2].Positions.Count);

            Assert.AreEqual(2, datas[0].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[0].Positions[3].OutgoingDirections.Count);

            Assert.AreEqual(2, datas[1].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[1].Positions[3].OutgoingDirections.Count);

            Assert.AreEqual(2, datas[2].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, datas[2].Positions[3].OutgoingDirections.Count);

            // The corner coordinates repeat the cuboid case exactly, so both variants follow the
            // same half-extent and ordering rules.
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[0].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[0].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[0].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[0].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[0].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[0].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[0].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[0].Positions[3].PointB);
            
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[1].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[1].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[1].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[1].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[1].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[1].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[1].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[1].Positions[3].PointB);
            
            Helper.AssertAreEqual(new Vector3(-1, -1, 7), datas[2].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(-1, -1, -1), datas[2].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(3, -1, 7), datas[2].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3, -1, -1), datas[2].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1, 5, 7), datas[2].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-1, 5, -1), datas[2].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(3, 5, 7), datas[2].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3, 5, -1), datas[2].Positions[3].PointB);

            // The order of outward directions per axis matches the cuboid test: z before y for x,
            // x before z for y, and x before y for z.
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[0].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[0].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[0].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[0].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[0].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[0].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[0].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[0].Positions[3].OutgoingDirections[1]);

            // The edges of the y entry at x = -1 point -x and those at x = 3 point +x. The second
            // vector is +z at z = 7 and -z at z = -1.
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[1].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[1].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[1].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), datas[1].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[1].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[1].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[1].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 0, -1), datas[1].Positions[3].OutgoingDirections[1]);
            
            // The edges of the z entry at y = -1 get -y and those at y = 5 get +y. The leading x
            // sign follows the edge's x side.
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[2].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[2].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[2].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, -1, 0), datas[2].Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), datas[2].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[2].Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), datas[2].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), datas[2].Positions[3].OutgoingDirections[1]);
        }
    }
}
