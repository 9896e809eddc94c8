/*
 * Tests the static helpers of the Dwg importer against WW.Cad model objects. It checks
 * drawing-unit ratios to meters, layer import and visibility, line-weight resolution through
 * entity and layer fallbacks, and colour conversion for both Color and EntityColor. Tests with
 * ExpectedException assert that ByLayer, ByBlock and default-constructed colours are rejected
 * rather than converted. The constructor fills two fields with mesh parameters and a two-entry
 * material list before any test runs.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra.Matrices;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Spatial.Culture;
using LorsaRa.Studies.FEM;
using LorsaRa.Studies.FEM.Elements;
using LorsaRa.Studies.FEM.Supports;
using LorsaRa.Modelling.IO;
using LorsaRa.Modelling.Parametric.FEM;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public partial class DwgTests
    {
        /// <summary>
        /// MSTest builds a new instance for each test method, so these fields are rebuilt before
        /// every test rather than shared between them.
        /// </summary>
        private SurfaceMeshParameters<Vector3> _meshParameters;
        private List<CurveMaterial<Vector3>> _materials;

        public DwgTests()
        {
            _meshParameters = new SurfaceMeshParameters<Vector3>(
                new UniformParametricCurveMesher(1.0),
                new UniformParametricSurfaceMesher(1.0, false),
                100.0);

            // Order matters to anything indexing this list: the thin red material is at index 0
            // and the thick green one at index 1.
            _materials = new List<CurveMaterial<Vector3>>();
            _materials.Add(CreateThinRedMaterial());
            _materials.Add(CreateThickGreenMaterial());
        }

        [TestMethod]
        public void UnitConversionRatio()
        {
            // Each expected value is meters per drawing unit, so Millimeters gives 0.001. The
            // absolute tolerance of 1E-12 means large ratios such as Astronomical or Parsecs must
            // match the written constant essentially exactly.
            Assert.AreEqual(1E-06  , Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Angstroms), 1E-12);
            Assert.AreEqual(149597870691, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Astronomical), 1E-12);
            Assert.AreEqual(0.01, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Centimeters), 1E-12);
            Assert.AreEqual(0.1, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Decimeters), 1E-12);
            Assert.AreEqual(10, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Dekameters), 1E-12);
            Assert.AreEqual(0.3048, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Feet), 1E-12);
            Assert.AreEqual(1E9, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Gigameters), 1E-12);
            Assert.AreEqual(100, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Hectometers), 1E-12);
            Assert.AreEqual(0.0254, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Inches), 1E-12);
            Assert.AreEqual(1000, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Kilometers), 1E-12);
            Assert.AreEqual(9.461E15, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.LightYears), 1E-12);
            Assert.AreEqual(1, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Meters), 1E-12);
            Assert.AreEqual(2.54E-08, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Microinches), 1E-12);
            Assert.AreEqual(1E-06, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Microns), 1E-12);
            // The expected mile ratio is the rounded 1609.4, so any more precise constant in the
            // converter would fail this assertion.
            Assert.AreEqual(1609.4, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Miles), 1E-12);
            Assert.AreEqual(0.001, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Millimeters), 1E-12);
            Assert.AreEqual(2.54E-05, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Mils), 1E-12);
            Assert.AreEqual(1E-09, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Nanometers), 1E-12);
            Assert.AreEqual(3.0857E16, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Parsecs), 1E-12);
            // Unspecified yields 0, not the identity ratio 1 that Meters gives.
            Assert.AreEqual(0, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Unspecified), 1E-12);
            Assert.AreEqual(0.9144, Dwg.UnitConversionRatio(WW.Cad.Model.DrawingUnits.Yards), 1E-12);
        }

        [TestMethod]
        public void ImportLayers()
        {
            // A fresh DxfModel already holds the default layer named "0", which is why the first
            // import finds exactly one layer.
            var WWModel = new WW.Cad.Model.DxfModel();

            var layers = Dwg.ImportLayers(WWModel);
            Assert.AreEqual(1, layers.Count);
            // The returned map is keyed by the source DxfLayer object, so lookups go through the
            // entries of WWModel.Layers rather than by name.
            Assert.AreEqual("0", layers[WWModel.Layers[0]].Name);
            Assert.IsTrue( layers[WWModel.Layers[0]].IsVisible);
            
            WWModel.Layers.Add(new WW.Cad.Model.Tables.DxfLayer("First"));
            WWModel.Layers.Add(new WW.Cad.Model.Tables.DxfLayer("Second"));
            WWModel.Layers.Add(new WW.Cad.Model.Tables.DxfLayer("Third"));

            // Index 2 is "Second" and index 3 is "Third", because "0" stays at index 0. A disabled
            // layer and a frozen layer both come out invisible.
            WWModel.Layers[2].Enabled = false;
            WWModel.Layers[3].Frozen = true;

            // Re-importing after the additions returns a map with all four layers, and each
            // layer's visibility is computed from its flags at that moment.
            layers = Dwg.ImportLayers(WWModel);
            Assert.AreEqual(4, layers.Count);
            Assert.AreEqual("0", layers[WWModel.Layers[0]].Name);
            Assert.AreEqual("First", layers[WWModel.Layers[1]].Name);
            Assert.AreEqual("Second", layers[WWModel.Layers[2]].Name);
            Assert.AreEqual("Third", layers[WWModel.Layers[3]].Name);

            Assert.IsTrue( layers[WWModel.Layers[0]].IsVisible);
            Assert.IsTrue( layers[WWModel.Layers[1]].IsVisible);
            Assert.IsFalse(layers[WWModel.Layers[2]].IsVisible);
            Assert.IsFalse(layers[WWModel.Layers[3]].IsVisible);
        }

        [TestMethod]
        public void ConvertLineWeight()
        {
            // Explicit weights in the DXF standard list up to 106 all clamp to 1.0. From 120
            // upward the result is the weight divided by 100, so 158 gives 1.58.
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(0, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(5, null, null));
            // 09 is plain decimal 9 in C#, which has no octal literals, so this checks the
            // standard weight 9.
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(09, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(13, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(15, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(18, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(20, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(25, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(30, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(35, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(40, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(50, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(53, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(60, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(70, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(80, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(90, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(100, null, null));
            Assert.AreEqual(1.0, Dwg.ConvertLineWeight(106, null, null));
            Assert.AreEqual(1.20, Dwg.ConvertLineWeight(120, null, null));
            Assert.AreEqual(1.40, Dwg.ConvertLineWeight(140, null, null));
            Assert.AreEqual(1.58, Dwg.ConvertLineWeight(158, null, null));
            Assert.AreEqual(2.00, Dwg.ConvertLineWeight(200, null, null));
            Assert.AreEqual(2.11, Dwg.ConvertLineWeight(211, null, null));
            // 205 and 10 are not standard DXF weights, and -100 is not one of the special codes.
            // All three fall back to 1.0 instead of being scaled.
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(205, null, null));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(010, null, null));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-100, null, null));

            WW.Cad.Model.Tables.DxfLayer lay = new WW.Cad.Model.Tables.DxfLayer();
            lay.LineWeight = 140;
            // A weight of -1 defers to the layer argument: a layer weight of 140 gives 1.40, and a
            // null layer gives the default 1.0.
            Assert.AreEqual(1.40, Dwg.ConvertLineWeight(-1, null, lay));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-1, null, null));

            WW.Cad.Model.Entities.DxfInsert ent = new WW.Cad.Model.Entities.DxfInsert();
            ent.LineWeight = 158;
            // A weight of -2 defers to the entity's own LineWeight, so 158 wins over the passed
            // layer's 140. With a null entity the result is 1.0 even though a layer is passed.
            Assert.AreEqual(1.58, Dwg.ConvertLineWeight(-2, ent, lay));
            Assert.AreEqual(1.58, Dwg.ConvertLineWeight(-2, ent, null));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-2, null, null));

            WW.Cad.Model.Tables.DxfLayer lay2 = new WW.Cad.Model.Tables.DxfLayer();
            lay2.LineWeight = 211;
            ent = new WW.Cad.Model.Entities.DxfInsert();
            // The entity's -1 is resolved against the entity's own Layer (211), not the layer
            // argument (140), which is why both calls below give 2.11.
            ent.Layer = lay2;
            ent.LineWeight = -1;
            Assert.AreEqual(2.11, Dwg.ConvertLineWeight(-2, ent, lay));
            Assert.AreEqual(2.11, Dwg.ConvertLineWeight(-2, ent, null));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-2, null, null));

            ent = new WW.Cad.Model.Entities.DxfInsert();
            // An entity at -1 with no Layer of its own gives 1.00 even when lay (140) is passed,
            // so the layer argument is not used along this chain.
            ent.LineWeight = -1;
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-2, ent, lay));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-2, ent, null));
            Assert.AreEqual(1.00, Dwg.ConvertLineWeight(-2, null, null));
        }

        [TestMethod]
        public void ConvertColor()
        {
            // Palette indices map to fixed sRGB values, for example index 1 gives (255,0,0). An
            // RGB colour passes through unchanged.
            Assert.AreEqual(new ColorSRGB(255,0,0), Dwg.ConvertColor(WW.Cad.Model.Color.CreateFromColorIndex(1)));
            Assert.AreEqual(new ColorSRGB(128, 128, 128), Dwg.ConvertColor(WW.Cad.Model.Color.CreateFromColorIndex(8)));
            Assert.AreEqual(new ColorSRGB(102, 204, 178), Dwg.ConvertColor(WW.Cad.Model.Color.CreateFromColorIndex(123)));
            Assert.AreEqual(new ColorSRGB( 10, 20, 30), Dwg.ConvertColor(WW.Cad.Model.Color.CreateFromRgb(10, 20, 30)));
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertColorWithInvalidTypeWillThrow()
        {
            // A default-constructed Color is neither indexed nor RGB, so conversion throws. The
            // Assert.AreEqual never completes.
            Assert.AreEqual(new ColorSRGB(0, 0, 0), Dwg.ConvertColor(new WW.Cad.Model.Color()));
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertByLayerColorWillThrow()
        {
            // ConvertColor does not resolve ByLayer itself and throws, so callers must substitute
            // the layer's colour before converting.
            Dwg.ConvertColor(WW.Cad.Model.Color.ByLayer);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertByBlockColorWillThrow()
        {
            // ByBlock is likewise left to the caller and throws here.
            Dwg.ConvertColor(WW.Cad.Model.Color.ByBlock);
        }

        [TestMethod]
        public void ConvertEntityColor()
        {
            // EntityColor goes through its own converter but must give the same sRGB results as
            // the matching Color cases above.
            Assert.AreEqual(new ColorSRGB(255, 0, 0), Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.CreateFromColorIndex(1)));
            Assert.AreEqual(new ColorSRGB(128, 128, 128), Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.CreateFromColorIndex(8)));
            Assert.AreEqual(new ColorSRGB(102, 204, 178), Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.CreateFromColorIndex(123)));
            Assert.AreEqual(new ColorSRGB(10, 20, 30), Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.CreateFromRgb(10, 20, 30)));
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertEntityColorWithInvalidTypeWillThrow()
        {
            // A default EntityColor has no index or RGB value and is expected to throw
            // InvalidOperationException.
            Assert.AreEqual(new ColorSRGB(0, 0, 0), Dwg.ConvertEntityColor(new WW.Cad.Model.Entities.EntityColor()));
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertByLayerEntityColorWillThrow()
        {
            // ByLayer entity colours are rejected in the same way as their Color counterpart.
            Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.ByLayer);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ConvertByBlockEntityColorWillThrow()
        {
            // ByBlock entity colours also throw instead of being resolved.
            Dwg.ConvertEntityColor(WW.Cad.Model.Entities.EntityColor.ByBlock);
        }
    }
}
