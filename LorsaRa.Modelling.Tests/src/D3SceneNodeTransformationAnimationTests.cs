/*
 * Tests an animation that drives a scene node's transformation from its current value toward a
 * target matrix over a duration. Construction captures the node's transformation as the start
 * value. Step advances the elapsed time and writes the interpolated matrix both to the node and to
 * CurrentValue. Reset replaces the start and target values without writing to the node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Animations.D3;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class D3SceneNodeTransformationAnimationTests
    {
        [TestMethod]
        public void Initialization()
        {
            SceneNode<Vector3> node = new SceneNode<Vector3>();

            // A new node has the identity transformation, and that becomes OriginalValue; 200 is
            // the duration in the same units that Step takes.
            SceneNodeTransformationAnimation animation = new SceneNodeTransformationAnimation(node, MatrixD3.Translation(1.0, 2.0, 3.0), 200.0);

            Assert.AreEqual((object)node, (object)animation.AnimatedObject);
            Assert.AreEqual(200.0, animation.TransformationAnimation.Duration, 1e-12);

            Helper.AssertAreEqual(MatrixD3.Translation(1.0, 2.0, 3.0), animation.TransformationAnimation.TargetValue, 1e-12);
            Helper.AssertAreEqual(MatrixD3.Identity, animation.TransformationAnimation.OriginalValue, 1e-12);
        }

        [TestMethod]
        public void Step()
        {
            SceneNode<Vector3> node = new SceneNode<Vector3>();
            SceneNodeTransformationAnimation animation = new SceneNodeTransformationAnimation(node, MatrixD3.Translation(1.0, 2.0, 3.0), 200.0);

            // Half the duration has passed, so the translation is half of (1, 2, 3), which is
            // (0.5, 1, 1.5), on the node and in CurrentValue alike.
            animation.Step(100.0);

            Helper.AssertAreEqual(MatrixD3.Translation(0.5, 1.0, 1.5), node.Transformation.ToMatrixD3(), 1e-12);
            Helper.AssertAreEqual(MatrixD3.Translation(0.5, 1.0, 1.5), animation.TransformationAnimation.CurrentValue, 1e-12);

            // The second step brings the elapsed time to 200, equal to the duration, so the node
            // reaches the target exactly and IsDone turns true.
            animation.Step(100.0);

            Helper.AssertAreEqual(MatrixD3.Translation(1.0, 2.0, 3.0), node.Transformation.ToMatrixD3(), 1e-12);
            Helper.AssertAreEqual(MatrixD3.Translation(1.0, 2.0, 3.0), animation.TransformationAnimation.CurrentValue, 1e-12);
            Assert.IsTrue(animation.IsDone);
        }

        [TestMethod]
        public void Reset()
        {
            SceneNode<Vector3> node = new SceneNode<Vector3>();
            SceneNodeTransformationAnimation animation = new SceneNodeTransformationAnimation(node, MatrixD3.Translation(1.0, 2.0, 3.0), 200.0);

            animation.Step(100.0);

            Helper.AssertAreEqual(MatrixD3.Translation(0.5, 1.0, 1.5), node.Transformation.ToMatrixD3(), 1e-12);
            Helper.AssertAreEqual(MatrixD3.Translation(0.5, 1.0, 1.5), animation.TransformationAnimation.CurrentValue, 1e-12);

            // Reset only sets new endpoints: the node keeps the halfway value written by the
            // earlier step, as the next asserts check.
            animation.Reset(MatrixD3.Translation(5.0, 5.0, 5.0), MatrixD3.Translation(20.0, 20.0, 20.0));

            Helper.AssertAreEqual(MatrixD3.Translation(0.5, 1.0, 1.5), node.Transformation.ToMatrixD3(), 1e-12);
            Helper.AssertAreEqual(MatrixD3.Translation(5.0, 5.0, 5.0), animation.TransformationAnimation.OriginalValue, 1e-12);
            Helper.AssertAreEqual(MatrixD3.Translation(20.0, 20.0, 20.0), animation.TransformationAnimation.TargetValue, 1e-12);
        }
    }
}
