/*
 * Tests the 3D dimension helpers that turn a cylinder size, a circle radius and a polygon outline
 * into dimension data. Each entry carries a formatted value, the caller's tag and a list of
 * positions, and each position holds two measured end points plus the directions in which its
 * annotation may be drawn. Every case applies a pure translation of (1, 2, 3), so the expected end
 * points are the local points shifted by that offset while the expected directions stay unchanged.
 * The formatters call ToString with fixed-point formats, which follow the current culture, so the
 * comma-separated expected strings hold only where that culture uses a comma as decimal separator.
 */
namespace LorsaRa.Modelling.Tests
{
    using System.Linq;

    using LorsaRa.Common.Collections;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Dimensions;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    public partial class HelperMethodTests
    {
        /// <summary>
        /// Checks a cylinder: one diameter entry and one height entry, each repeated at several
        /// places on the cylinder's bounding box.
        /// </summary>
        [TestMethod]
        public void CylinderDimensionsData2()
        {
            // A fresh plain object compares by reference, so the Tag assertions pass only if the
            // helper hands back this very instance.
            var tag = new object();
            // Size3(2, 3, 2) acts as half extents here: around the translated centre (1, 2, 3) the
            // expected points run x from -1 to 3 and z from 1 to 5 (radius 2), and y from -1 to 5
            // (half height 3).
            var data = Dimensions.D3.Helper.CylinderDimensionsData(
                new Size3(2.0, 3.0, 2.0),
                v => v.ToString("F1"), v => v.ToString("F2"),
                MatrixD3.Translation(1.0, 2.0, 3.0),
                tag).ToArray();
            // ToArray materializes the returned sequence so its entries can be indexed.
            Assert.AreEqual(2, data.Length);

            // The first entry is the diameter 2 × 2 = 4, formatted by the second formatter (F2).
            // The second is the full height 2 × 3 = 6, formatted by the first (F1).
            Assert.AreEqual("4,00", data[0].Value);
            Assert.AreEqual(tag, data[0].Tag);
            Assert.AreEqual("6,0", data[1].Value);
            Assert.AreEqual(tag, data[1].Tag);

            // The diameter appears at eight places, four spanning x and four spanning z. The
            // height appears at four, one per x/z corner.
            Assert.AreEqual(8, data[0].Positions.Count);
            Assert.AreEqual(4, data[1].Positions.Count);

            Assert.AreEqual(2, data[0].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[3].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[4].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[5].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[6].OutgoingDirections.Count);
            Assert.AreEqual(2, data[0].Positions[7].OutgoingDirections.Count);

            Assert.AreEqual(2, data[1].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(2, data[1].Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(2, data[1].Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(2, data[1].Positions[3].OutgoingDirections.Count);
            
            // The unqualified Helper is a different class from Dimensions.D3.Helper under test.
            // Positions 0–3 span x from -1 to 3, ordered y low then y high, first at z = 5 and
            // then at z = 1.
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 5.0), data[0].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 5.0), data[0].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 5.0), data[0].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 5.0), data[0].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 1.0), data[0].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 1.0), data[0].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 1.0), data[0].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 1.0), data[0].Positions[3].PointB);
            // Positions 4–7 span z from 5 down to 1, ordered x low then x high, first at y = -1
            // and then at y = 5.
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 5.0), data[0].Positions[4].PointA);
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 1.0), data[0].Positions[4].PointB);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 5.0), data[0].Positions[5].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 1.0), data[0].Positions[5].PointB);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 5.0), data[0].Positions[6].PointA);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 1.0), data[0].Positions[6].PointB);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 5.0), data[0].Positions[7].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 1.0), data[0].Positions[7].PointB);

            // Height positions span y from -1 to 5, ordered x low then x high, first at z = 5 and
            // then at z = 1.
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 5.0), data[1].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 5.0), data[1].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 5.0), data[1].Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 5.0), data[1].Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-1.0, -1.0, 1.0), data[1].Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-1.0, 5.0, 1.0), data[1].Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(3.0, -1.0, 1.0), data[1].Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(3.0, 5.0, 1.0), data[1].Positions[3].PointB);

            // Each direction is a unit axis vector pointing away from the box on one of the two
            // axes the position does not span. Position 0 sits at y = -1, z = 5, so it gets +z,
            // then -y.
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[0].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data[0].Positions[0].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[0].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data[0].Positions[1].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[0].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data[0].Positions[2].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[0].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data[0].Positions[3].OutgoingDirections[1]);

            // For the z-spanning positions the x direction comes first and the y direction second,
            // each signed by the side of the box the position lies on.
            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data[0].Positions[4].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data[0].Positions[4].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data[0].Positions[5].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data[0].Positions[5].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data[0].Positions[6].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data[0].Positions[6].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data[0].Positions[7].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data[0].Positions[7].OutgoingDirections[1]);

            // Height positions list the x direction first, then the z direction.
            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data[1].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[1].Positions[0].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data[1].Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[1].Positions[1].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data[1].Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[1].Positions[2].OutgoingDirections[1]);

            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data[1].Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[1].Positions[3].OutgoingDirections[1]);
        }

        /// <summary>
        /// Checks that a circle yields a single entry rather than a sequence, placed on four sides
        /// of its bounding square.
        /// </summary>
        [TestMethod]
        public void CircleDimensionsData()
        {
            var tag = new object();
            // A radius of 1.5 around the translated centre (1, 2, 3). The circle lies in the local
            // xy plane, so every expected point keeps z = 3.
            var data = Dimensions.D3.Helper.CircleDimensionsData(1.5, v => v.ToString("F1"),
                MatrixD3.Translation(1.0, 2.0, 3.0), tag);

            // The value is the diameter, 2 × 1.5 = 3, formatted with F1.
            Assert.AreEqual("3,0", data.Value);
            Assert.AreEqual(tag, data.Tag);

            // Two positions span x (at y = 0.5 and y = 3.5) and two span y (at x = -0.5 and x =
            // 2.5), each 1.5 either side of the centre.
            Assert.AreEqual(4, data.Positions.Count);

            Assert.AreEqual(3, data.Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(3, data.Positions[1].OutgoingDirections.Count);
            Assert.AreEqual(3, data.Positions[2].OutgoingDirections.Count);
            Assert.AreEqual(3, data.Positions[3].OutgoingDirections.Count);

            Helper.AssertAreEqual(new Vector3(-0.5, 0.5, 3.0), data.Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(2.5, 0.5, 3.0), data.Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(-0.5, 3.5, 3.0), data.Positions[1].PointA);
            Helper.AssertAreEqual(new Vector3(2.5, 3.5, 3.0), data.Positions[1].PointB);
            Helper.AssertAreEqual(new Vector3(-0.5, 0.5, 3.0), data.Positions[2].PointA);
            Helper.AssertAreEqual(new Vector3(-0.5, 3.5, 3.0), data.Positions[2].PointB);
            Helper.AssertAreEqual(new Vector3(2.5, 0.5, 3.0), data.Positions[3].PointA);
            Helper.AssertAreEqual(new Vector3(2.5, 3.5, 3.0), data.Positions[3].PointB);
            
            // Each circle position offers three directions. Positions 0 and 1 list +z, then -z,
            // then the outward y direction.
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data.Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data.Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data.Positions[0].OutgoingDirections[2]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data.Positions[1].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data.Positions[1].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), data.Positions[1].OutgoingDirections[2]);

            // Positions 2 and 3 use a different order: the outward x direction first, then +z and
            // -z.
            Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), data.Positions[2].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data.Positions[2].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data.Positions[2].OutgoingDirections[2]);

            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), data.Positions[3].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data.Positions[3].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data.Positions[3].OutgoingDirections[2]);
        }
         
        /// <summary>
        /// Checks that a polygon yields one length dimension per edge, including the closing edge.
        /// </summary>
        [TestMethod]
        public void PolygonDimensionsData()
        {
            var tag = new object();
            // A triangle with plane normal +z. Edge i runs from vertex i to vertex i + 1, and the
            // last edge closes back to vertex 0.
            var data = Dimensions.D3.Helper.PolygonDimensionsData(
                new[]
                {
                    Vector3.Zero,
                    new Vector3(1.0, 0.0, 0.0),
                    new Vector3(0.5, 0.5, 0.0)
                },
                new Vector3(0.0, 0.0, 1.0),
                v => v.ToString("F1"),
                MatrixD3.Translation(1.0, 2.0, 3.0),
                tag).ToArray();

            Assert.AreEqual(3, data.Length);

            // Values are edge lengths: 1 for the first edge, and √(0.5² + 0.5²) ≈ 0.707 for the
            // other two, which F1 rounds to 0,7.
            Assert.AreEqual("1,0", data[0].Value);
            Assert.AreEqual(tag, data[0].Tag);
            Assert.AreEqual("0,7", data[1].Value);
            Assert.AreEqual(tag, data[1].Tag);
            Assert.AreEqual("0,7", data[2].Value);
            Assert.AreEqual(tag, data[2].Tag);

            // Each edge gets exactly one position.
            Assert.AreEqual(1, data[0].Positions.Count);
            Assert.AreEqual(1, data[1].Positions.Count);
            Assert.AreEqual(1, data[2].Positions.Count);

            Assert.AreEqual(3, data[0].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(3, data[1].Positions[0].OutgoingDirections.Count);
            Assert.AreEqual(3, data[2].Positions[0].OutgoingDirections.Count);

            // End points are the vertices shifted by (1, 2, 3). Edge 2 ends at (1, 2, 3), where
            // edge 0 starts, which shows the wrap-around.
            Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), data[0].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(2.0, 2.0, 3.0), data[0].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(2.0, 2.0, 3.0), data[1].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(1.5, 2.5, 3.0), data[1].Positions[0].PointB);
            Helper.AssertAreEqual(new Vector3(1.5, 2.5, 3.0), data[2].Positions[0].PointA);
            Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), data[2].Positions[0].PointB);

            // Each edge offers +normal, then -normal, then a unit in-plane direction away from the
            // triangle. The expected third vector equals the normalized cross product of the edge
            // vector with the normal: for edge 0, (1, 0, 0) × (0, 0, 1) = (0, -1, 0).
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[0].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[0].Positions[0].OutgoingDirections[1]);
            Helper.AssertAreEqual(new Vector3(0.0, -1.0, 0.0), data[0].Positions[0].OutgoingDirections[2]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[1].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[1].Positions[0].OutgoingDirections[1]);
            // Edge 1 runs (-0.5, 0.5, 0). Crossed with +z this gives (0.5, 0.5, 0), which
            // normalizes to (1/√2, 1/√2, 0).
            Helper.AssertAreEqual(
                new Vector3(0.7071067811865475, 0.7071067811865475, 0.0),
                data[1].Positions[0].OutgoingDirections[2]);

            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 1.0), data[2].Positions[0].OutgoingDirections[0]);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), data[2].Positions[0].OutgoingDirections[1]);
            // Edge 2 runs (-0.5, -0.5, 0). Crossed with +z this gives (-0.5, 0.5, 0), which
            // normalizes to (-1/√2, 1/√2, 0).
            Helper.AssertAreEqual(
                new Vector3(-0.7071067811865475, 0.7071067811865475, 0.0),
                data[2].Positions[0].OutgoingDirections[2]);
        }

        /// <summary>
        /// MSTest runs this once before the first test of the class. Being class-level, it serves
        /// every test of the partial class, not only the tests here.
        /// </summary>
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // Registers the resource managers of the Common, Math and Modelling assemblies with
            // ResourceValue<string>, one call per assembly.
            ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
            ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
            ResourceValue<string>.AddResourceSet(Modelling.Properties.Resources.ResourceManager);
        }
    }
}
