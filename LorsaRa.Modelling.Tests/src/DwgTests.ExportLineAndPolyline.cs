/*
 * Checks that the Dwg exporter's ConvertLine and ConvertPolyline turn a scene line or point list,
 * a material, an optional transform and export settings into a WW.Cad entity. Each test builds two
 * ExportData values that differ only in the unit argument. It then calls the converter several
 * times, each time with a fresh DxfModel, and varies one input at a time. The asserts compare the
 * resulting points, Z axis, visibility, line weight, dash element count and colour, using a 1E-12
 * tolerance for the geometry.
 */
using System;
using LorsaRa.Common.Qualities.SI;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using static LorsaRa.Modelling.IO.WWCAD.Dwg;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Model;
using WW.Cad.Model.Entities;

namespace LorsaRa.Modelling.Tests {
	public partial class DwgTests {

		#region Tests

		/// <summary>
		/// Covers four cases: translated thin red, untransformed thick green, thick green with
		/// metre units, and dashed thick green.
		/// </summary>
		[TestMethod]
		public void ConvertLine() {
			// With no unit argument, every call below that uses these settings expects line weight
			// -3, whether the material is thin or thick.
			ExportData exportData = new ExportData(
				"Test.dwg",
				new ISceneNode<Vector3>[ 0 ],
				CreateViewModel()
			);

			// The same settings with Base.Meter as the unit. Only the calls that use this value
			// expect line weight 158 instead of -3.
			ExportData exportDataMeter = new ExportData(
				"Test.dwg",
				new ISceneNode<Vector3>[ 0 ],
				CreateViewModel(),
				Base.Meter
			);

			Line geometry = new Line(
				new Vector3( 1, 2, 3 ),
				new Vector3( 4, 5, 6 )
			);

			// The translation (1, 0, 1) is added to both end points, so (1, 2, 3) becomes (2, 2,
			// 4) and (4, 5, 6) becomes (5, 5, 7).
			DxfLine entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertLine(
				new DxfModel(),
				geometry,
				CreateThinRedMaterial(),
				MatrixD3.Translation( 1, 0, 1 ),
				exportData
			);

			Assert.IsNotNull( entity );
			AssertEqual( new WW.Math.Point3D( 2, 2, 4 ), entity.Start, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 5, 5, 7 ), entity.End, 1E-12 );
			// A pure translation leaves the normal at (0, 0, 1), the same Z axis expected when no
			// transform is given.
			AssertEqual( new WW.Math.Vector3D( 0, 0, 1 ), entity.ZAxis, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0xFF, 0x00, 0x00 ), entity.Color );

			// Passing null as the transform must leave the points exactly as given, with no
			// exception.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertLine(
				new DxfModel(),
				geometry,
				CreateThickGreenMaterial(),
				null,
				exportData
			);

			Assert.IsNotNull( entity );
			AssertEqual( new WW.Math.Point3D( 1, 2, 3 ), entity.Start, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 4, 5, 6 ), entity.End, 1E-12 );
			AssertEqual( new WW.Math.Vector3D( 0, 0, 1 ), entity.ZAxis, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );

			// The inputs match the previous call except for the metre export data, and the only
			// expected change is the line weight of 158.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertLine(
				new DxfModel(),
				geometry,
				CreateThickGreenMaterial(),
				null,
				exportDataMeter
			);

			Assert.IsNotNull( entity );
			AssertEqual( new WW.Math.Point3D( 1, 2, 3 ), entity.Start, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 4, 5, 6 ), entity.End, 1E-12 );
			AssertEqual( new WW.Math.Vector3D( 0, 0, 1 ), entity.ZAxis, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( 158, (int)entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );

			// The dashed material is expected to add two elements to the line type, whereas the
			// solid materials leave it with none.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertLine(
				new DxfModel(),
				geometry,
				CreateThickGreenMaterialWithDash(),
				null,
				exportData
			);

			Assert.IsNotNull( entity );
			AssertEqual( new WW.Math.Point3D( 1, 2, 3 ), entity.Start, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 4, 5, 6 ), entity.End, 1E-12 );
			AssertEqual( new WW.Math.Vector3D( 0, 0, 1 ), entity.ZAxis, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 2, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );
		}

		/// <summary>
		/// Mirrors the line test for 3D polylines and adds a case with an empty point list.
		/// </summary>
		[TestMethod]
		public void ConvertPolyline() {
			ExportData exportData = new ExportData(
				"Test.dwg",
				new ISceneNode<Vector3>[ 0 ],
				CreateViewModel()
			);

			ExportData exportDataMeter = new ExportData(
				"Test.dwg",
				new ISceneNode<Vector3>[ 0 ],
				CreateViewModel(),
				Base.Meter
			);

			// Three points with (1, 2, 3) and (4, 5, 6) as the ends and (2, 3, 4) between them, so
			// translated results can be checked vertex by vertex.
			Polyline geometry = new Polyline( new[] {
				new Vector3( 1, 2, 3 ), new Vector3( 2, 3, 4 ), new Vector3( 4, 5, 6 )
			} );

			// Only the point sequence is passed. Each vertex is shifted by (1, 0, 1) in order, for
			// example (2, 3, 4) becomes (3, 3, 5).
			DxfPolyline3D entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertPolyline(
				new DxfModel(),
				geometry.Points,
				CreateThinRedMaterial(),
				MatrixD3.Translation( 1, 0, 1 ),
				exportData
			);

			Assert.IsNotNull( entity );
			Assert.AreEqual( 3, entity.Vertices.Count );
			AssertEqual( new WW.Math.Point3D( 2, 2, 4 ), entity.Vertices[ 0 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 3, 3, 5 ), entity.Vertices[ 1 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 5, 5, 7 ), entity.Vertices[ 2 ].Position, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0xFF, 0x00, 0x00 ), entity.Color );

			// An empty point array must still yield a non-null entity with zero vertices, and it
			// must keep the material's visibility, weight, line type and colour.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertPolyline(
				new DxfModel(),
				new Vector3[ 0 ],
				CreateThinRedMaterial(),
				MatrixD3.Translation( 1, 0, 1 ),
				exportData
			);

			Assert.IsNotNull( entity );
			Assert.AreEqual( 0, entity.Vertices.Count );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0xFF, 0x00, 0x00 ), entity.Color );

			// With the default unit, the thick material still gives -3 while the translation
			// applies as before.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertPolyline(
				new DxfModel(),
				geometry.Points,
				CreateThickGreenMaterial(),
				MatrixD3.Translation( 1, 0, 1 ),
				exportData
			);

			Assert.IsNotNull( entity );
			Assert.AreEqual( 3, entity.Vertices.Count );
			AssertEqual( new WW.Math.Point3D( 2, 2, 4 ), entity.Vertices[ 0 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 3, 3, 5 ), entity.Vertices[ 1 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 5, 5, 7 ), entity.Vertices[ 2 ].Position, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( (short)-3, entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );

			// A null transform combined with metre units keeps the original positions and gives
			// line weight 158.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertPolyline(
				new DxfModel(),
				geometry.Points,
				CreateThickGreenMaterial(),
				null,
				exportDataMeter
			);

			Assert.IsNotNull( entity );
			Assert.AreEqual( 3, entity.Vertices.Count );
			AssertEqual( new WW.Math.Point3D( 1, 2, 3 ), entity.Vertices[ 0 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 2, 3, 4 ), entity.Vertices[ 1 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 4, 5, 6 ), entity.Vertices[ 2 ].Position, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( 158, (int)entity.LineWeight );
			Assert.AreEqual( 0, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );

			// Dash and metre units together give both 158 and two line type elements, so the two
			// settings are expected not to interfere.
			entity = LorsaRa.Modelling.IO.WWCAD.Dwg.ConvertPolyline(
				new DxfModel(),
				geometry.Points,
				CreateThickGreenMaterialWithDash(),
				null,
				exportDataMeter
			);

			Assert.IsNotNull( entity );
			Assert.AreEqual( 3, entity.Vertices.Count );
			AssertEqual( new WW.Math.Point3D( 1, 2, 3 ), entity.Vertices[ 0 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 2, 3, 4 ), entity.Vertices[ 1 ].Position, 1E-12 );
			AssertEqual( new WW.Math.Point3D( 4, 5, 6 ), entity.Vertices[ 2 ].Position, 1E-12 );
			Assert.IsTrue( entity.Visible );
			Assert.AreEqual( 158, (int)entity.LineWeight );
			Assert.AreEqual( 2, entity.LineType.Elements.Count );
			Assert.AreEqual( EntityColor.CreateFromRgb( 0x00, 0x80, 0x00 ), entity.Color );
		}

		#endregion

	}

}
