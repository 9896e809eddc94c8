/*
 * Tests a 3D factory that fills its children with copies of a template laid out in rings. It
 * checks the defaults and how the child count follows the angle step, the inner padding and the
 * ring width, with the children rebuilt as soon as a property is set.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math;
using System.Linq;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class D3CircularNodeFactory
    {
        [TestMethod]
        public void Initialization()
        {
            CircularNodeFactory factory = new CircularNodeFactory();
            Assert.IsNull(factory.Template);
            Assert.AreEqual(1, factory.WidthStep);
            Assert.AreEqual(0.5, factory.InnerPadding);
            Assert.AreEqual(AngleHelper.DegreeToRadian(15), factory.AngleStep);
            Assert.AreEqual(2, factory.WidthCount);
        }

        [TestMethod]
        public void Regeneration()
        {
            CircularNodeFactory factory = new CircularNodeFactory();
            factory.Template = new SceneNode<Vector3>();
            // The expected counts fit two rings of ceil(360/angle) copies each. At 15 degrees,
            // 360/15 = 24, times 2 = 48. At 25 degrees, 14.4 rounds up to 15, giving 30.
            Assert.AreEqual(48, factory.Children.Count);
            factory.AngleStep = AngleHelper.DegreeToRadian(25);
            Assert.AreEqual(30, factory.Children.Count);
            factory.InnerPadding = 0;
            // With zero padding one ring yields a single copy, so 1 + 15 = 16. At 55 degrees the
            // same pattern gives 7 + 7 = 14, and 1 + 7 = 8 at zero padding.
            Assert.AreEqual(16, factory.Children.Count);
            factory.InnerPadding = 0.1;
            Assert.AreEqual(30, factory.Children.Count);
            factory.WidthStep = 0.5;
            // Halving the ring width leaves the count at 30, so the spacing between rings does not
            // change how many copies each ring gets.
            Assert.AreEqual(30, factory.Children.Count);
            factory.AngleStep = AngleHelper.DegreeToRadian(55);
            Assert.AreEqual(14, factory.Children.Count);
            factory.InnerPadding = 0;
            Assert.AreEqual(8, factory.Children.Count);
        }

        [TestMethod]
        public void RegenerationWithNegativeInnerPadding()
        {
            CircularNodeFactory factory = new CircularNodeFactory();
            factory.Template = new SceneNode<Vector3>();
            // A negative padding gives no centre copy, so both rings get their 24 copies.
            factory.InnerPadding = -0.5;
            Assert.AreEqual(48, factory.Children.Count);
        }
    }
}
