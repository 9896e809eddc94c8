/*
 * Tests that Dwg.Convertd2DPolylines turns 2D polylines into scene nodes by running four cases in
 * sequence: a polyline with no vertices, an open invisible triangle path, the same path closed,
 * and a closed path with a bulged first segment converted with a factor of 10. Every case reuses
 * one InputData, one layer map and one output list, which is cleared before each call. Each later
 * case checks the points, the index chain, the node transform, visibility or the bounding box.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Cad.Model.Objects;
using WW.Cad.Interfaces;
using WW.Math;
using WW.Math.Geometry;
using WW.Cad.IO;

using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Cache;
using LorsaRa.Modelling.Scene;
using LorsaRa.Draw.StyleManagement;
using LorsaRa.Modelling.Cache.Generators;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.IO.WWCAD;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests {
	public partial class DwgTests {
		[TestMethod]
		public void ConvertPolyline2D() {
			// A polyline with no vertices must produce no scene node at all, which the count check
			// below confirms.
			DxfPolyline2D polyline = new DxfPolyline2D();
			Dictionary<DxfLayer,SceneNodeLayer> sceneLayers = new Dictionary<DxfLayer,SceneNodeLayer>();
			SurfaceMeshParameters<Vector3> smp = new SurfaceMeshParameters<Vector3>(
				new UniformParametricCurveMesher(1.0),
				new UniformParametricSurfaceMesher(1.0),
				100);
			Dwg.InputData input = new Dwg.InputData(
				"foo.dwg",
				smp,
				1.0,
				1.0,
				false,
				true, false, false, false);
			// The material key is built from the specific polyline, so it is rebuilt each time the
			// polyline variable is replaced below.
			MaterialKey materialKey = input.CreateMaterialKey(polyline,null,null);
			List<ISceneNode<Vector3>> convertedList1 = new List<ISceneNode<Vector3>>();
			Dwg.Convertd2DPolylines(new DxfPolyline2D[] { polyline }, materialKey, sceneLayers, input, 1.0, new List<DxfInsert>(), convertedList1);
			Assert.AreEqual(0, convertedList1.Count);
			polyline = new DxfPolyline2D(new DxfVertex2D[] { new DxfVertex2D(0, 0), new DxfVertex2D(1, 0), new DxfVertex2D(1, 1) });
			// Visibility is set to false here so the IsVisible check at the end of this case can
			// show that the flag carries over to the node.
			polyline.Visible = false;
			materialKey = input.CreateMaterialKey(polyline, null, null);
			convertedList1.Clear();
			Dwg.Convertd2DPolylines(
				new DxfPolyline2D[] { polyline },
				materialKey,
				sceneLayers,
				input,
				1.0,
				new List<DxfInsert>(),
				convertedList1);
			// The as cast yields null for any other node type, which the IsNotNull check then
			// reports.
			GeometryNode<PolylineMesh> convertedPolyline = convertedList1[0] as GeometryNode<PolylineMesh>;
			// The center is the midpoint of the vertices' extent: x and y both span 0 to 1, giving
			// (0.5, 0.5, 0).
			Vector3 center = new Vector3(0.5, 0.5, 0.0);
			Assert.IsNotNull(convertedPolyline);
			Assert.AreEqual(3, convertedPolyline.Geometry.Points.Count);
			Assert.AreEqual(1, convertedPolyline.Geometry.ChildrenIndexes.Count);
			Assert.AreEqual(3, convertedPolyline.Geometry.ChildrenIndexes[0].Count);
			Helper.AssertAreEqual(
				MatrixD3.Translation(center),
				Helper.ToMatrixD3(convertedPolyline.GlobalTransformation),
				1e-12);
			// Mesh points are stored relative to the center, and the node's translation moves them
			// back, so adding the center recovers each input vertex.
			Helper.AssertAreEqual(
				new Vector3(0.0, 0.0, 0.0),
				convertedPolyline.Geometry.Points[0] + center,
				1e-12);
			Helper.AssertAreEqual(
				new Vector3(1.0, 0.0, 0.0),
				convertedPolyline.Geometry.Points[1] + center,
				1e-12);
			Helper.AssertAreEqual(
				new Vector3(1.0, 1.0, 0.0),
				convertedPolyline.Geometry.Points[2] + center,
				1e-12);
			// The single index chain follows the vertex order 0, 1, 2 with no closing index,
			// because the polyline is open.
			Assert.AreEqual(0, convertedPolyline.Geometry.ChildrenIndexes[0][0]);
			Assert.AreEqual(1, convertedPolyline.Geometry.ChildrenIndexes[0][1]);
			Assert.AreEqual(2, convertedPolyline.Geometry.ChildrenIndexes[0][2]);
			Assert.IsFalse(convertedPolyline.IsVisible);

			polyline = new DxfPolyline2D(new DxfVertex2D[] { new DxfVertex2D(0, 0), new DxfVertex2D(1, 0), new DxfVertex2D(1, 1) });
			// Closing the polyline adds no new point but should extend the index chain by one.
			polyline.Closed = true;
			materialKey = input.CreateMaterialKey(polyline, null, null);
			convertedList1.Clear();
			Dwg.Convertd2DPolylines(
				new DxfPolyline2D[] { polyline },
				materialKey,
				sceneLayers,
				input,
				1.0,
				new List<DxfInsert>(),
				convertedList1);
			convertedPolyline = convertedList1[0] as GeometryNode<PolylineMesh>;
			center = new Vector3(0.5, 0.5, 0.0);
			Assert.IsNotNull(convertedPolyline);
			Assert.AreEqual(3, convertedPolyline.Geometry.Points.Count);
			Assert.AreEqual(1, convertedPolyline.Geometry.ChildrenIndexes.Count);
			Assert.AreEqual(4, convertedPolyline.Geometry.ChildrenIndexes[0].Count);
			Helper.AssertAreEqual(
				MatrixD3.Translation(center),
				Helper.ToMatrixD3(convertedPolyline.GlobalTransformation),
				1e-12);
			Helper.AssertAreEqual(
				new Vector3(0.0, 0.0, 0.0),
				convertedPolyline.Geometry.Points[0] + center,
				1e-12);
			Helper.AssertAreEqual(
				new Vector3(1.0, 0.0, 0.0),
				convertedPolyline.Geometry.Points[1] + center,
				1e-12);
			Helper.AssertAreEqual(
				new Vector3(1.0, 1.0, 0.0),
				convertedPolyline.Geometry.Points[2] + center,
				1e-12);
			Assert.AreEqual(0, convertedPolyline.Geometry.ChildrenIndexes[0][0]);
			Assert.AreEqual(1, convertedPolyline.Geometry.ChildrenIndexes[0][1]);
			Assert.AreEqual(2, convertedPolyline.Geometry.ChildrenIndexes[0][2]);
			// The fourth index returns to vertex 0 and closes the loop, while the point count
			// stays at 3.
			Assert.AreEqual(0, convertedPolyline.Geometry.ChildrenIndexes[0][3]);
			Assert.IsTrue(convertedPolyline.IsVisible);

			polyline = new DxfPolyline2D(new DxfVertex2D[] { new DxfVertex2D(0, 0), new DxfVertex2D(1, 0), new DxfVertex2D(1, 1) });
			// A bulge of 0.5 on vertex 0 turns the segment from (0,0) to (1,0) into an arc, which
			// the curve mesher splits into extra points.
			polyline.Vertices[0].Bulge = 0.5;
			polyline.Closed = true;
			// The polyline is placed in a model's entity collection before this conversion, unlike
			// in the earlier cases.
			new DxfModel().Entities.Add(polyline);
			materialKey = input.CreateMaterialKey(polyline, null, null);
			convertedList1.Clear();
			// The factor 10.0 passed here appears in the bounding box checks below: vertex (1,1)
			// ends up at (10,10).
			Dwg.Convertd2DPolylines(
				new DxfPolyline2D[] { polyline },
				materialKey,
				sceneLayers,
				input,
				10.0,
				new List<DxfInsert>(),
				convertedList1);
			convertedPolyline = convertedList1[0] as GeometryNode<PolylineMesh>;
			center = new Vector3(0.5, 0.5, 0.0);
			Assert.IsNotNull(convertedPolyline);
			// The arc adds points, giving 11 in all, and the closed chain has 12 indices because
			// the first index is repeated at the end.
			Assert.AreEqual(11, convertedPolyline.Geometry.Points.Count);
			Assert.AreEqual(1, convertedPolyline.Geometry.ChildrenIndexes.Count);
			Assert.AreEqual(12, convertedPolyline.Geometry.ChildrenIndexes[0].Count);
			Assert.IsTrue(convertedPolyline.IsVisible);
			// The arc bulges below the chord with a sagitta of 0.5 × 0.5 = 0.25, or 2.5 after the
			// factor of 10. The sampled arc points reach about -2.4749, which is why a 0.0001
			// tolerance is used.
			Helper.AssertAreEqual(new Vector3( 0,-2.4749,0), convertedPolyline.GlobalBoundingBox.MinCorner, 0.0001);
			Helper.AssertAreEqual(new Vector3(10, 10, 0), convertedPolyline.GlobalBoundingBox.MaxCorner, 0.0001);
		}
	}
}
