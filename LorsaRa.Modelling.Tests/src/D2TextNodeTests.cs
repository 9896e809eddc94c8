/*
 * Checks that a text node's global bounding box follows the anchor set in its material's content
 * box. For each anchor the box keeps the same half size, and its centre shifts by that half size
 * so the anchored edge or corner lands on the origin. A static text measurement is installed
 * before every test, and a resource set is registered once for the class, so both are in place
 * before any node is measured.
 */
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Math.LinearAlgebra;
using System;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Scene.Nodes;
using TextMaterial = LorsaRa.Modelling.Scene.Materials.TextMaterial<LorsaRa.Math.LinearAlgebra.Vector2>;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class D2TextNodeTests
    {
        [TestMethod]
        public void TextNodeBoundingBox()
        {
            // One node is reused and only Material changes. The asserts read GlobalBoundingBox
            // right after each assignment, so the box must follow the new material at once.
            var dx = new TextNode("Sample Design Works Ltd");
            dx.Material = CreateTextMaterial(RelativePositions.CenterCenter);
            Helper.AssertAreEqual(new Vector2(0, 0), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.LeftCenter);
            // A left anchor puts the left edge on the origin, so the centre moves right by the
            // half width, from 0 to +0.828.
            Helper.AssertAreEqual(new Vector2(0.828, 0), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.RightCenter);
            Helper.AssertAreEqual(new Vector2(-0.828, 0), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.CenterBottom);
            // A bottom anchor moves the centre to +0.036, so in these expected values positive y
            // runs upward and a top anchor gives -0.036.
            Helper.AssertAreEqual(new Vector2(0, 0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.LeftBottom);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.RightBottom);
            Helper.AssertAreEqual(new Vector2(-0.828, 0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.CenterTop);
            Helper.AssertAreEqual(new Vector2(0, -0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.LeftTop);
            Helper.AssertAreEqual(new Vector2(0.828, -0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);

            dx.Material = CreateTextMaterial(RelativePositions.RightTop);
            Helper.AssertAreEqual(new Vector2(-0.828, -0.036), dx.GlobalBoundingBox.Position, 1e-5);
            Helper.AssertAreEqual(new Vector2(0.828, 0.036), dx.GlobalBoundingBox.HalfSize, 1e-5);
        }

        [TestInitialize]
        public void Init()
        {
            // TextMeasurement is static on TextNode<Vector2>, so it is set before every test. The
            // expected half sizes of 0.828 and 0.036 depend on the measurement given here.
            TextNode<Vector2>.TextMeasurement = new UnitTestTextMeasurement(0.003);
        }

        [ClassInitialize()]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
        }

        private static TextMaterial CreateTextMaterial(RelativePositions anchor)
        {
            // Every argument but the anchor is fixed, and the content box has zero size, so within
            // the test the materials differ only in anchor.
            return new TextMaterial("Arial", 24, FontStretches.Normal, FontStyles.Normal,FontWeights.Normal,TextDecorations.None,null, Colors.White, new ContentBox<Vector2>(Size2.Zero, anchor)); 
        }
    }
}
