/*
 * Fills lookup tables supplied by the caller so the XML layer can read and write modelling
 * objects. AddXMLActivators maps type-name strings to activators and adds enum parsers, and
 * AddXMLSerializators adds value writers and equality comparers to a writer. Most keys come from
 * Type.ToString(), which for a closed generic includes the type argument in brackets, and extra
 * literal strings send other names to the same activator types. The two private helpers register a
 * geometry activator together with the activator for its GeometryNode<T> wrapper. The class holds
 * no state; each call only writes into the dictionaries it is given, and a key written twice keeps
 * the last value.
 */
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using System;
using System.Collections.Generic;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling
{
	/// <summary>A helper class for modelling.</summary>
	public static class Helper
	{
		/// <summary>
		/// Adds xml activators.
		/// </summary>
		/// <param name="version">
		/// The version.
		/// </param>
		/// <param name="activators">
		/// The activators.
		/// </param>
		/// <param name="parsers">
		/// The parsers.
		/// </param>
		public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
		{
			// 2021-02-18.
			if (version < 32)
			{
				// The key is a literal string rather than a runtime type name, and it is added
				// only when version is below 32. For version 32 or higher this method leaves that
				// key as the caller passed it in.
				activators["LorsaRa.Modelling.ResourceValue`1[System.String]"] = new Common.Collections.ResourceValue<string>.Activator();
			}

			// Enum parsers go into the separate parsers dictionary. Every enum given a parser in
			// this method is also given a writer in AddXMLSerializators.
			LorsaRa.Common.XML.Helper.AddEnumParser<DimensionEnd>(parsers);

			// Indexer assignment adds or overwrites, so running this method twice on the same
			// dictionary does not throw, and a later entry for an equal key replaces an earlier
			// one. For a non-generic type such as this, ToString() returns the namespace-qualified
			// name, LorsaRa.Modelling.Scene.SceneNodeLayer.
			activators[typeof(LorsaRa.Modelling.Scene.SceneNodeLayer).ToString()] = new LorsaRa.Modelling.Scene.SceneNodeLayer.Activator();
			// Each closed generic gets its own key because ToString() puts the type argument in
			// brackets, so the Vector2 and Vector3 forms never collide.
			activators[typeof(SceneViewMode<Vector2>).ToString()] = new SceneViewMode<Vector2>.Activator();
			activators[typeof(SceneViewMode<Vector3>).ToString()] = new SceneViewMode<Vector3>.Activator();

			activators[typeof(SceneNode<Vector2>).ToString()] = new SceneNode<Vector2>.Activator();
			activators[typeof(SceneNode<Vector3>).ToString()] = new SceneNode<Vector3>.Activator();
			activators[typeof(SceneNodeAppearance<Vector2>).ToString()] = new SceneNodeAppearance<Vector2>.Activator();
			activators[typeof(SceneNodeAppearance<Vector3>).ToString()] = new SceneNodeAppearance<Vector3>.Activator();

			// Both the D2 and D3 node namespaces are imported, so same-named classes such as
			// GroupNode and WorkingPlane are written out in full to pick one.
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.GroupNode).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.GroupNode.Activator();

			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D3.GroupNode).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D3.GroupNode.Activator();

			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.WorkingPlane).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.WorkingPlane.Activator();
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane.Activator();

			activators[typeof(LorsaRa.Modelling.WorkingPlane.D3.Plane).ToString()] = new LorsaRa.Modelling.WorkingPlane.D3.Plane.Activator();
			// This second, literal key sends another name to a new instance of the same Plane
			// activator registered on the line above.
			activators["LorsaRa.Modelling.Geometry.D3.WorkingPlane.Plane"] = new LorsaRa.Modelling.WorkingPlane.D3.Plane.Activator();
			activators[typeof(LorsaRa.Modelling.WorkingPlane.D3.Line).ToString()] = new LorsaRa.Modelling.WorkingPlane.D3.Line.Activator();
			activators[typeof(LorsaRa.Modelling.WorkingPlane.D2.Plane).ToString()] = new LorsaRa.Modelling.WorkingPlane.D2.Plane.Activator();

			// The list activator gets two factories, each taking an element count and the
			// deserialization data. The first throws NotSupportedException for any count. The
			// second returns a new array of that length whose slots are null, so a count of 3
			// gives three null entries.
			activators[typeof(Common.Collections.ParentChildrenList<ISceneNode<Vector2>>).ToString()] = new IListActivator<ISceneNode<Vector2>>(

					(int count, IDeserializationData data) => { throw new NotSupportedException(""); },

					(int count, IDeserializationData data) => new ISceneNode<Vector2>[count]);
			// Same pair of factories as above, here for the Vector3 node list.
			activators[typeof(Common.Collections.ParentChildrenList<ISceneNode<Vector3>>).ToString()] = new IListActivator<ISceneNode<Vector3>>(

				(int count, IDeserializationData data) => { throw new NotSupportedException(""); },

				(int count, IDeserializationData data) => new ISceneNode<Vector3>[count]);
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory).ToString()] = new LorsaRa.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory.Activator();

			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.Dimension2).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.Dimension2.Activator();
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.Dimension1).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.Dimension1.Activator();
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.Dimension1WithoutLines).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.Dimension1WithoutLines.Activator();

			#region Scene 2D

			// GeometryNode D2
			Add2DGeometryNodeActivator<IGeometry<Vector2>>(activators, null);
			Add2DGeometryNodeActivator<IGeometry<Vector2>>(activators, null);
			// The call above passes null for the interface type, so only
			// GeometryNode<IGeometry<Vector2>> gets a key. From here on each call passes an
			// activator, so both the shape type and its node wrapper get keys.
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.CSGeometry>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.CSGeometry.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Line>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Polygon>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Polygon.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Triangle>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Triangle.Activator());
			Add2DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D2.Point>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D2.Point.Activator());
			#endregion

			#region Scene 3D
			// GeometryNode D3

			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry>(activators, null);
			// As with the interface at the start of this list, null registers only the node
			// wrappers for IPlanarGeometry, both the ToString() key and the literal key, and not
			// IPlanarGeometry itself.
			Add3DGeometryNodeActivator<IPlanarGeometry>(activators, null);
			// Each type here also gains the second, literal node key that
			// Add3DGeometryNodeActivator builds from the type's short name.
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry.Activator());
			Add3DGeometryNodeActivator<Cuboid>(activators, new Cuboid.Activator());
			Add3DGeometryNodeActivator<Cylinder>(activators, new Cylinder.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipse>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipse.Activator());
			Add3DGeometryNodeActivator<Ellipsoid>(activators, new Ellipsoid.Activator());
			Add3DGeometryNodeActivator<ExtrudedGeometryVector>(activators, new ExtrudedGeometryVector.Activator());
			Add3DGeometryNodeActivator<ExtrudedGeometryPoint>(activators, new ExtrudedGeometryPoint.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Line>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Line.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Triangle>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Triangle.Activator());
			Add3DGeometryNodeActivator<SlantCornerShape>(activators, new SlantCornerShape.Activator());
			Add3DGeometryNodeActivator<LShape>(activators, new LShape.Activator());
			Add3DGeometryNodeActivator<LorsaRa.Math.LinearAlgebra.Geometry.D3.Point>(activators, new LorsaRa.Math.LinearAlgebra.Geometry.D3.Point.Activator());
			#endregion

			#region Camera nodes
			activators[typeof(LorsaRa.Modelling.Scene.Nodes.D2.CameraNode).ToString()] = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode.Activator();
			activators[typeof(PerspectiveCameraNode).ToString()] = new PerspectiveCameraNode.Activator();
			activators[typeof(OrthographicCameraNode).ToString()] = new OrthographicCameraNode.Activator();
			#endregion

			#region Nodes
			// TextNode exists in both imported node namespaces, so each one is named in full.
			activators[typeof(Scene.Nodes.D3.TextNode).ToString()] = new Scene.Nodes.D3.TextNode.Activator();
			activators[typeof(Scene.Nodes.D2.TextNode).ToString()] = new Scene.Nodes.D2.TextNode.Activator();

			// Dimensions
			activators[typeof(Dimension1Data<Vector3>).ToString()] = new Dimension1Data<Vector3>.Activator();
			activators[typeof(Dimension1Position<Vector3>).ToString()] = new Dimension1Position<Vector3>.Activator();

			activators[typeof(Dimension2Data<Vector3>).ToString()] = new Dimension2Data<Vector3>.Activator();
			activators[typeof(Dimension2Position<Vector3>).ToString()] = new Dimension2Position<Vector3>.Activator();

			activators[typeof(ColorBrush).ToString()] = new ColorBrush.Activator();

			// Materials
			activators[typeof(SurfaceMaterial<Vector3>).ToString()] = new SurfaceMaterial<Vector3>.Activator();
			activators[typeof(CurveMaterial<Vector3>).ToString()] = new CurveMaterial<Vector3>.Activator();
			activators[typeof(SurfaceMaterial<Vector2>).ToString()] = new SurfaceMaterial<Vector2>.Activator();
			activators[typeof(CurveMaterial<Vector2>).ToString()] = new CurveMaterial<Vector2>.Activator();
			// These four literal keys name no type argument and map to the generic activators, D2
			// to Vector2 and D3 to Vector3. A document using either the literal name or the
			// ToString() name above gets the same kind of activator.
			activators["LorsaRa.Modelling.Scene.Materials.D2.SurfaceMaterial"] = new SurfaceMaterial<Vector2>.Activator();
			activators["LorsaRa.Modelling.Scene.Materials.D2.CurveMaterial"] = new CurveMaterial<Vector2>.Activator();
			activators["LorsaRa.Modelling.Scene.Materials.D3.SurfaceMaterial"] = new SurfaceMaterial<Vector3>.Activator();
			activators["LorsaRa.Modelling.Scene.Materials.D3.CurveMaterial"] = new CurveMaterial<Vector3>.Activator();
			activators[typeof(PointMaterial<Vector3>).ToString()] = new PointMaterial<Vector3>.Activator();

			activators[typeof(PointMaterial<Vector2>).ToString()] = new PointMaterial<Vector2>.Activator();
			activators[typeof(TextMaterial<Vector3>).ToString()] = new TextMaterial<Vector3>.Activator();
			activators[typeof(TextMaterial<Vector2>).ToString()] = new TextMaterial<Vector2>.Activator();
			// The same pattern as the surface and curve materials: literal D3 and D2 names go to
			// the Vector3 and Vector2 text material activators.
			activators["LorsaRa.Modelling.Scene.Materials.D3.TextMaterial"] = new TextMaterial<Vector3>.Activator();
			activators["LorsaRa.Modelling.Scene.Materials.D2.TextMaterial"] = new TextMaterial<Vector2>.Activator();
			// ContentBox gets both a literal key and a ToString() key per dimension, all four
			// pointing to ContentBox activators.
			activators["LorsaRa.Modelling.Scene.Materials.D2.ContentBox"] = new ContentBox<Vector2>.Activator();
			activators["LorsaRa.Modelling.Scene.Materials.D3.ContentBox"] = new ContentBox<Vector3>.Activator();
			activators[typeof(ContentBox<Vector2>).ToString()] = new ContentBox<Vector2>.Activator();
			activators[typeof(ContentBox<Vector3>).ToString()] = new ContentBox<Vector3>.Activator();
			activators[typeof(CurveDashStyle).ToString()] = new CurveDashStyle.Activator();

			// The common XML helpers build their own keys and write them into the dictionary.
			// Those keys are formed there, not in this method.
			LorsaRa.Common.XML.Helper.AddArrayActivator<double>(activators);

			// The nested Shapes enum is a distinct type for each closed PointMaterial, so each
			// dimension needs its own parser.
			LorsaRa.Common.XML.Helper.AddEnumParser<PointMaterial<Vector2>.Shapes>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<PointMaterial<Vector3>.Shapes>(parsers);

			LorsaRa.Common.XML.Helper.AddEnumParser<SurfaceModes>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<TextDecorations>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<FontWeights>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<FontStyles>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<FontStretches>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<CurveJoins>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<CurveCaps>(parsers);
			// These list activators cover the concrete dimension data and position types as well
			// as the IDimensionData<Vector3> interface.
			LorsaRa.Common.XML.Helper.AddListActivator<Dimension2Data<Vector3>>(activators);
			LorsaRa.Common.XML.Helper.AddListActivator<Dimension2Position<Vector3>>(activators);
			LorsaRa.Common.XML.Helper.AddListActivator<Dimension1Position<Vector3>>(activators);
			LorsaRa.Common.XML.Helper.AddListActivator<Dimension1Data<Vector3>>(activators);
			LorsaRa.Common.XML.Helper.AddListActivator<IDimensionData<Vector3>>(activators);
			#endregion

			#region Wpf
			// Literal keys whose names contain a WPF segment are mapped to the SnapperSettings
			// activators from the Scene.D3 and Scene.D2 namespaces of this library.
			activators["LorsaRa.Modelling.WPF.Scene.D3.SnapperSettings"] = new LorsaRa.Modelling.Scene.D3.SnapperSettings.Activator();
			activators["LorsaRa.Modelling.WPF.Scene.D2.SnapperSettings"] = new LorsaRa.Modelling.Scene.D2.SnapperSettings.Activator();
			#endregion
		}

		/// <summary>
		/// Adds xml serializators.
		/// </summary>
		/// <param name="writer">
		/// The writer.
		/// </param>
		public static void AddXMLSerializators(IWriter writer)
		{
			// XmlWriters is keyed by Type rather than by a name string. These eight enums share
			// ToStringWriter, and the two nested Shapes enums below go through AddEnumXmlWriter.
			// Together they cover the same ten enums that AddXMLActivators gives a parser.
			writer.XmlWriters[typeof(DimensionEnd)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(SurfaceModes)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(CurveCaps)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(CurveJoins)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(FontStretches)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(FontStyles)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(FontWeights)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			writer.XmlWriters[typeof(TextDecorations)] = LorsaRa.Common.XML.Helper.ToStringWriter;
			LorsaRa.Common.XML.Helper.AddEnumXmlWriter<PointMaterial<Vector2>.Shapes>(writer);
			LorsaRa.Common.XML.Helper.AddEnumXmlWriter<PointMaterial<Vector3>.Shapes>(writer);

			// UseEqualsForResourceComparison is applied per closed type. That is why the Vector2
			// and Vector3 forms of each generic, and the D2 and D3 meshers, are each listed
			// separately.
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<ColorBrush>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<CurveDashStyle>(writer);

			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<SurfaceMeshParameters<Vector2>>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<SurfaceMeshParameters<Vector3>>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<CurveMeshParameters<Vector2>>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<CurveMeshParameters<Vector3>>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricCurveMesher>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher>(writer);

			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricSurfaceMesher>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher>(writer);

			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D2.SimpleMesher>(writer);
			LorsaRa.Common.XML.Helper.UseEqualsForResourceComparison<LorsaRa.Math.LinearAlgebra.Geometry.D3.SimpleMesher>(writer);

			// The comparer receives untyped arguments and casts both to the key's type. It only
			// works when it is looked up for that exact type, because an argument of an unrelated
			// type makes the cast throw InvalidCastException.
			writer.EqualityComparers[typeof(CurveMaterial<Vector2>)] = (a, b) => CurveMaterial<Vector2>.Equals((CurveMaterial<Vector2>)a, (CurveMaterial<Vector2>)b);
			writer.EqualityComparers[typeof(CurveMaterial<Vector3>)] = (a, b) => CurveMaterial<Vector3>.Equals((CurveMaterial<Vector3>)a, (CurveMaterial<Vector3>)b);
			writer.EqualityComparers[typeof(PointMaterial<Vector2>)] = (a, b) => PointMaterial<Vector2>.Equals((PointMaterial<Vector2>)a, (PointMaterial<Vector2>)b);
			writer.EqualityComparers[typeof(PointMaterial<Vector3>)] = (a, b) => PointMaterial<Vector3>.Equals((PointMaterial<Vector3>)a, (PointMaterial<Vector3>)b);
		}

		/// <summary>
		/// Adds 2D geometry node activator.
		/// </summary>
		/// <typeparam name="T">
		/// </typeparam>
		/// <param name="activators">
		/// The activators.
		/// </param>
		/// <param name="geometryActivator">
		/// The geometry activator.
		/// </param>
		private static void Add2DGeometryNodeActivator<T>(IDictionary<string, IObjectActivator> activators, IObjectActivator geometryActivator) where T : class, IGeometry<Vector2>
		{
			// A null geometryActivator skips the geometry key entirely, so whatever the caller
			// already has under typeof(T).ToString() stays in place. The node key below is written
			// either way.
			if (geometryActivator != null)
			{
				activators[typeof(T).ToString()] = geometryActivator;
			}

			// Example: for T = LorsaRa.Math.LinearAlgebra.Geometry.D2.Line the key is
			// LorsaRa.Modelling.Scene.Nodes.D2.GeometryNode`1[LorsaRa.Math.LinearAlgebra.Geometry.D2.Line].
			// Each call creates a fresh node activator.
			activators[typeof(Scene.Nodes.D2.GeometryNode<T>).ToString()] = new Scene.Nodes.D2.GeometryNode<T>.Activator();
		}

		/// <summary>
		/// Adds 3d geometry node activator.
		/// </summary>
		/// <typeparam name="T">
		/// </typeparam>
		/// <param name="activators">
		/// The activators.
		/// </param>
		/// <param name="geometryActivator">
		/// The geometry activator.
		/// </param>
		private static void Add3DGeometryNodeActivator<T>(IDictionary<string, IObjectActivator> activators, IObjectActivator geometryActivator) where T : class, Math.LinearAlgebra.Geometry.D3.IGeometry
		{
			// This helper keys the geometry by FullName, while the 2D helper uses ToString(). For
			// the non-generic shape types passed here, the two strings are the same.
			Type type = typeof(T);
			if (geometryActivator != null)
			{
				activators[type.FullName] = geometryActivator;
			}

			// One activator instance is stored under both node keys, the ToString() key and the
			// literal key, so either name produces objects through the same activator.
			Scene.Nodes.D3.GeometryNode<T>.Activator activator = new Scene.Nodes.D3.GeometryNode<T>.Activator();

			activators[typeof(Scene.Nodes.D3.GeometryNode<T>).ToString()] = activator;

			// 2021-11-24: Legacy support
			string name = type.Name;
			// Files written before the geometry types moved namespace store the node type as
			// GeometryNode`1[LorsaRa.Modelling.Geometry.D3.<Name>]; this key maps that old name
			// to the same activator. For Cuboid the key is
			// "LorsaRa.Modelling.Scene.Nodes.D3.GeometryNode`1[LorsaRa.Modelling.Geometry.D3.Cuboid]".
			activators["LorsaRa.Modelling.Scene.Nodes.D3.GeometryNode`1[" + "LorsaRa.Modelling.Geometry.D3." + name + "]"] = activator;
		}
	}
}
