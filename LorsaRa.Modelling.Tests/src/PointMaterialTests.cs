/*
 * Tests PointMaterial<Vector2>: a null fill is rejected, and the constructor sets size, shape and
 * fill. Clone returns the same instance. Equality and hash codes depend on the size, the second
 * constructor argument and the brush value. Brushes are separate but equal-valued instances, so
 * matches rest on brush value, not reference.
 */
using System;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class PointMaterialTests
    {
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void InitialziationWithoutFillWillThrow()
        {
            // The material is never used; only the ArgumentNullException for the null fill
            // matters.
            new PointMaterial<Vector2>(1, 2, null);
        }

        [TestMethod]
        public void Initialziation()
        {
            var colorBrush = new ColorBrush(Colors.Blue);
            var material = new PointMaterial<Vector2>(2, 2, colorBrush);

            Assert.AreEqual(2, material.Size);
            // The test expects the second constructor argument 2 to map to Shapes.Diamond.
            Assert.AreEqual(PointMaterial<Vector2>.Shapes.Diamond, material.Shape);
            Assert.AreEqual(colorBrush, material.Fill);
        }

        [TestMethod]
        public void Clone()
        {
            var sourceMaterial = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.White, 1, true));
            var clone = sourceMaterial.Clone();


            // The test requires the very same reference, not a copy.
            Assert.IsTrue(ReferenceEquals(clone as PointMaterial<Vector2>, sourceMaterial));
        }

        [TestMethod]
        public void GetHashCodeTest()
        {
            var sourceMaterial = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.White, 1, true));
            // This differs from sourceMaterial only in the second argument, the shape.
            var sameMaterial = new PointMaterial<Vector2>(1, 1, new ColorBrush(Colors.White, 1, true));
            // Despite its name, this differs only in brush color.
            var otherShape1 = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.Green, 1, true));
            // Despite its name, this differs only in size, 1.1 against 1.
            var otherShape2 = new PointMaterial<Vector2>(1.1, 0, new ColorBrush(Colors.White, 1, true));
            // This has the same values but its own brush instance, so a match depends on brush
            // value rather than identity.
            var equal = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.White, 1, true));

            // The test requires different hash codes for each of these particular pairs, not just
            // unequal objects.
            Assert.AreNotEqual(sourceMaterial.GetHashCode(), sameMaterial.GetHashCode());
            Assert.AreNotEqual(sourceMaterial.GetHashCode(), otherShape1.GetHashCode());
            Assert.AreNotEqual(sourceMaterial.GetHashCode(), otherShape2.GetHashCode());
            Assert.AreEqual(sourceMaterial.GetHashCode(), equal.GetHashCode());
        }

        [TestMethod]
        public void EqualsTest()
        {
            var sourceMaterial = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.White, 1, true));
            var sameMaterial = new PointMaterial<Vector2>(1, 1, new ColorBrush(Colors.White, 1, true));
            var otherShape1 = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.Green, 1, true));
            var otherShape2 = new PointMaterial<Vector2>(1.1, 0, new ColorBrush(Colors.White, 1, true));
            var equal = new PointMaterial<Vector2>(1, 0, new ColorBrush(Colors.White, 1, true));

            // These calls use the static two-argument Equals, so null can be passed on either
            // side.
            Assert.IsFalse(PointMaterial<Vector2>.Equals(sourceMaterial, sameMaterial));
            Assert.IsFalse(PointMaterial<Vector2>.Equals(sourceMaterial, otherShape1));
            Assert.IsFalse(PointMaterial<Vector2>.Equals(sourceMaterial, otherShape2));
            Assert.IsTrue(PointMaterial<Vector2>.Equals(sourceMaterial, equal));

            // A single null side gives false, and two nulls give true.
            Assert.IsFalse(PointMaterial<Vector2>.Equals(sourceMaterial, null));
            Assert.IsFalse(PointMaterial<Vector2>.Equals(null, sourceMaterial));
            Assert.IsTrue(PointMaterial<Vector2>.Equals(null, null));
        }
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // This registers the common resource set once, before the class's tests run.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
        }
    }
}
