/*
 * Checks CurveDashStyle's stored offset and dashes, its IsSolid result and its DashesSum for three
 * combinations of offset and dash array.
 */
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using M = LorsaRa.Math.LinearAlgebra;
using MG = LorsaRa.Math.LinearAlgebra.Geometry;
using MG2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using AS = LorsaRa.Common.Collections;
using ACC = LorsaRa.Common.Colors;
using LorsaRa.Common.Properties;
using AC = LorsaRa;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class CurveDashStyleTests
    {
        [TestMethod]
        public void CurveDashStyle()
        {
            var style = new LorsaRa.Modelling.Materials.CurveDashStyle(0, Array.Empty<double>());

            Assert.AreEqual(0, style.Offset);
            Assert.IsNotNull(style.Dashes);
            Assert.AreEqual(0, style.Dashes.Length);
            // Offset 0 with no dashes counts as solid, and the sum of an empty dash array is 0.
            Assert.IsTrue(style.IsSolid());
            Assert.AreEqual(0, style.DashesSum());

            style = new LorsaRa.Modelling.Materials.CurveDashStyle(1.3, Array.Empty<double>());

            Assert.AreEqual(1.3, style.Offset);
            Assert.IsNotNull(style.Dashes);
            Assert.AreEqual(0, style.Dashes.Length);
            // A nonzero offset alone makes the style non-solid, even with no dashes.
            Assert.IsFalse(style.IsSolid());
            Assert.AreEqual(0, style.DashesSum());

            style = new LorsaRa.Modelling.Materials.CurveDashStyle(1.3, new double[] { 2, 3, 4 });

            Assert.AreEqual(1.3, style.Offset);
            Assert.IsNotNull(style.Dashes);
            Assert.AreEqual(3, style.Dashes.Length);
            Assert.IsFalse(style.IsSolid());
            // DashesSum adds the dash lengths: 2 + 3 + 4 = 9.
            Assert.AreEqual(9, style.DashesSum());
        }
    }
}
