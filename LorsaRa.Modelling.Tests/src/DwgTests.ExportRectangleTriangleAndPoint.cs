/*
 * Checks that the WWCAD Dwg converters turn a rectangle, a triangle and a point into DXF entities
 * with the expected vertices, visibility, line weight, line type and color. The rectangle and
 * triangle tests each run one shape through four conversions. The first two use two materials, an
 * extra translation, and ExportData built without a unit. The last two use no transform and
 * ExportData built with SI.Base.Meter. Every conversion gets a fresh DxfModel and the asserts read
 * only the returned entity, so cases share nothing but the shape and the two ExportData objects.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Materials;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.IO;
using LorsaRa.Modelling.IO.WWCAD;
using static LorsaRa.Modelling.IO.WWCAD.Dwg;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.ViewPoints;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Linq;
using WW.Cad.Drawing;
using WW.Cad.IO;
using WW.Cad.IO.Tiff;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Math;

namespace LorsaRa.Modelling.Tests

{
    /// <summary>
    /// Unit tests for WWCAD.Dwg class.
    /// </summary>
    public partial class DwgTests
    {
        /// <summary>
        /// Conversion test: rectangle.
        /// </summary>
        [TestMethod]
        public void ConvertRectangle()
        {
            // Built without a unit argument; every case below that passes it gets line weight -3,
            // whatever the material.
            var export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel());
            // Differs from export only by SI.Base.Meter; with it the thick green material yields
            // 158, so line weight depends on the export settings as well as the material.
            var _export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel(), SI.Base.Meter);
            // A 2-by-1 rectangle carrying its own translation of (1,0,0); with no extra transform
            // its corners are expected at x 1..3 and y 0..1 in the plane z=0.
            var rectangle = new Rectangle(2, 1, OriginLocation.Center, GeometryWithBorderModes.EdgesOnly,
                MatrixD3.Translation(1, 0, 0));

            //
            // 1D materials only (edges)
            //
            var dxfPolyline = Dwg.ConvertRectangle(new DxfModel(), rectangle, CreateThinRedMaterial(),
                MatrixD3.Translation(1, 0, 1), export);

            // The extra translation (1,0,1) shifts each expected vertex by exactly that amount
            // compared with the null-transform cases below, e.g. corner (1,1,0) becomes (2,1,1).
            Assert.IsNotNull(dxfPolyline);
            // Five vertices for four corners: the last repeats the first, so the outline closes
            // back on (2,1,1).
            Assert.AreEqual(5, dxfPolyline.Vertices.Count);
            // Positions only need to match within the 1E-12 tolerance passed to AssertEqual, so
            // rounding from the matrix products does not fail the test.
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 0, 1), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(4, 0, 1), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(4, 1, 1), dxfPolyline.Vertices[3].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[4].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            // The short type argument makes the literal -3 compare as a short.
            Assert.AreEqual<short>(-3, dxfPolyline.LineWeight);
            // A plain material gives a line type with no elements, in contrast to the two elements
            // of the dashed material below.
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            // Color comes from the material: the thin red material maps to RGB (255,0,0).
            Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), dxfPolyline.Color);

            // Same geometry and transform with the thick green material: only the color changes,
            // and the weight stays -3 because export carries no unit.
            dxfPolyline = Dwg.ConvertRectangle(new DxfModel(), rectangle, CreateThickGreenMaterial(),
                MatrixD3.Translation(1, 0, 1), export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(5, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 0, 1), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(4, 0, 1), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(4, 1, 1), dxfPolyline.Vertices[3].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[4].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            Assert.AreEqual<short>(-3, dxfPolyline.LineWeight);
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);

            // With a null transform the vertices come from the rectangle's own translation alone,
            // and _export switches the weight to 158.
            dxfPolyline = Dwg.ConvertRectangle(new DxfModel(), rectangle, CreateThickGreenMaterial(), null, _export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(5, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 0), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(3, 0, 0), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(3, 1, 0), dxfPolyline.Vertices[3].Position, 1E-12);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[4].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            // With the meter unit present, the thick green material gives 158 where the unitless
            // export gave -3.
            Assert.AreEqual(158, dxfPolyline.LineWeight);
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);

            // The dashed variant should change only the line type; geometry, weight and color
            // match the previous case.
            dxfPolyline = Dwg.ConvertRectangle(new DxfModel(), rectangle, CreateThickGreenMaterialWithDash(), null, _export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(5, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 0), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(3, 0, 0), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(3, 1, 0), dxfPolyline.Vertices[3].Position, 1E-12);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[4].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            Assert.AreEqual(158, dxfPolyline.LineWeight);
            // The dashed material produces a line type with two elements where the plain materials
            // produce none.
            Assert.AreEqual(2, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);
        }

        /// <summary>
        /// Conversion test: triangle.
        /// </summary>
        [TestMethod]
        public void ConvertTriangle()
        {
            var export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel());
            var _export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel(), SI.Base.Meter);
            // The corners are given directly with no shape transform, so the null-transform cases
            // expect them unchanged.
            var triangle = new Triangle(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0));

            //
            // 1D materials only (edges)
            //
            var dxfPolyline = Dwg.ConvertTriangle(new DxfModel(), triangle, CreateThinRedMaterial(),
                MatrixD3.Translation(1, 0, 1), export);

            Assert.IsNotNull(dxfPolyline);
            // Four vertices: the three corners in input order, then the first again to close the
            // outline.
            Assert.AreEqual(4, dxfPolyline.Vertices.Count);
            // Translation (1,0,1) maps (0,0,0) to (1,0,1), (1,0,0) to (2,0,1) and (1,1,0) to
            // (2,1,1).
            AssertEqual(new Point3D(1, 0, 1), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 0, 1), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 1), dxfPolyline.Vertices[3].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            // Thin red with the unitless export gives -3, the same as the rectangle case.
            Assert.AreEqual<short>(-3, dxfPolyline.LineWeight);
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), dxfPolyline.Color);

            dxfPolyline = Dwg.ConvertTriangle(new DxfModel(), triangle, CreateThickGreenMaterial(),
                MatrixD3.Translation(1, 0, 1), export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(4, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(1, 0, 1), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 0, 1), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 1), dxfPolyline.Vertices[3].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            Assert.AreEqual<short>(-3, dxfPolyline.LineWeight);
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);

            // Without a transform and with the meter unit, the points equal the input corners and
            // the weight becomes 158.
            dxfPolyline = Dwg.ConvertTriangle(new DxfModel(), triangle, CreateThickGreenMaterial(), null, _export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(4, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(0, 0, 0), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 0), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(0, 0, 0), dxfPolyline.Vertices[3].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            Assert.AreEqual(158, dxfPolyline.LineWeight);
            Assert.AreEqual(0, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);

            // Only the material differs from the previous call, so any change in the result must
            // come from the dash pattern.
            dxfPolyline = Dwg.ConvertTriangle(new DxfModel(), triangle, CreateThickGreenMaterialWithDash(), null, _export);

            Assert.IsNotNull(dxfPolyline);
            Assert.AreEqual(4, dxfPolyline.Vertices.Count);
            AssertEqual(new Point3D(0, 0, 0), dxfPolyline.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(1, 0, 0), dxfPolyline.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(1, 1, 0), dxfPolyline.Vertices[2].Position, 1E-12);
            AssertEqual(new Point3D(0, 0, 0), dxfPolyline.Vertices[3].Position, 1E-12);
            Assert.IsTrue(dxfPolyline.Visible);
            Assert.AreEqual(158, dxfPolyline.LineWeight);
            // Two line type elements again, matching the dashed rectangle.
            Assert.AreEqual(2, dxfPolyline.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(0, 128, 0), dxfPolyline.Color);
        }

        /// <summary>
        /// Conversion test: point.
        /// </summary>
        [TestMethod]
        public void ConvertPoint()
        {
            // Kept in a variable because the point test makes a single conversion against this
            // model.
            var dxfModel = new DxfModel();
            var export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel());
            var _export = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel(), SI.Base.Meter);
            // A default-constructed point; the asserts check only the style of the returned
            // entity, not its position or size.
            var point = new Point();

            var dxfCircle = Dwg.ConvertPoint(dxfModel, point, CreateRedPointMaterial(),
                MatrixD3.Translation(1, 0, 1), export);

            Assert.IsNotNull(dxfCircle);
            Assert.IsTrue(dxfCircle.Visible);
            Assert.AreEqual<short>(-3, dxfCircle.LineWeight);
            // Unlike the polyline cases, the entity made for a point carries no line type at all,
            // so the assert expects null rather than an empty element list.
            Assert.IsNull(dxfCircle.LineType);
            // Color again follows the material: the red point material maps to RGB (255,0,0).
            Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), dxfCircle.Color);
        }
    }
}
