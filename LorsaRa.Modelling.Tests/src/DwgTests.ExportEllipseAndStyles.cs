/*
 * Unit tests for the static conversion helpers of the Dwg exporter, each calling one helper
 * directly and checking the resulting WW.Cad objects field by field. The ellipse test builds a
 * fresh DxfModel and two ExportData instances. It checks how a circular Ellipse, an optional extra
 * transform and a material become a DxfCircle's center, radius, normal, line weight, line type and
 * color. The other tests pin down the mappings behind those fields: dash styles to DXF line types,
 * named colors to RGB entity colors, and widths to DXF line weights.
 */
using System;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using static LorsaRa.Modelling.IO.WWCAD.Dwg;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Cad.Base;
using DxfModel = WW.Cad.Model.DxfModel;
using WW.Cad.Model;

namespace LorsaRa.Modelling.Tests
{
	public partial class DwgTests
	{
		[TestMethod]
		public void ConvertEllipse()
		{
			DxfModel dxfModel = new DxfModel();
			// Uses the shorter ExportData constructor with no scene nodes; the third conversion
			// below sets it against exportData2.
			ExportData exportData = new ExportData( "Test.dwg", new ISceneNode<Vector3>[] { }, CreateViewModel() );
			// Same file name, nodes and view model as exportData, but with the trailing options
			// given explicitly; with this instance the thick green material yields line weight 158
			// instead of -3.
			ExportData exportData2 = new ExportData( "Test.dwg", new ISceneNode<Vector3>[] { }, CreateViewModel(), LorsaRa.Common.Qualities.SI.Base.Meter,
				false, ThicknessExportBehavior.Fill, null, null );

			Ellipse ellipse = new Ellipse( 1.25, GeometryWithBorderModes.Solid,
				MatrixD3.Translation( 1.0, 0.0, 0.0 ) );

			// y1: 1.25 => 0.625

			DxfCircle circle =
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertEllipse( dxfModel, ellipse, CreateThinRedMaterial(), MatrixD3.Translation( 1.0, 0.0, 1.0 ),
					exportData ) as DxfCircle;
			Assert.IsNotNull( circle );
			// The extra transform is applied on top of the ellipse's own translation, so (1,0,0)
			// plus (1,0,1) gives the center (2,0,1); the normal stays +Z because both transforms
			// are pure translations.
			AssertEqual( new WW.Math.Point3D( 2.0, 0.0, 1.0 ), circle.Center, 1e-12 );
			Assert.AreEqual( 0.625, circle.Radius, 1e-12 );
			AssertEqual( new WW.Math.Vector3D( 0.0, 0.0, 1.0 ), circle.ZAxis, 1e-12 );
			Assert.IsTrue( circle.Visible );
			// With exportData the thin red material yields -3, the DXF code for the default line
			// weight, and a line type with no pattern elements.
			Assert.AreEqual<short>( -3, circle.LineWeight );
			Assert.AreEqual( 0, circle.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 255, 0, 0 ), circle.Color );

			// A null extra transform leaves only the ellipse's own placement, so the expected
			// center is (1,0,0).
			circle =
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertEllipse( dxfModel, ellipse, CreateThickGreenMaterial(), null,
					exportData ) as DxfCircle;
			Assert.IsNotNull( circle );
			AssertEqual( new WW.Math.Point3D( 1.0, 0.0, 0.0 ), circle.Center, 1e-12 );
			Assert.AreEqual( 0.625, circle.Radius, 1e-12 );
			AssertEqual( new WW.Math.Vector3D( 0.0, 0.0, 1.0 ), circle.ZAxis, 1e-12 );
			Assert.IsTrue( circle.Visible );
			Assert.AreEqual<short>( -3, circle.LineWeight );
			Assert.AreEqual( 0, circle.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0, 128, 0 ), circle.Color );

			// Same ellipse and material as the previous call, with only the ExportData changed, so
			// any difference in the result comes from the export options.
			circle =
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertEllipse( dxfModel, ellipse, CreateThickGreenMaterial(), null,
					exportData2 ) as DxfCircle;
			Assert.IsNotNull( circle );
			AssertEqual( new WW.Math.Point3D( 1.0, 0.0, 0.0 ), circle.Center, 1e-12 );
			Assert.AreEqual( 0.625, circle.Radius, 1e-12 );
			AssertEqual( new WW.Math.Vector3D( 0.0, 0.0, 1.0 ), circle.ZAxis, 1e-12 );
			Assert.IsTrue( circle.Visible );
			// 158 is one of the steps that ToLineWeight produces, tested further below.
			Assert.AreEqual<int>( 158, circle.LineWeight );
			Assert.AreEqual( 0, circle.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0, 128, 0 ), circle.Color );
		}

		/// <summary>
		/// Line type elements follow the DXF convention: a positive length draws a dash, a negative
		/// length leaves a gap and zero draws a dot.
		/// </summary>
		[TestMethod]
		public void ConvertCurveDashStyle()
		{
			DxfLineType lineType;

			// No dash style means a solid line: the Continuous type with an empty pattern.
			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( null, 1.0 );
			Assert.AreEqual<string>( "Continuous", lineType.Name );
			Assert.AreEqual<int>( 0, lineType.Elements.Count );

			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( CurveDashStyles.Dash, 1.0 );
			Assert.IsNotNull( lineType.Name );
			Assert.AreEqual( 2, lineType.Elements.Count );
			Assert.AreEqual( 1.0, lineType.Elements[ 0 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 1 ].Length, 1e-12 );

			foreach ( var e in lineType.Elements )
			{
				Assert.IsFalse( e.IsShape );
				Assert.IsFalse( e.IsText );
			}

			// The second argument divides the pattern lengths, so at 2.0 the unit dash and gap
			// shrink to 0.5 and -0.5.
			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( CurveDashStyles.Dash, 2.0 );
			Assert.IsNotNull( lineType.Name );
			Assert.AreEqual( 2, lineType.Elements.Count );
			Assert.AreEqual( 0.5, lineType.Elements[ 0 ].Length, 1e-12 );
			Assert.AreEqual( -0.5, lineType.Elements[ 1 ].Length, 1e-12 );

			foreach ( var e in lineType.Elements )
			{
				Assert.IsFalse( e.IsShape );
				Assert.IsFalse( e.IsText );
			}

			// DashDot appends a zero-length dot and a second unit gap to the dash-gap pair, giving
			// four elements.
			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( CurveDashStyles.DashDot, 1.0 );
			Assert.IsNotNull( lineType.Name );
			Assert.AreEqual( 4, lineType.Elements.Count );
			Assert.AreEqual( 1.0, lineType.Elements[ 0 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 1 ].Length, 1e-12 );
			Assert.AreEqual( 0.0, lineType.Elements[ 2 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 3 ].Length, 1e-12 );

			foreach ( var e in lineType.Elements )
			{
				Assert.IsFalse( e.IsShape );
				Assert.IsFalse( e.IsText );
			}

			// DashDotDot repeats the dot-gap pair twice after the dash, giving six elements.
			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( CurveDashStyles.DashDotDot, 1.0 );
			Assert.IsNotNull( lineType.Name );
			Assert.AreEqual( 6, lineType.Elements.Count );
			Assert.AreEqual( 1.0, lineType.Elements[ 0 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 1 ].Length, 1e-12 );
			Assert.AreEqual( 0.0, lineType.Elements[ 2 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 3 ].Length, 1e-12 );
			Assert.AreEqual( 0.0, lineType.Elements[ 4 ].Length, 1e-12 );
			Assert.AreEqual( -1.0, lineType.Elements[ 5 ].Length, 1e-12 );

			foreach ( var e in lineType.Elements )
			{
				Assert.IsFalse( e.IsShape );
				Assert.IsFalse( e.IsText );
			}

			// DashLongSpace keeps the unit dash but doubles the gap to -2.
			lineType = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertCurveDashStyle( CurveDashStyles.DashLongSpace, 1.0 );
			Assert.IsNotNull( lineType.Name );
			Assert.AreEqual( 2, lineType.Elements.Count );
			Assert.AreEqual( 1.0, lineType.Elements[ 0 ].Length, 1e-12 );
			Assert.AreEqual( -2.0, lineType.Elements[ 1 ].Length, 1e-12 );

			foreach ( var e in lineType.Elements )
			{
				Assert.IsFalse( e.IsShape );
				Assert.IsFalse( e.IsText );
			}
		}

		/// <summary>
		/// Each named color is expected as an RGB entity color with the same channel values.
		/// </summary>
		[TestMethod]
		public void ConvertColorToEntityColor()
		{
			Assert.AreEqual( EntityColor.CreateFromRgb( 255, 0, 0 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Red ) );
			// Green and Gray use 128 per channel, so the expected values are the named colors' own
			// channels rather than full intensity.
			Assert.AreEqual( EntityColor.CreateFromRgb( 0, 128, 0 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Green ) );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0, 0, 255 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Blue ) );
			Assert.AreEqual( EntityColor.CreateFromRgb( 128, 128, 128 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Gray ) );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0, 0, 0 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Black ) );
			Assert.AreEqual( EntityColor.CreateFromRgb( 255, 255, 255 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.White ) );
			Assert.AreEqual( EntityColor.CreateFromRgb( 255, 255, 0 ),
				LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertColorToEntityColor( Colors.Yellow ) );
		}

		/// <summary>
		/// Maps a width to a DXF line weight in hundredths, snapping to a fixed set of steps.
		/// </summary>
		[TestMethod]
		public void ToLineWeight()
		{
			// Zero and negative widths both give -3, the DXF default line weight code.
			Assert.AreEqual<short>( -3, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( -0.5 ) );
			Assert.AreEqual<short>( -3, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 0.0 ) );
			// Every positive width below 1.2 gives 100, even 0.5, so 100 is the smallest result
			// for a positive width.
			Assert.AreEqual<int>( 100, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 0.5 ) );
			Assert.AreEqual<int>( 100, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.0 ) );
			Assert.AreEqual<int>( 100, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.1 ) );
			// Between steps the width rounds down: 1.3 gives 120 and 1.59 gives 158; the steps
			// seen here are 100, 120, 140, 158, 200 and 211.
			Assert.AreEqual<int>( 120, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.2 ) );
			Assert.AreEqual<int>( 120, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.3 ) );
			Assert.AreEqual<int>( 140, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.4 ) );
			Assert.AreEqual<int>( 140, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.5 ) );
			Assert.AreEqual<int>( 140, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.5 ) );
			Assert.AreEqual<int>( 158, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.58 ) );
			Assert.AreEqual<int>( 158, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 1.59 ) );
			Assert.AreEqual<int>( 200, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 2.0 ) );
			Assert.AreEqual<int>( 211, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 2.11 ) );
			// Widths above 2.11 are capped at 211, the largest step tested.
			Assert.AreEqual<int>( 211, LorsaRa.Modelling.IO.WWCAD.Dwg.ToLineWeight( 4.0 ) );
		}
	}
}
