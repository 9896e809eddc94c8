/*
 * Tests three scene and text helpers against small hand-computed cases: global bounding boxes of
 * nested 2D nodes, the offset that places a text block for each relative position and alignment,
 * and the transformation accumulated between a node and its ancestors. Each test builds its own
 * nodes or inputs, applies translations, links parents to children and compares vectors within a
 * tolerance of 1e-12. The node tests show that a child's global placement combines its own
 * transform with those of its ancestors.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OriginLocation = LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;
using Nodes = LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public partial class HelperMethodTests
    {
        [TestMethod]
        public void GetGlobalBoundingBoxOfThisNodeD2()
        {
            // Each rectangle has side 1 and is centred on its local origin, so locally it spans
            // -0.5 to 0.5 on both axes, as the expected corners below show.
            var n1 = Nodes.Helper.Node2D(new Rectangle(1, OriginLocation.Center), null);
            var n2 = Nodes.Helper.Node2D(new Rectangle(1, OriginLocation.Center), null);

            n1.Transform(MatrixD2.Translation(1, 0));
            n2.Transform(MatrixD2.Translation(2, 0));

            // The link is made after both translations; from here n2's global placement includes
            // n1's shift of 1 on top of its own shift of 2.
            n1.Children.Add(n2);

            // Only the node's own geometry is boxed: b1 stays at x 0.5 to 1.5 and does not grow to
            // cover its child n2.
            IBoundingBox<Vector2> b1 = n1.GetGlobalBoundingBoxOfThisNode();
            IBoundingBox<Vector2> b2 = n2.GetGlobalBoundingBoxOfThisNode();

            Helper.AssertAreEqual(new Vector2(0.5, -0.5), b1.MinCorner, 1e-12);
            Helper.AssertAreEqual(new Vector2(1.5, 0.5), b1.MaxCorner, 1e-12);
            // n2's box is -0.5..0.5 shifted by 1 + 2 = 3, giving x 2.5 to 3.5; the y range is
            // unchanged because both translations are purely along x.
            Helper.AssertAreEqual(new Vector2(2.5, -0.5), b2.MinCorner, 1e-12);
            Helper.AssertAreEqual(new Vector2(3.5, 0.5), b2.MaxCorner, 1e-12);
        }

        [TestMethod]
        public void GetTextGeometryOffset()
        {
            // Width 2 and height 1; the expected x offsets below move in steps of 2 and the y
            // offsets in steps of 1.
            var size = new Size2(2, 1);

            // With Near alignment, Left gives x 0, Center gives -2 and Right gives -4; Top gives y
            // 2, Middle 1 and Bottom 0, and y does not depend on alignment.
            Helper.AssertAreEqual(new Vector2(-2, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopCenter, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopLeft, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-4, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopRight, Alignment.Near, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(-2, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleCenter, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleLeft, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-4, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleRight, Alignment.Near, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(-2, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomCenter, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomLeft, Alignment.Near, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-4, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomRight, Alignment.Near, size), 1e-12);

            // Center alignment adds 2 to each Near x value, so TopRight moves from -4 to -2, while
            // y stays the same.
            Helper.AssertAreEqual(new Vector2(0, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopCenter, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(2, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopLeft, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-2, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopRight, Alignment.Center, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(0, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleCenter, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(2, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleLeft, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-2, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleRight, Alignment.Center, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(0, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomCenter, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(2, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomLeft, Alignment.Center, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(-2, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomRight, Alignment.Center, size), 1e-12);

            // Far alignment adds 4 to each Near x value, so BottomRight lands at the origin and
            // TopLeft at x 4.
            Helper.AssertAreEqual(new Vector2(2, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopCenter, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(4, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopLeft, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 2), Materials.Helper.GetTextGeometryOffset(RelativePositions.TopRight, Alignment.Far, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(2, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleCenter, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(4, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleLeft, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 1), Materials.Helper.GetTextGeometryOffset(RelativePositions.MiddleRight, Alignment.Far, size), 1e-12);

            Helper.AssertAreEqual(new Vector2(2, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomCenter, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(4, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomLeft, Alignment.Far, size), 1e-12);
            Helper.AssertAreEqual(new Vector2(0, 0), Materials.Helper.GetTextGeometryOffset(RelativePositions.BottomRight, Alignment.Far, size), 1e-12);
        }

        [TestMethod]
        public void FindTransformation()
        {
            // Plain nodes with no geometry, used only to check how translations add up along the
            // parent chain.
            var n1 = new SceneNode<Vector2>();
            var n2 = new SceneNode<Vector2>();
            var n3 = new SceneNode<Vector2>();

            n1.Transform(MatrixD2.Translation(1, 0));
            n2.Transform(MatrixD2.Translation(1, 0));
            n3.Transform(MatrixD2.Translation(1, 0));

            // Builds the chain n1 > n2 > n3, where each node carries its own shift of 1 along x.
            n2.Children.Add(n3);
            n1.Children.Add(n2);

            // With n2 as the stopping node only n3's own shift counts, giving 1; with n1 the
            // shifts of n3 and n2 add to 2; with no ancestor given, all three add to 3. The
            // stopping node's own transform is therefore left out of the result.
            Helper.AssertAreEqual(new Vector2(1, 0), Nodes.Helper.Transformation(n3, n2).ToMatrixD2().Offset, 1e-12);
            Helper.AssertAreEqual(new Vector2(2, 0), Nodes.Helper.Transformation(n3, n1).ToMatrixD2().Offset, 1e-12);
            Helper.AssertAreEqual(new Vector2(3, 0), Nodes.Helper.Transformation(n3).ToMatrixD2().Offset, 1e-12);
        }
    }
}
