/*
 * Tests a factory that places copies of a template scene node along a 3D polyline, one every Step
 * units of path length starting at Offset. Each test sets Polyline, Template, Step, Offset or
 * ItemRotation through setters or initializers and then reads Children directly. The factory must
 * therefore rebuild its children whenever one of these properties changes, with no explicit
 * regenerate call. Positions are checked by transforming the origin with each child's
 * transformation, orientation by transforming a basis vector, and the NaN checks make sure no
 * child gets an undefined matrix.
 */
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Factories;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class D3PolylineNodeFactoryTest
    {
        [TestMethod]
        public void D3PolylineNodeFactoryInitialization()
        {
            // A fresh factory has no path or template, a unit step, zero offset and no children;
            // later tests rely on these defaults when they leave Step or Offset unset.
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory();

            Assert.IsNull(nodeFactory.Polyline);
            Assert.IsNull(nodeFactory.Template);
            Assert.AreEqual(1, nodeFactory.Step);
            Assert.AreEqual(0, nodeFactory.Offset);
            Assert.AreEqual(0, nodeFactory.Children.Count);
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegeneration()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(1.0, 0.0, 0.0), new Vector3(1.0, 0.0, 1.0)})
            };

            // A polyline alone yields no children, so nothing is generated until a template is
            // also set.
            Assert.AreEqual(0, nodeFactory.Children.Count);

            nodeFactory.Template = new SceneNode<Vector3>();

            // Setting the template rebuilds the children; the path is 1 + 1 = 2 units long and the
            // default step of 1 gives the two copies asserted here.
            Assert.AreEqual(2, nodeFactory.Children.Count);

            nodeFactory.Step = 0.1;

            // Changing only Step rebuilds the children again: step 0.1 over the same 2-unit path
            // is expected to give 21 copies, each with a finite matrix.
            Assert.AreEqual(21, nodeFactory.Children.Count);
            Assert.IsFalse(nodeFactory.Children.Any(ch => ch.Transformation.ToMatrixD3().IsNaN()));

            nodeFactory.Offset = 0.5;

            // An offset of 0.5 starts placement half a unit along the path, leaving 1.5 units and
            // 16 copies at step 0.1.
            Assert.AreEqual(16, nodeFactory.Children.Count);
            Assert.IsFalse(nodeFactory.Children.Any(ch => ch.Transformation.ToMatrixD3().IsNaN()));
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegenerationWithDuplicitPoints()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(), new Vector3(1.0, 0.0, 0.0), new Vector3(1.0, 0.0, 0.0), new Vector3(1.0, 0.0, 1.0)})
            };

            Assert.AreEqual(0, nodeFactory.Children.Count);

            nodeFactory.Template = new SceneNode<Vector3>();

            // Every point is repeated, which creates zero-length segments between the duplicates;
            // the expected counts match the test above, so these segments must add no copies.
            Assert.AreEqual(2, nodeFactory.Children.Count);

            nodeFactory.Step = 0.1;

            Assert.AreEqual(21, nodeFactory.Children.Count);
            // A zero-length segment has no direction, and this check makes sure no copy takes a
            // NaN matrix from one.
            Assert.IsFalse(nodeFactory.Children.Any(ch => ch.Transformation.ToMatrixD3().IsNaN()));
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegenerationWithItemRotation()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(2.0, 0.0, 0.0), new Vector3(2.0, 0.0, 1.0)}),
                ItemRotation = MatrixD3.Rotation(Vector3.E2, System.Math.PI * 0.5),
                Step = 1.0,
                Template = new SceneNode<Vector3>()
            };

            // ItemRotation turns each copy 90 degrees about E2, which maps E3 onto (1, 0, 0). The
            // 3-unit path at step 1 gives copies at arc lengths 0, 1 and 2, all along the
            // x-directed first segment with the last at its end, and each must send E3 to (1, 0,
            // 0).
            Assert.AreEqual(3, nodeFactory.Children.Count);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[0].Transformation.TransformVector(Vector3.E3), 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[1].Transformation.TransformVector(Vector3.E3), 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[2].Transformation.TransformVector(Vector3.E3), 1e-12);
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegenerationWithoutOffset()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(2.0, 0.0, 0.0), new Vector3(2.0, 0.0, 1.0), new Vector3(2.0, 0.0, 2.0)}),
                Step = 1.0,
                Template = new SceneNode<Vector3>()
            };

            // The path is 2 + 1 + 1 = 4 units long. Copies land at arc lengths 0, 1, 2 and 3, so
            // the fourth sits one unit up the z-directed second segment and none is placed at the
            // far end (2, 0, 2).
            Assert.AreEqual(4, nodeFactory.Children.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), nodeFactory.Children[0].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[1].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 0.0, 0.0), nodeFactory.Children[2].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 0.0, 1.0), nodeFactory.Children[3].Transformation.TransformPoint(Vector3.Zero), 1e-12);
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegenerationWithOffset()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(2.0, 0.0, 0.0), new Vector3(2.0, 0.0, 1.0), new Vector3(2.0, 0.0, 2.0)}),
                Step = 1.0,
                Offset = 1.0,
                Template = new SceneNode<Vector3>()
            };

            // With Offset 1, the first copy moves to arc length 1 and the others keep the spacing,
            // giving three copies at 1, 2 and 3 instead of four.
            Assert.AreEqual(3, nodeFactory.Children.Count);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[0].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 0.0, 0.0), nodeFactory.Children[1].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 0.0, 1.0), nodeFactory.Children[2].Transformation.TransformPoint(Vector3.Zero), 1e-12);
        }

        [TestMethod]
        public void D3PolylineNodeFactoryRegenerationWithShortFirstSegment()
        {
            PolylineNodeFactory nodeFactory = new PolylineNodeFactory
            {
                Polyline = new Polyline(new[] {new Vector3(), new Vector3(0.25, 0.0, 0.0), new Vector3(2.25, 0.0, 0.0)}),
                Step = 1.0,
                Template = new SceneNode<Vector3>()
            };

            // A first segment shorter than the step carries the rest of the step into the next
            // one, so the copies stay one step apart along the path: at 0, 1 and 2.
            Assert.AreEqual(3, nodeFactory.Children.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), nodeFactory.Children[0].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), nodeFactory.Children[1].Transformation.TransformPoint(Vector3.Zero), 1e-12);
            Helper.AssertAreEqual(new Vector3(2.0, 0.0, 0.0), nodeFactory.Children[2].Transformation.TransformPoint(Vector3.Zero), 1e-12);
        }
    }
}
