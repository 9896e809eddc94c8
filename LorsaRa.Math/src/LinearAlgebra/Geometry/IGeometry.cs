/*
 * Declares the core geometry contracts. IGeometry is the untyped root, with dimension, name,
 * hashing, tolerant equality and cache invalidation. IGeometry<V> adds bounding, transformation
 * and intersection creation for a vector type V. Lines, surfaces and meshes build on these, and
 * mesh parameters name a curve or surface mesher whose Mesh method writes into an IMesh. Point and
 * line queries go through IIntersectable objects made by IIntersectableSource.
 */
using LorsaRa.Math.Geometry;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	/// <summary>
	/// Carries no vector type parameter, so geometries of different dimensions can be held through
	/// one type; Equals with Tolerances sits beside the exact IEquatable comparison.
	/// </summary>
	public interface IGeometry : ICloneable, IEquatable<IGeometry>
	{
		int Dimension { get; }

		/// <summary>
		/// Gets the name of the geometry.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The caller supplies the GeometryValueHash and this method writes into it; nothing is
		/// returned.
		/// </summary>
		void FillGeometryHashCode(GeometryValueHash hash);
		bool Equals(IGeometry other, Tolerances tolerances);

		void InvalidateCachedValues();
	}

	public interface IGeometryChannel<V> where V : struct, IVector<V, double>
	{
		void Transform(ITransformation<V, double> transformation);
	}

	/// <summary>
	/// A geometry that holds child geometries of the same vector type and carries its own
	/// transformation through IGeometryWithTransformation.
	/// </summary>
	public interface IGeometryGroup<V> : IGeometryWithTransformation<V>, IGeometry<V>, Common.Collections.IChildren<IGeometry<V>> where V : struct, IVector<V, double>
	{
		bool CanApplyTransformation { get; }

		void ApplyTransformation();
	}

	public interface IGeometryWithBorderCorners<V> where V : struct, IVector<V, double>
	{
		V[] BorderCorners { get; }
	}

	public interface IGeometryWithBorderMode
	{
		GeometryWithBorderModes Mode { get; set; }
	}

	public interface IGeometryWithHalfSize3
	{
		Size3 HalfSize { get; set; }
	}

	public interface IGeometryWithHalfSize2
	{
		Size2 HalfSize { get; set; }
	}

	/// <summary>
	/// Transformation can be assigned, but InverseTransformation is get-only, so the inverse is
	/// read from the geometry rather than set.
	/// </summary>
	public interface IGeometryWithTransformation<V> : IGeometry<V> where V : struct, IVector<V, double>
	{
		bool HasTransformation { get; }

		ITransformation<V, double> Transformation { get; set; }

		ITransformation<V, double> InverseTransformation { get; }
	}

	public interface IGeometryWithSurfaceBorder : IGeometry<Vector3>
	{
		System.Collections.Generic.IEnumerable<Math.LinearAlgebra.Geometry.ISurface<Vector3>> Border { get; }
	}

	public interface IGeometry<V> : IGeometry, System.ICloneable, System.IEquatable<IGeometry>, IHaveBoundingRegion<V>, ITransformable<V>, IIntersectableSource<V> where V : struct, IVector<V, double>
	{
		bool IsTransformable { get; }

		/// <summary>
		/// Both corners are passed by ref, so one pair of variables can be grown across several
		/// geometries in turn, with a transformation given on each call.
		/// </summary>
		void GrowBoundingBox(ref V minCorner, ref V maxCorner, ITransformation<V, double> transformation);
	}

	public interface IHaveBoundingRegion<V> where V : struct, IVector<V, double>
	{
		IBoundingBox<V> BoundingBox { get; }

		/// <summary>
		/// Takes a transformation and returns the concrete OrientedBoundingBox&lt;V&gt; class,
		/// whereas BoundingBox takes none.
		/// </summary>
		OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation);
	}

	/// <summary>
	/// A pair of point indexes that also enumerates as ints and is equatable with other IIndexes.
	/// </summary>
	public interface IIndexLine : Common.Collections.IIndexes, System.Collections.Generic.IEnumerable<int>, System.Collections.IEnumerable, System.ICloneable, System.IEquatable<Common.Collections.IIndexes>, System.IEquatable<IIndexLine>
	{
		int Index1 { get; set; }
		int Index2 { get; set; }
	}

	public interface IIntersectableSource<V> where V : struct, IVector<V, double>
	{
		/// <summary>
		/// Intersection queries run on the IIntersectable returned here for a given transformation,
		/// not on the source geometry directly.
		/// </summary>
		IIntersectable<V> CreateIntersectable(ITransformation<V, double> transformation);
	}

	/// <summary>
	/// Containment is split by kind, on a curve, on a surface or inside a solid, and each test
	/// takes its own tolerance argument.
	/// </summary>
	public interface IIntersectable<V> : ILineIntersectable<V>, IPointIntersectable<V> where V : struct, IVector<V, double>
	{
		bool CurveContains(V point, double tolerance);

		bool SurfaceContains(V point, double tolerance);

		bool SolidContains(V point, double tolerance);
	}

	public interface ILineIntersectable<V> where V : struct, IVector<V, double>
	{
		/// <summary>
		/// lineType decides whether lineStart and lineDirection are read as a full line, a ray or a
		/// segment.
		/// </summary>
		bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance);

		/// <summary>
		/// Results go into the caller's buffer list instead of a return value.
		/// </summary>
		void IntersectionPoints(System.Collections.Generic.List<PointIntersection<V>> buffer, V lineStart, V lineDirection, LineTypes lineType, double tolerance);
	}

	public interface ILineSegment<V> : ICurve<V> where V : struct, IVector<V, double>
	{
		V Start { get; set; }
		V Direction { get; }
		V End { get; set; }
		LineTypes Type { get; }
		double Length { get; }
	}

	/// <summary>
	/// Unlike ILineSegment, every member here is get-only and there is no End or Length.
	/// </summary>
	public interface ILine<V> : ICurve<V> where V : struct, IVector<V, double>
	{
		V Start { get; }
		V Direction { get; }
		LineTypes Type { get; }
	}

	public interface IMeshOptimizationParameters : System.ICloneable, System.IEquatable<IMeshOptimizationParameters>, Common.IGetBytes
	{
		bool ReducePoints { get; }
		bool ReduceElements { get; }
		Math.Geometry.Tolerances Tolerances { get; }
	}

	public interface IMeshParameters<V> : System.IEquatable<IMeshParameters<V>> where V : struct, IVector<V, double>
	{
		/// <summary>
		/// Gets the length of an "infite line" used in different situations (like creating arcs).
		/// </summary>
		double InifiniteLenght { get; }

		MeshParametersValueHash ValueHash { get; }
	}

	/// <summary>
	/// A mesh keeps a point list and children described by index sets into it, with string-keyed
	/// data channels for points and for children.
	/// </summary>
	public interface IMesh<V> : IGeometryWithTransformation<V>, IGeometry<V> where V : struct, IVector<V, double>
	{
		System.Collections.Generic.IList<V> Points { get; }

		Common.Collections.IChannelAccess<string> PointsChannels { get; }
		Common.Collections.IChannelAccess<string> ChildrenChannels { get; }

		int ChildrenCount { get; }
		void Add(params int[] pointIndexes);
		void Add(System.Collections.Generic.IList<V> points);

		bool Optimize(IMeshOptimizationParameters parameters);

		void RemoveChild(int index);
		void RemovePoint(int index);

		Common.Collections.IIndexes GetChildrenIndexesAt(int index);

		Common.Collections.Channel<string, TData> PointsChannel<TData>(string id);
		Common.Collections.Channel<string, TData> ChildrenChannel<TData>(string id);
		Common.Collections.IChannel<string> PointsChannel(string id);
		Common.Collections.IChannel<string> ChildrenChannel(string id);

		void Validate();

		void ApplyTransformation(bool notify);

		void TransformAndApplyWithoutNotification(ITransformation<V, double> transformation);
	}

	/// <summary>
	/// The generic IMeshable&lt;P, V&gt; below does not inherit this interface, so generic
	/// meshables do not get MeshChanged through it.
	/// </summary>
	public interface IMeshable
	{
		event EventHandler MeshChanged;
	}

	/// <summary>
	/// P ties each meshable kind to its parameter type: ICurve uses ICurveMeshParameters and
	/// ISurface uses ISurfaceMeshParameters.
	/// </summary>
	public interface IMeshable<P, V> : IGeometry where P : IMeshParameters<V> where V : struct, IVector<V, double>
	{
		void Mesh(IMesh<V> mesh, P parameters);
	}

	public interface IModellingGeometry<V> : IGeometry<V>, Common.PropertyDefinitions.IHaveAvailableProperties where V : struct, IVector<V, double>
	{
		void AddSnapData(SnapData<V> snapData);
	}

	/// <summary>
	/// Positions and Tangents evaluate a whole array of t values into a caller-supplied list, with
	/// a flag named transform; TCount takes a step and a forceSplit flag.
	/// </summary>
	public interface IParametricCurve<V> : ICurve<V> where V : struct, IVector<V, double>
	{
		bool IsClosed { get; }

		Common.Containments.IInterval<double> TInterval { get; }

		void Positions(bool transform, double[] t, System.Collections.Generic.IList<V> positions);

		void Tangents(bool transform, double[] t, System.Collections.Generic.IList<V> tangents);

		int TCount(double step, bool forceSplit);
	}

	public interface IParametricSurfaceMesher<V> : IParametricMesher<V> where V : struct, IVector<V, double>
	{
		IParametricSurface<V> ParametricSurface { get; }

		Vector2 UV { get; }

		bool Mesh(IParametricSurface<V> parametricSurface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters);
	}

	public interface IParametricSurface<V> where V : struct, IVector<V, double>
	{
		Common.Containments.IInterval<double> UInterval { get; }
		Common.Containments.IInterval<double> VInterval { get; }

		bool UClosed { get; }
		/// <summary>
		/// If begin line is grouped, its normal is the average of the
		/// surface normals that have a point on which is considered normal.
		/// For example a sphere: at the poles, the normal is the average of
		/// of all the normals of the surfaces at that pole.
		/// </summary>
		bool VBeginGrouped { get; }
		/// <summary>
		/// If end line is grouped, its normal is the average of the
		/// surface normals that have a point on which is considered normal.
		/// For example a sphere: at the poles, the normal is the average of
		/// of all the normals of the surfaces at that pole.
		/// </summary>
		bool VEndGrouped { get; }

		int UCount(double step, bool forceSplit);
		int VCount(double step, bool forceSplit);

		void Positions(bool transform, Vector2[] uvs, System.Collections.Generic.IList<V> positions);

		void Normals(bool transform, Vector2[] uvs, System.Collections.Generic.IList<V> normals);

		void TextureCoordinates(Vector2[] uvs, System.Collections.Generic.IList<Vector2> textureCoordinates);
	}

	public interface IPointIntersectable<V> where V : struct, IVector<V, double>
	{
		bool Intersects(V point, double tolerance);
	}

	/// <summary>
	/// Carries both a 2D cursor position and a ray in V space, with tolerances and transformations
	/// toward world and viewport.
	/// </summary>
	public interface ISnapParameters<V> where V : struct, IVector<V, double>
	{
		double Tolerance { get; set; }
		double HitTestTolerance { get; set; }
		Vector2 CursorPosition { get; set; }
		V RayStart { get; set; }
		V RayDirection { get; set; }
		ITransformation<V, double> ToWorldTransformation { get; set; }
		ITransformation<V, double> WorldToViewport { get; set; }
	}

	public interface ISurfaceMeshOptimizationParameters : IMeshOptimizationParameters
	{
		bool ReduceEdges { get; }
	}

	/// <summary>
	/// Surface mesh parameters extend curve mesh parameters, so they also expose CurveMesher and
	/// RequiredCurveChannels.
	/// </summary>
	public interface ISurfaceMeshParameters<V> : ICurveMeshParameters<V> where V : struct, IVector<V, double>
	{
		ISurfaceMesher<V> SurfaceMesher { get; }

		/// <summary>
		/// Gets the required surface geometry points channels for the mesh creation.
		/// </summary>
		Channels.ChannelSetDeclaration<V> RequiredSurfaceChannels { get; }
	}

	public interface ISurfaceMesher<V> where V : struct, IVector<V, double>
	{
		bool Mesh(ISurface<V> surface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters);

		//Serialization support
		void AddBytes(System.Collections.Generic.List<byte> bytes);
	}

	public interface ISurface<V> : IGeometry<V>, IMeshable<ISurfaceMeshParameters<V>, V> where V : struct, IVector<V, double>
	{
		bool IsValidSurface { get; }

		void Flip();
	}
}
