/*
 * Tests that Materials.Helper.GetBackgroundColor finds a text material's background in the fill of
 * the surface material inside its content box, and returns null when a text material is built with
 * no arguments. The class setup registers string resources once, before the test builds any
 * material.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class MaterialHelperMethodTests
    {
        [TestMethod]
        public void GetBackgroundColor()
        {
            // A text material built with no arguments gives no background color.
            IColor backgroundColor = Materials.Helper.GetBackgroundColor<Vector2>(new TextMaterial<Vector2>());
            Assert.IsNull(backgroundColor);

            var surfaceParameters = new SurfaceMeshParameters<Vector2>(new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 100);

            // The text is white and the surface material is red, so the red result shows the
            // helper reads the content box's surface fill, not the text color.
            backgroundColor = Materials.Helper.GetBackgroundColor<Vector2>(new TextMaterial<Vector2>("Arial", 24, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None, null, Colors.White, new ContentBox<Vector2>(Size2.Zero, RelativePositions.Origin, Alignment.Near, Alignment.Near, 0, new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Red), surfaceParameters))));
            Assert.AreEqual(Colors.Red, backgroundColor);
        }
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // MSTest runs this once before any test in the class.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
        }
    }
}
