/*
 * Unit tests pin down how the DWG importer turns DXF entity attributes into scene values: colours
 * into sRGB values, line types into dash arrays scaled by a factor, and circles into ellipse
 * geometry nodes with a transform. The colour and line type tests show how ByBlock and ByLayer are
 * resolved. The insert's own setting is used first, then the insert's own layer. When neither
 * resolves, the result is white or no dash style. The circle test checks the node built for a
 * default circle and for a tilted, hidden one.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;
using WW.Math;
using WW.Math.Geometry;
using WW.Xml;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        [TestMethod]
        public void ConvertDxfColor()
        {
            // With no insert or layer to resolve against, ByBlock, ByLayer and Default all come
            // out white.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 255, 255, 255 ), Dwg.ConvertDxfColor( EntityColor.ByBlock, null, null ) );
            Assert.AreEqual(new Common.Colors.ColorSRGB( 255, 255, 255 ), Dwg.ConvertDxfColor(EntityColor.ByLayer, null, null));
            Assert.AreEqual(new Common.Colors.ColorSRGB( 255, 255, 255 ), Dwg.ConvertDxfColor(EntityColor.Default, null, null));

            // A true-colour value passes through unchanged.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 12, 21, 33 ), Dwg.ConvertDxfColor( EntityColor.CreateFromRgb( 12, 21, 33 ), null, null ) );

            // Indexed colours map to fixed RGB values, and these three indices are pinned here.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 255, 0, 0 ), Dwg.ConvertDxfColor( EntityColor.CreateFromColorIndex( ColorType.ByColorIndex, 1 ), null, null ) );
            Assert.AreEqual( new Common.Colors.ColorSRGB( 255, 255, 255 ), Dwg.ConvertDxfColor( EntityColor.CreateFromColorIndex( ColorType.ByColorIndex, 7 ), null, null ) );
            Assert.AreEqual( new Common.Colors.ColorSRGB( 204, 153, 102 ), Dwg.ConvertDxfColor( EntityColor.CreateFromColorIndex( ColorType.ByColorIndex, 33 ), null, null ) );

            DxfLayer layer = new DxfLayer();
            layer.Color = Color.CreateFromRgb( 123, 80, 33 );
            // ByLayer takes the colour of the layer argument.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 123, 80, 33 ), Dwg.ConvertDxfColor( EntityColor.ByLayer, null, layer ) );
            DxfInsert insert = new DxfInsert();
            insert.Color = EntityColor.CreateFromRgb( 12, 255, 0 );
            // ByBlock takes the colour of the insert that places the block.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 12, 255, 0 ), Dwg.ConvertDxfColor( EntityColor.ByBlock, insert, null ) );

            DxfLayer insertLayer = new DxfLayer();
            insertLayer.Color = Color.CreateFromRgb( 1, 2, 3 );
            insert = new DxfInsert();
            insert.Layer = insertLayer;
            insert.Color = EntityColor.ByLayer;
            // When the insert itself is ByLayer, the insert's own layer decides (1, 2, 3), not the
            // passed layer (123, 80, 33). The result is the same with or without that argument.
            Assert.AreEqual( new Common.Colors.ColorSRGB( 1, 2, 3 ), Dwg.ConvertDxfColor( EntityColor.ByBlock, insert, layer ) );
            Assert.AreEqual( new Common.Colors.ColorSRGB( 1, 2, 3 ), Dwg.ConvertDxfColor( EntityColor.ByBlock, insert, null ) );

            insert = new DxfInsert();
            insert.Color = EntityColor.ByLayer;
            // An insert that is ByLayer but has no layer of its own falls back to white, and the
            // passed layer is still not used.
            Assert.AreEqual(new Common.Colors.ColorSRGB(255,255,255), Dwg.ConvertDxfColor(EntityColor.ByBlock, insert, layer));
            Assert.AreEqual(new Common.Colors.ColorSRGB(255, 255, 255), Dwg.ConvertDxfColor(EntityColor.ByBlock, insert, null));
        }

        [TestMethod]
        public void ConvertLineType()
        {
            // A null line type, an unnamed one and Continuous all give a null dash style.
            Assert.AreEqual( null, Dwg.ConvertLineType( null, 1, null, null ) );
            Assert.AreEqual( null, Dwg.ConvertLineType( new DxfLineType(), 1, null, null ) );
            Assert.AreEqual( null, Dwg.ConvertLineType( new DxfLineType( "Continuous" ), 1, null, null ) );

            CurveDashStyle dashes = Dwg.ConvertLineType( new DxfLineType( "Dashed", 1, 1 ), 1, null, null );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 1, dashes.Dashes[0] );
            Assert.AreEqual( 1, dashes.Dashes[1] );

            // DXF stores gaps as negative lengths, and the result holds their magnitude, so 1 and
            // -1 both become 1.
            dashes = Dwg.ConvertLineType( new DxfLineType( "Dashed", 1, -1 ), 1, null, null );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 1, dashes.Dashes[0] );
            Assert.AreEqual( 1, dashes.Dashes[1] );

            dashes = Dwg.ConvertLineType( new DxfLineType( "Dashed", 0.5, -0.5 ), 1, null, null );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 0.5, dashes.Dashes[0] );
            Assert.AreEqual( 0.5, dashes.Dashes[1] );

            // The second argument scales every length: 0.5 * 3 = 1.5.
            dashes = Dwg.ConvertLineType( new DxfLineType( "Dashed", 0.5, -0.5 ), 3, null, null );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 1.5, dashes.Dashes[0] );
            Assert.AreEqual( 1.5, dashes.Dashes[1] );

            // The zero-length element comes out as 5 below, which matches the second argument
            // given here, so this call must come before the conversion for that expectation to
            // hold.
            CurveDashStyles.Init( 10, 5 );
            dashes = Dwg.ConvertLineType( new DxfLineType( "Dashed", 0.5, -1.5, 0, 2.5 ), 1, null, null );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 4, dashes.Dashes.Length );
            Assert.AreEqual( 0.5, dashes.Dashes[0] );
            Assert.AreEqual( 1.5, dashes.Dashes[1] );
            Assert.AreEqual( 5, dashes.Dashes[2] );
            Assert.AreEqual( 2.5, dashes.Dashes[3] );

            DxfLayer layer = new DxfLayer();
            layer.LineType = new DxfLineType( "Dashed", 0.5, -0.5 );
           
            // ByLayer resolves to the layer's Dashed pattern, scaled by 4: 0.5 * 4 = 2.
            dashes = Dwg.ConvertLineType( new DxfLineType( "ByLayer" ), 4, null, layer );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 2, dashes.Dashes[0] );
            Assert.AreEqual( 2, dashes.Dashes[1] );

            DxfInsert insert = new DxfInsert();
            insert.LineType = new DxfLineType( "Dashed", 0.5, -0.5 );
            // ByBlock resolves to the insert's line type, scaled by 5 to 2.5. The layer argument
            // makes no difference, as the next call without it shows.
            dashes = Dwg.ConvertLineType( new DxfLineType( "ByBlock" ), 5, insert, layer );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 2, dashes.Dashes.Length );
            Assert.AreEqual( 2.5, dashes.Dashes[0] );
            Assert.AreEqual( 2.5, dashes.Dashes[1] );

            dashes = Dwg.ConvertLineType(new DxfLineType("ByBlock"), 5, insert, null );
            Assert.IsNotNull(dashes);
            Assert.AreEqual(2, dashes.Dashes.Length);
            Assert.AreEqual(2.5, dashes.Dashes[0]);
            Assert.AreEqual(2.5, dashes.Dashes[1]);

            DxfLayer insertLayer = new DxfLayer();
            insertLayer.LineType = new DxfLineType( "Dashed", 1.15, -0.15, 0.6 );

            insert = new DxfInsert();
            insert.Layer = insertLayer;
            insert.LineType= new DxfLineType( "ByLayer" );
            // An insert set to ByLayer defers to the insert's own layer, not the passed one: 1.15,
            // -0.15 and 0.6 times 5 give 5.75, 0.75 and 3.
            dashes = Dwg.ConvertLineType( new DxfLineType( "ByBlock" ), 5, insert, layer );
            Assert.IsNotNull( dashes );
            Assert.AreEqual( 3, dashes.Dashes.Length );
            Assert.AreEqual( 5.75, dashes.Dashes[0] );
            Assert.AreEqual( 0.75, dashes.Dashes[1] );
            Assert.AreEqual( 3, dashes.Dashes[2] );

            insert = new DxfInsert();
            insert.LineType = new DxfLineType( "ByLayer" );
            // ByBlock yields null when the insert's ByLayer cannot resolve because the insert has
            // no layer, and also when there is no insert at all.
            Assert.IsNull( Dwg.ConvertLineType( new DxfLineType( "ByBlock" ), 5, insert, layer ) );
            Assert.IsNull( Dwg.ConvertLineType(new DxfLineType("ByBlock"), 5, null, null ) );
        }

        [TestMethod]
        public void ConvertDxfCircle()
        {
            DxfCircle circle = new DxfCircle();
            Dictionary<DxfLayer, Scene.SceneNodeLayer> layers = new Dictionary<DxfLayer, Scene.SceneNodeLayer>();
            SurfaceMeshParameters<Vector3> meshParameters = new SurfaceMeshParameters<Vector3>(
                new UniformParametricCurveMesher( 1 ),
                new UniformParametricSurfaceMesher( 1, false ), 100 );
            Dwg.InputData inputData = new Dwg.InputData( "foo.dwg", meshParameters, 1, 1, false, true, false, false, false, DrawingUnits.Unitless );
            List<Scene.Nodes.ISceneNode<Vector3>> nodes = new List<Scene.Nodes.ISceneNode<Vector3>>();

            nodes.Clear();
            // A default circle becomes an ellipse node with zero half size, an identity transform,
            // no arc interval and visibility on.
            Dwg.ConvertDxfCircle( circle, layers, inputData, 1, nodes, new List<DxfInsert>() );
            GeometryNode<Ellipse> node = nodes[0] as GeometryNode<Ellipse>;
            Assert.AreEqual( new Size2( 0, 0 ), node.Geometry.HalfSize );
            Helper.AssertAreEqual( MatrixD3.Identity, node.Transformation.ToMatrixD3(), 1E-12 );
            Assert.IsNull( node.Geometry.ArcInterval );
            Assert.IsTrue( node.IsVisible );

            // In DXF the center and radius are given in the circle's object coordinate system,
            // which is set by the ZAxis normal.
            circle = new DxfCircle( new WW.Math.Point3D( 1, 2, 3 ), 2.5 );
            circle.Visible = false;
            Vector3D v = new Vector3D( 1, 1, 1 );
            v.Normalize();
            circle.ZAxis = v;
            nodes.Clear();
            Dwg.ConvertDxfCircle( circle, layers, inputData, 1, nodes, new List<DxfInsert>() );
            node = nodes[0] as GeometryNode<Ellipse>;
            // Visibility is carried over from the entity.
            Assert.IsFalse( node.IsVisible );
            // The radius becomes both half sizes of the ellipse.
            Assert.AreEqual( new Size2( 2.5, 2.5 ), node.Geometry.HalfSize );
            Assert.IsNull( node.Geometry.ArcInterval );
            // The rows are the local X, Y and Z axes followed by the translation. Z is the normal
            // (0.577 each). X is world Z crossed with the normal, normalized, giving (-0.707,
            // 0.707, 0), and Y = Z × X. The last row is the object-space center mapped to world:
            // 1·X + 2·Y + 3·Z ≈ (0.208, 1.622, 3.365).
            Helper.AssertAreEqual(new MatrixD3 (
                -0.707,  0.707, 0,     0,
                -0.408, -0.408, 0.816, 0,
                 0.577,  0.577, 0.577, 0, 
                 0.208,  1.622, 3.365, 1 ),
                 node.Transformation.ToMatrixD3(), 1E-3 );
        }
    }
}
