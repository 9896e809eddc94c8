/*
 * Checks the values a Trackball starts with, from the default constructor and from the one that
 * takes a center, a working-plane normal and a plane distance.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    [TestClass]
    public class TrackballTests
    {
        [TestMethod]
        public void Initialization()
        {
            var trackball = new Trackball();

            Assert.AreEqual(new Vector3(0, 0, 1), trackball.WorkingPlaneNormal);
            Assert.AreEqual(Vector3.Zero, trackball.Center);
            Assert.AreEqual(0, trackball.WorkingPlaneD);
            Assert.AreEqual(MatrixD3.Identity, trackball.Transform);
            Assert.AreEqual(45, trackball.RotationStepSize);
            Assert.AreEqual(0.005, trackball.ScaleStepSize);
            Assert.AreEqual(1, trackball.TranslationStepSize);
            Assert.IsTrue(trackball.UseStepSize);

            // The arguments are center, normal and D in that order. The asserts show that only
            // those three change, while the identity transform, the 45, 0.005 and 1 step sizes,
            // and UseStepSize keep their defaults.
            trackball = new Trackball(new Vector3(1, 2, 3), new Vector3(1, 0, 0), 0.5);

            Assert.AreEqual(new Vector3(1, 0, 0), trackball.WorkingPlaneNormal);
            Assert.AreEqual(new Vector3(1, 2, 3), trackball.Center);
            Assert.AreEqual(0.5, trackball.WorkingPlaneD);
            Assert.AreEqual(MatrixD3.Identity, trackball.Transform);
            Assert.AreEqual(45, trackball.RotationStepSize);
            Assert.AreEqual(0.005, trackball.ScaleStepSize);
            Assert.AreEqual(1, trackball.TranslationStepSize);
            Assert.IsTrue(trackball.UseStepSize);
        }
    }
}
