/*
 * Checks that the static TextMaterial<Vector2>.Equals compares text materials argument by
 * argument. The test builds a baseline material and one variant for each constructor argument,
 * each differing from the baseline in a single value. Every variant must compare unequal, while a
 * copy built from identical arguments must compare equal; the null cases are checked too. Class
 * initialization prepares the dash styles and string resources before any test runs. A second
 * class supplies a text measurement that depends only on character count and font size.
 */
using System;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Concurrent;
using LorsaRa.Common.Properties;

using LorsaRa.Modelling.Materials;

using LorsaRa.Modelling.Scene.Materials;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Tests {
    /// <summary>
    /// Holds EqualsTest plus the one-time class setup it depends on.
    /// </summary>
    [TestClass]
    public class TextMaterialTests {

        #region [====== Methods, Part 2 ======]

        #region [=== Tests ===]

        /// <summary>
        /// The material variants are all built before any assertion, so a constructor that rejects
        /// an argument fails the test before equality is ever checked.
        /// </summary>
        [TestMethod]
        public void EqualsTest() {
            // Every curve and surface material below shares this one parameters instance, so mesh
            // parameters never account for a difference between two text materials.
            var curveMeshParameters = new SurfaceMeshParameters<Vector2>(
                 new UniformParametricCurveMesher(1),
                 new UniformParametricSurfaceMesher(1, false),
                 100);
            new SurfaceMeshParameters<Vector2>(
                 new UniformParametricCurveMesher(1),
                 new UniformParametricSurfaceMesher(1.1, false),
                 100);
            // materialA is the curve material used by every text material except dataBrush.
            var materialA = new CurveMaterial<Vector2>(
                    1.1, new ColorBrush(Colors.White, 1, true), CurveDashStyles.Solid, curveMeshParameters);
            // Differs from materialA only in the first argument, 1.2 against 1.1, so dataBrush
            // shows that equality compares the curve material passed in.
            var materialB = new CurveMaterial<Vector2>(
                    1.2, new ColorBrush(Colors.White, 1, true), CurveDashStyles.Solid, curveMeshParameters);
            // surfaceMaterial is the content box background for every text material except
            // dataSurface.
            var surfaceMaterial = new SurfaceMaterial<Vector2>(
                    SurfaceModes.WireFrame, new ColorBrush(Colors.Green), curveMeshParameters,
                    materialA);
            // Differs from surfaceMaterial only in the mode, Mesh against WireFrame, so
            // dataSurface shows that equality reaches into the content box background.
            var surfaceMaterial2 = new SurfaceMaterial<Vector2>(
                    SurfaceModes.Mesh, new ColorBrush(Colors.Green), curveMeshParameters,
                    materialA);

            // Baseline: Arial, size 10, normal stretch, style and weight, no decoration,
            // materialA, black, and a zero-size centered box with padding 10 and surfaceMaterial
            // as background.
            var data = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the font size, 10 to 11; the family string is still "Arial".
            var dataFontFamily = new TextMaterial<Vector2>(
                "Arial", 11, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the stretch, to Expanded.
            var dataFontStretches = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Expanded, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the style, to Italic.
            var dataFontStyles = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Italic,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the weight, to Black.
            var dataFontWeights = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Black, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the decoration, to Underline.
            var dataFontDeco = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.Underline, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the curve material, materialA to materialB.
            var dataBrush = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialB, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the color, Black to Orange.
            var dataColor = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Orange,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the box size, from Size2.Zero to width 1 and height 0, so a change in
            // one component must be enough to break equality.
            var dataSize = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(new Size2(1, 0), RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the relative position, MiddleCenter to BottomCenter.
            var dataRP = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.BottomCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the first alignment, Center to Near.
            var dataAH = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Near, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Changes only the second alignment, Center to Far.
            var dataAV = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Far,
                padding: 10, background: surfaceMaterial));

            // Changes only the padding, 10 to 11.
            var dataMargin = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 11, background: surfaceMaterial));

            // Changes only the background, surfaceMaterial to surfaceMaterial2.
            var dataSurface = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial2));

            // Built from the same arguments and the same materialA and surfaceMaterial instances
            // as the baseline. A true result therefore shows that two separately constructed text
            // materials with matching contents are equal.
            var dataEqual = new TextMaterial<Vector2>(
                "Arial", 10, FontStretches.Normal, FontStyles.Normal,
                FontWeights.Normal, TextDecorations.None, materialA, Colors.Black,
                new ContentBox<Vector2>(Size2.Zero, RelativePositions.MiddleCenter, Alignment.Center, Alignment.Center,
                padding: 10, background: surfaceMaterial));

            // Each assertion pairs the baseline with one variant, so a failure names the argument
            // that equality ignores.
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataFontFamily));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataFontStretches));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataFontStyles));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataFontWeights));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataFontDeco));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataBrush));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataColor));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataSize));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataRP));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataAH));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataAV));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataMargin));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, dataSurface));
            Assert.IsTrue(TextMaterial<Vector2>.Equals(data, dataEqual));
            // With exactly one argument null, the result must be false whichever side holds the
            // null.
            Assert.IsFalse(TextMaterial<Vector2>.Equals(data, null));
            Assert.IsFalse(TextMaterial<Vector2>.Equals(null, data));
            // Two nulls count as equal.
            Assert.IsTrue(TextMaterial<Vector2>.Equals(null, null));


        }

        #endregion

        #endregion

        #region [====== Init ======]

        /// <summary>
        /// MSTest runs this once, before any test in the class.
        /// </summary>
        [ClassInitialize]
        public static void Init(TestContext testContext) {
            // Runs here so that CurveDashStyles is set up before EqualsTest reads
            // CurveDashStyles.Solid.
            CurveDashStyles.Init(1, 0.1);
            // Registers the shared resource manager with ResourceValue<string>, so string resource
            // lookups made while materials are built can resolve.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
        }

        #endregion

    }

    /// <summary>
    /// A measurement with fixed proportions, so sizes can be predicted exactly without real font
    /// metrics.
    /// </summary>
    public class UnitTestTextMeasurement : ITextMeasurement {
        /// <summary>
        /// The factor that turns font size into both character width and line height.
        /// </summary>
        private double _ratio;
        /// <summary>
        /// The ratio defaults to 0.003 when no value is given.
        /// </summary>
        public UnitTestTextMeasurement(double ratio = 0.003) { _ratio = ratio; }

        /// <summary>
        /// Only the text length, the font size and _ratio affect the result; the family, weight,
        /// style, dpi and fontRatio are ignored. For example, "Hello" at size 10 with the default
        /// ratio measures 5 × 10 × 0.003 = 0.15 wide and 10 × 0.003 = 0.03 high.
        /// </summary>
        public Size2 Measure(string text, string fontFamily, double fontSize,
            FontWeights fontWeight, FontStyles fontStyle, double dpi = 0, double fontRatio = 1.0) {
            // Null text measures zero in both directions, whereas an empty string still gets a
            // height of fontSize × _ratio and only its width is zero.
            if (text == null) return new Size2(0, 0);
            return new Size2(text.Length * fontSize * _ratio, fontSize * _ratio);
        }
    }


}
