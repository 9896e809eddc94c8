/*
 * Unit tests for ColorBrush: the one-argument constructor's defaults, rejection of a null color,
 * and that Equals and GetHashCode depend on the color, the opacity and the third constructor
 * argument.
 */
using LorsaRa.Common.Properties;
using LorsaRa.Modelling.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using AC = LorsaRa.Common.Colors;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class ColorBrushTests
    {
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // ClassInitialize runs once before any test in the class, so this resource set is
            // registered before any ColorBrush below is built.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
        }

        [TestMethod]
        public void Initialization()
        {
            AC.ColorSRGB color = new AC.ColorSRGB(100, 125, 75);
            ColorBrush brush = new ColorBrush(color);

            Assert.AreEqual(color, brush.Color);
            // With one argument the brush gets opacity 1 and depth testing on. The other tests
            // pass these same values explicitly to build the baseline f1.
            Assert.AreEqual(1, brush.Opacity);
            Assert.IsTrue(brush.EnableDepthTest);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void InitializationWithoutColor()
        {
            ColorBrush brush = new ColorBrush(null);
        }

        [TestMethod]
        public void GetHashCodeTest()
        {
            var f1 = new ColorBrush(AC.Colors.White, 1, true);
            var f2 = new ColorBrush(AC.Colors.White, 0.5, true);
            var f3 = new ColorBrush(AC.Colors.Green, 1, true);
            var f4 = new ColorBrush(AC.Colors.White, 1, false);
            var f5 = new ColorBrush(AC.Colors.White, 1, true);

            // f2, f3 and f4 each change one constructor argument from f1 (the second, first and
            // third, in that order), so each must change the hash. f5 repeats f1 and must match
            // it.
            Assert.AreNotEqual(f1.GetHashCode(), f2.GetHashCode());
            Assert.AreNotEqual(f1.GetHashCode(), f3.GetHashCode());
            Assert.AreNotEqual(f1.GetHashCode(), f4.GetHashCode());
            Assert.AreEqual(f1.GetHashCode(), f5.GetHashCode());
        }

        [TestMethod]
        public void EqualsTest()
        {
            var f1 = new ColorBrush(AC.Colors.White, 1, true);
            var f2 = new ColorBrush(AC.Colors.White, 0.5, true);
            var f3 = new ColorBrush(AC.Colors.Green, 1, true);
            var f4 = new ColorBrush(AC.Colors.White, 1, false);
            var f5 = new ColorBrush(AC.Colors.White, 1, true);
            ColorBrush f6 = null;

            Assert.AreNotEqual(f1, f2);
            Assert.AreNotEqual(f1, f3);
            Assert.AreNotEqual(f1, f4);
            // Comparing with a null brush must return unequal rather than throw.
            Assert.AreNotEqual(f1, f6);
            Assert.AreEqual(f1, f5);
        }
    }
}
