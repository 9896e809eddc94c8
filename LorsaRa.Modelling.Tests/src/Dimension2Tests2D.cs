/*
 * Exercises the Dimension2 scene node, a two-dimensional measurement annotation between PointA and
 * PointB. The tests cover its defaults, how corners follow OutgoingDirection, SkipedLenght and
 * CornersOffset, how the text node's transformation responds to InvertText, when EnsureInvertEnds
 * turns InvertEnds on, what FillBoundingRegion adds, and how CloneOrDefault copies the node. Every
 * test builds its own Dimension2 from CreateTextMaterial. The static
 * TextNode<Vector2>.TextMeasurement is replaced in Init before each test, so all text sizes,
 * including the expected bounding-box numbers, depend on that UnitTestTextMeasurement.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Properties;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;
using Resources = LorsaRa.Common.Properties.Resources;

namespace LorsaRa.Modelling.Tests
{
	[TestClass()]
	public class Dimension2Tests2D
	{
		[TestMethod]
		public void Initialization()
		{
			TextMaterial<Vector2> textMaterial = CreateTextMaterial();
			// The constructor takes only the text material; points, direction and sizes are set
			// afterwards through properties.
			Dimension2 dim = new Dimension2(textMaterial);

			Assert.AreEqual(textMaterial, dim.TextMaterial);
			// InvertEndsTextToRight is the only flag that starts true. There are no children until
			// Value is set.
			Assert.IsFalse(dim.TextInside);
			Assert.IsFalse(dim.InvertEnds);
			Assert.IsTrue(dim.InvertEndsTextToRight);
			Assert.IsFalse(dim.InvertText);
			Helper.AssertAreEqual(Vector2.Zero, dim.PointA, 1E-12);
			Helper.AssertAreEqual(Vector2.Zero, dim.PointB, 1E-12);
			Helper.AssertAreEqual(Vector2.Zero, dim.OutgoingDirection, 1E-12);

			Assert.AreEqual(0, dim.DimensionEndSize, 1E-12);
			Assert.AreEqual(0, dim.Children.Count);
		}


		[TestMethod]
		public void CornerUpdate()
		{
			Dimension2 dim = new Dimension2(CreateTextMaterial());

			dim.PointA = new Vector2(1, 1);
			dim.PointB = new Vector2(2, 1);

			// Setting the points does not give OutgoingDirection a value, so each corner coincides
			// with its point.
			Assert.IsTrue(dim.OutgoingDirection.IsZero);
			Helper.AssertAreEqual(new Vector2(1, 1), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 1), dim.CornerB, 1E-12);

			// The end nodes are captured so that later asserts can check each property change
			// updates these nodes (compared with Equals) rather than producing new ones.
			ISceneNode<Vector2>
				pointANode = dim.PointAEndNode,
				pointBNode = dim.PointBEndNode;


			// Set via SkipedLenght
			dim.SkipedLenght = 0.1;
			// While OutgoingDirection is zero, SkipedLenght has no visible effect on the corners.
			Helper.AssertAreEqual(new Vector2(1, 1), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 1), dim.CornerB, 1E-12);
			Assert.AreEqual(pointANode, dim.PointAEndNode);
			Assert.AreEqual(pointBNode, dim.PointBEndNode);

			// Set via CornersOffset
			dim.CornersOffset = 0.1;
			// CornersOffset is also ignored while the direction is zero.
			Helper.AssertAreEqual(new Vector2(1, 1), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 1), dim.CornerB, 1E-12);
			Assert.AreEqual(pointANode, dim.PointAEndNode);
			Assert.AreEqual(pointBNode, dim.PointBEndNode);

			dim.SkipedLenght = 0;
			dim.CornersOffset = 0;
			// Both lengths are reset first so that the corners come from the direction alone:
			// (1,1)+(0,1)=(1,2) and (2,1)+(0,1)=(2,2).
			dim.OutgoingDirection = new Vector2(0, 1);

			Helper.AssertAreEqual(new Vector2(1, 2), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 2), dim.CornerB, 1E-12);
			Assert.AreEqual(pointANode, dim.PointAEndNode);
			Assert.AreEqual(pointBNode, dim.PointBEndNode);

			// Set via SkipedLenght
			dim.SkipedLenght = 0.1;
			// SkipedLenght of 0.1 still leaves the corners at point plus direction.
			Helper.AssertAreEqual(new Vector2(1, 2), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 2), dim.CornerB, 1E-12);
			Assert.AreEqual(pointANode, dim.PointAEndNode);
			Assert.AreEqual(pointBNode, dim.PointBEndNode);

			// Set via CornersOffset
			dim.CornersOffset = 0.1;
			// CornersOffset pulls each corner back along the direction: 2-0.1=1.9. SkipedLenght is
			// still 0.1 here.
			Helper.AssertAreEqual(new Vector2(1, 1.9), dim.CornerA, 1E-12);
			Helper.AssertAreEqual(new Vector2(2, 1.9), dim.CornerB, 1E-12);
			Assert.AreEqual(pointANode, dim.PointAEndNode);
			Assert.AreEqual(pointBNode, dim.PointBEndNode);
		}


		[TestMethod]
		public void InvertEndsFlipsTextNode()
		{
			Dimension2 dim = new Dimension2(CreateTextMaterial());

			dim.PointA = new Vector2(0, 1);
			dim.PointB = new Vector2(0, 0);
			dim.OutgoingDirection = new Vector2(1, 0);
			dim.Value = "TEST";
			// The seventh and eighth entries are the midpoint of A and B plus the outgoing
			// direction: (0,0.5)+(1,0)=(1,0.5).
			Helper.AssertAreEqual(new MatrixD2(0, -1, 0, 1, 0, 0, 1, 0.5, 1), dim.TextNode.Transformation.ToMatrixD2(), 1E-12);

			dim.InvertText = true;
			// InvertText negates the first two rows, turning the text half a turn, while the
			// position entries stay at (1,0.5).
			Helper.AssertAreEqual(new MatrixD2(0, +1, 0, -1, 0, 0, 1, 0.5, 1), dim.TextNode.Transformation.ToMatrixD2(), 1E-12);

			dim.PointA = new Vector2(0, -1);
			// Moving PointA to (0,-1) reverses the order of A and B along the line. Only the
			// position changes, to (0,-0.5)+(1,0)=(1,-0.5); the rotation entries still follow
			// InvertText alone.
			Helper.AssertAreEqual(new MatrixD2(0, +1, 0, -1, 0, 0, 1, -0.5, 1), dim.TextNode.Transformation.ToMatrixD2(), 1E-12);

			dim.InvertText = false;
			Helper.AssertAreEqual(new MatrixD2(0, -1, 0, +1, 0, 0, 1, -0.5, 1), dim.TextNode.Transformation.ToMatrixD2(), 1E-12);
		}


		[TestMethod]
		public void EnsureInvertEnds()
		{
			TextMaterial<Vector2> textMaterial = CreateTextMaterial();
			// The measured width of "TEST" sets how long the dimension must be for the text to fit
			// between the two ends.
			double textWidth = TextNode<Vector2>.TextMeasurement.Measure(
				"TEST", textMaterial.Family, textMaterial.Size, textMaterial.Weight,
				textMaterial.Style, 0, 1).Width;

			Dimension2 dim = new Dimension2(textMaterial);
			dim.Value = "TEST";

			dim.DimensionEndSize = 0.01;
			dim.PointA = new Vector2(0, 0);
			// The length is exactly the text width plus two end sizes, and that still counts as
			// fitting.
			dim.PointB = new Vector2(textWidth + dim.DimensionEndSize * 2, 0);
			dim.OutgoingDirection = new Vector2(0, 0.1);

			dim.EnsureInvertEnds();
			Assert.IsFalse(dim.InvertEnds);

			// At 90% of the text width the text no longer fits, so EnsureInvertEnds sets
			// InvertEnds.
			dim.PointB = new Vector2(textWidth * 0.9 + dim.DimensionEndSize * 2, 0);
			dim.EnsureInvertEnds();
			Assert.IsTrue(dim.InvertEnds);
		}


		[TestMethod]
		public void FillBoundingRegionWithoutTextNode()
		{
			Dimension2 dim = new Dimension2(CreateTextMaterial());
			CompoundBoundingRegion region = new CompoundBoundingRegion();

			dim.FillBoundingRegion(region);
			// Without a Value there is no text node, and nothing is added to the region.
			Assert.AreEqual(0, region.Children.Count);
		}


		[TestMethod]
		public void FillBoundingRegion()
		{
			Dimension2 dim = new Dimension2(CreateTextMaterial());
			CompoundBoundingRegion region = new CompoundBoundingRegion();

			dim.Value = "TEST";
			dim.FillBoundingRegion(region);
			// A Value alone, with zero points, direction and end size, still adds no children.
			Assert.AreEqual(0, region.Children.Count);


			dim.DimensionEndSize = 0.01;
			dim.PointA = new Vector2(0, 0);
			dim.PointB = new Vector2(0.1, 0);
			dim.OutgoingDirection = new Vector2(0, 0.1);

			// The region is cleared before each fill so that each count reflects only that call.
			region.Children.Clear();
			dim.FillBoundingRegion(region);
			Assert.AreEqual(3, region.Children.Count);

			// The x of the centre is the midpoint of 0 and 0.1, and the y lies just above the 0.1
			// outgoing offset.
			Helper.AssertAreEqual(
				new Vector2(0.05, 0.1025), region.BoundingBox.Position, 1E-6);

			Helper.AssertAreEqual(
				new Vector2(0.096, 0.024), region.BoundingBox.HalfSize, 1E-6);

			dim.InvertEnds = true;

			region.Children.Clear();
			dim.FillBoundingRegion(region);
			Assert.AreEqual(3, region.Children.Count);

			// With inverted ends and text to the right, the box shifts right: its centre 0.1454…
			// lies 0.0954… right of the 0.05 midpoint.
			Helper.AssertAreEqual(
				new Vector2(0.145453676470588, 0.100625), region.BoundingBox.Position, 1E-6);

			Helper.AssertAreEqual(
				new Vector2(0.156546323529412, 0.024), region.BoundingBox.HalfSize, 1E-6);

			dim.InvertEndsTextToRight = false;

			region.Children.Clear();
			dim.FillBoundingRegion(region);
			Assert.AreEqual(3, region.Children.Count);

			// Turning InvertEndsTextToRight off mirrors the centre about x=0.05:
			// 0.05-0.0954…=-0.0454…, with the same half size.
			Helper.AssertAreEqual(
				new Vector2(-0.0454536764705882, 0.100625), region.BoundingBox.Position, 1E-6);

			Helper.AssertAreEqual(
				new Vector2(0.156546323529412, 0.024), region.BoundingBox.HalfSize, 1E-6);



			dim.Value = null;
			region.Children.Clear();
			dim.FillBoundingRegion(region);
			// Clearing Value to null leaves no children in the region, even though the geometry is
			// still set.
			Assert.AreEqual(0, region.Children.Count);
		}


		[TestMethod]
		public void BottomValueChangeWillUpdateBottomTextNode()
		{
			Dimension2 dim = new Dimension2(CreateTextMaterial());

			dim.PointA = new Vector2(0, 0);
			dim.PointB = new Vector2(1, 0);
			dim.OutgoingDirection = new Vector2(0, 1);

			// The text node exists only while Value is non-empty. It is created on the first
			// assignment and dropped again when Value is set to "".
			Assert.IsNull(dim.TextNode);

			dim.Value = "value";
			Assert.IsNotNull(dim.TextNode);
			Assert.AreEqual("value", dim.TextNode.Value);

			dim.Value = "";
			Assert.IsNull(dim.TextNode);
		}


		[TestMethod]
		public void Clone()
		{
			TextMaterial<Vector2> textMaterial = CreateTextMaterial();
			double textWidth = TextNode<Vector2>.TextMeasurement.Measure(
				"TEST", textMaterial.Family, textMaterial.Size, textMaterial.Weight,
				textMaterial.Style, 0, 1).Width;

			Dimension2 dim = new Dimension2(textMaterial);
			SurfaceMeshParameters<Vector2> smp = new SurfaceMeshParameters<Vector2>(
				new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 100.0);
			dim.Material = new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Blue), smp);

			dim.PointA = new Vector2();
			dim.PointB = new Vector2(1, 0);
			dim.OutgoingDirection = new Vector2(0, 0.1);
			dim.CornersOffset = 0.001;
			dim.DimensionEndSize = 0.002;
			dim.Value = "asd";

			// The asserts that follow check every configured property, the material references
			// compared with ==, and the child nodes.
			Dimension2 clone = dim.CloneOrDefault(null);
			Assert.AreEqual(dim.Value, clone.Value);
			Assert.AreEqual(dim.PointA, clone.PointA);
			Assert.AreEqual(dim.PointB, clone.PointB);
			Assert.AreEqual(dim.CornersOffset, clone.CornersOffset);
			Assert.AreEqual(dim.DimensionEndSize, clone.DimensionEndSize);
			Assert.AreEqual(dim.DimensionEnd, clone.DimensionEnd);
			Assert.AreEqual(dim.DimensionEndSize, clone.DimensionEndSize);
			Assert.AreEqual(dim.OutgoingDirection, clone.OutgoingDirection);
			Assert.AreEqual(dim.InvertEnds, clone.InvertEnds);
			Assert.AreEqual(dim.InvertEndsTextToRight, clone.InvertEndsTextToRight);
			Assert.AreEqual(dim.InvertText, clone.InvertText);
			Assert.AreEqual(dim.TextInside, clone.TextInside);
			Assert.AreEqual(dim.SkipedLenght, clone.SkipedLenght);
			Assert.AreEqual(dim.CornersOffset, clone.CornersOffset);
			Assert.IsTrue(dim.Material == clone.Material);
			Assert.IsTrue(dim.TextMaterial == clone.TextMaterial);

			Assert.IsNotNull(clone.TextNode);
			Assert.IsNotNull(clone.PointAEndNode);
			Assert.IsNotNull(clone.PointBEndNode);
			Assert.IsNotNull(clone.LinesNode);
			Assert.AreEqual(dim.Children.Count, clone.Children.Count);
			for (int i = 0; i < dim.Children.Count; i++)
			{
				// Each child in the clone is compared with Equals to the child at the same index
				// in the source and must differ from it.
				Assert.AreNotEqual(dim.Children[i], clone.Children[i]);
			}
		}

		[TestInitialize]
		public void Init()
		{
			// This runs before every test. It resets the static measurement, so no test depends on
			// a value left by another.
			TextNode<Vector2>.TextMeasurement = new UnitTestTextMeasurement(0.003);
		}

		[ClassInitialize]
		public static void InitResources(TestContext context)
		{
			// make sure the resources can be loaded at test time
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Resources.ResourceManager);
		}

		/// <summary>
		/// Each call returns a new Arial 16 material, so tests never share one material instance.
		/// </summary>
		private static TextMaterial<Vector2> CreateTextMaterial() => new TextMaterial<Vector2>("Arial", 16);

		private static SurfaceMaterial<Vector2> CreateMaterial()
		{
			SurfaceMeshParameters<Vector2> smp = new SurfaceMeshParameters<Vector2>(
				new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 100.0);
			return new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Red), smp);
		}
	}
}
