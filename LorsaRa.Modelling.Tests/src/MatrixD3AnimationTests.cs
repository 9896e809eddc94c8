/*
 * Tests that a MatrixD3Animation ends exactly on its target matrix once the steps add up to its
 * duration. It checks three cases: identity to a translation, a translation with negative
 * components to another translation, and identity to a rotation.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Animations.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class MatrixD3AnimationTests
    {
        [TestMethod]
        public void MatrixD3Animation()
        {
            var sourceMatrix = MatrixD3.Identity;
            var targetMatrix = MatrixD3.Translation(100, 200, 300);
            var animation = new MatrixD3Animation(sourceMatrix, targetMatrix, 1000);

            // 100 steps of 10 give 1000, which is exactly the duration passed to the constructor,
            // so the animation should be finished.
            for (int i = 0; i < 100; i++)
                animation.Step(10);

            Assert.IsTrue(targetMatrix.Equals(animation.CurrentValue));


            sourceMatrix = MatrixD3.Translation(-100, 0, 5);
            targetMatrix = MatrixD3.Translation(100, -200, 300);
            animation = new MatrixD3Animation(sourceMatrix, targetMatrix, 1000);

            for (int i = 0; i < 100; i++)
                animation.Step(10);

            Assert.IsTrue(targetMatrix.Equals(animation.CurrentValue));


            sourceMatrix = MatrixD3.Identity;
            // A rotation of π/4 about Vector3.E2 checks that the interpolation also reaches a
            // non-translation target.
            targetMatrix = MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4);
            animation = new MatrixD3Animation(sourceMatrix, targetMatrix, 1000);

            for (int i = 0; i < 100; i++)
                animation.Step(10);

            Assert.IsTrue(targetMatrix.Equals(animation.CurrentValue));
        }
    }
}
