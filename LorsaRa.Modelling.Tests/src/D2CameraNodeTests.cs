/*
 * Unit tests for the 2D camera node, each building a fresh CameraNode from a width and checking
 * its width, transformation and view after one or more calls. The Zoom test reuses a single node,
 * so every step's expectations start from the state the previous call left behind.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
	[TestClass]
	public class D2CameraNodeTests
	{
		[TestMethod]
		public void Initialization()
		{
			var node = new CameraNode(1.5);
			Assert.AreEqual(1.5, node.Width);
		}

		/// <summary>
		/// Zoom calls run in sequence on one node. A null box or a zero-size box leaves the width
		/// unchanged, and the box's first vector becomes the translation in the matrix's last row.
		/// </summary>
		[TestMethod]
		public void Zoom()
		{
			var node = new CameraNode(2.0);
			node.Zoom(null, Vector2.Zero, SizeModes3D.XYZ, 1.0);
			Assert.AreEqual(2.0, node.Width);
			Helper.AssertAreEqual(MatrixD2.Identity, node.Transformation.ToMatrixD2(), 0.0001);

			node.Zoom(new BoundingBox(Vector2.Zero, Vector2.Zero), Vector2.Zero, SizeModes3D.XYZ, 1.0);
			Assert.AreEqual(2.0, node.Width);
			Helper.AssertAreEqual(MatrixD2.Identity, node.Transformation.ToMatrixD2(), 0.0001);

			node.Zoom(new BoundingBox(new Vector2(1, 2), Vector2.Zero), Vector2.Zero, SizeModes3D.XYZ, 1.0);
			Assert.AreEqual(2.0, node.Width);
			Helper.AssertAreEqual(new MatrixD2(1, 0, 0, 0, 1, 0, 1, 2, 1), node.Transformation.ToMatrixD2(), 0.0001);

			// With factor 1 the expected width is twice the box's larger extent: (2,2) gives 4,
			// and (2,4) later gives 8.
			node.Zoom(new BoundingBox(new Vector2(2, 3), new Vector2(2, 2)), Vector2.Zero, SizeModes3D.XYZ, 1.0);
			Assert.AreEqual(4.0, node.Width);
			Helper.AssertAreEqual(new MatrixD2(1, 0, 0, 0, 1, 0, 2, 3, 1), node.Transformation.ToMatrixD2(), 0.0001);

			node.Zoom(new BoundingBox(new Vector2(4, 1), new Vector2(2, 2)), Vector2.Zero, SizeModes3D.XYZ, 1.5);
			Assert.AreEqual(6, node.Width);
			Helper.AssertAreEqual(new MatrixD2(1, 0, 0, 0, 1, 0, 4, 1, 1), node.Transformation.ToMatrixD2(), 0.0001);

			node.Zoom(new BoundingBox(new Vector2(-2, 2), new Vector2(2, 2)), Vector2.Zero, SizeModes3D.XYZ, 0.5);

			Assert.AreEqual(4, node.Width);
			Helper.AssertAreEqual(new MatrixD2(1, 0, 0, 0, 1, 0, -2, 2, 1), node.Transformation.ToMatrixD2(), 0.0001);

			node.Zoom(new BoundingBox(new Vector2(3, 3), new Vector2(2, 4)), Vector2.Zero, SizeModes3D.XYZ, 1);
			Assert.AreEqual(8, node.Width);
			Helper.AssertAreEqual(new MatrixD2(1, 0, 0, 0, 1, 0, 3, 3, 1), node.Transformation.ToMatrixD2(), 0.0001);
		}

		/// <summary>
		/// The expected height is width divided by the argument: 2 / 1.25 = 1.6 and 2 / 0.5 = 4.
		/// </summary>
		[TestMethod]
		public void GetViewportSize()
		{
			var node = new CameraNode(2);
			Assert.AreEqual(new Size2(2, 2), node.GetViewportSize(1));
			Assert.AreEqual(new Size2(2, 1.6), node.GetViewportSize(1.25));
			Assert.AreEqual(new Size2(2, 4), node.GetViewportSize(0.5));
		}

		[TestMethod]
		public void GetView()
		{
			var node = new CameraNode(2.0);
			Assert.IsNotNull(node.View);
			Assert.IsTrue(node.View.IsIdentity);

			// The view is expected to undo the camera's transformation, so translating by (2,3)
			// should give a view offset of (-2,-3).
			node.Transform(MatrixD2.Translation(2, 3));
			var view = (MatrixD2)node.View;

			Assert.AreEqual(-2, view.Offset.X1, 1e-12);
			Assert.AreEqual(-3, view.Offset.X2, 1e-12);
		}
	}
}
