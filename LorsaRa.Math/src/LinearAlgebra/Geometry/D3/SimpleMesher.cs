/*
 * Converts 3D geometry primitives (rectangles, ellipses and arcs, polygons, polylines, lines,
 * cuboids and shapes extruded from a rectangle, ellipse or polygon) into triangle, polygon or
 * polyline meshes. Each mesher appends to an existing mesh: new points, child index lists, and
 * entries in the point and child channels the caller asks for. The two instance Mesh overloads
 * first try MeshGeometry, a type switch over the known primitives. If the type is not one of them,
 * they hand parametric surfaces and curves to uniform parametric fallback meshers built in the
 * constructor. Every static meshing routine records the point count and children count before it
 * adds anything, so its indices and its channel entries line up with exactly the points and
 * children it added. MeshingMethod and MeshStep decide how many segments an ellipse or arc gets.
 */
using System.Collections.Generic;
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra;
using CollectionsHelper = LorsaRa.Common.Collections.Helper;


namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using Tuple = System.Tuple<Vector3, Vector3>;

    /// <summary>
    /// Class for creating D3 meshes from geometry primitives.
    /// </summary>
    public class SimpleMesher : ISurfaceMesher<Vector3>, ICurveMesher<Vector3>, ISerializable
    {
        /// <summary>
        /// Creates mesher which produces meshes with fixed number of points in a path.
        /// This mesher produce only simple meshes with cap and fans.
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static SimpleMesher FixedCount(int count, double fallbackMeshStep)
        {
            // The count is stored as MeshStep and is later truncated to an int segment count for
            // ellipses. fallbackMeshStep is used only by the parametric fallback meshers. For
            // example, FixedCount(32, 0.1) meshes every ellipse with 32 segments, and other
            // parametric geometry uses a uniform step of 0.1.
            return new SimpleMesher(MeshingMethod.FixedCount, count, fallbackMeshStep);
        }
        /// <summary>
        /// Creates mesher which step between two point in a path is constant.
        /// This mesher produce only simple meshes with cap and fans.
        /// </summary>
        /// <param name="fixedStep"></param>
        /// <returns></returns>
        public static SimpleMesher FixedStep(double fixedStep)
        {
            // A fixed step serves both as the step for ellipse segment computation and as the step
            // of the parametric fallback meshers.
            return new SimpleMesher(MeshingMethod.FixedStep, fixedStep, fixedStep);
        }
        /// <summary>
        /// Fallback for complex parametric surface.
        /// </summary>
        private UniformParametricSurfaceMesher _fallbackSurfaceMesher;
        /// <summary>
        /// Fallback for complex parametric curve.
        /// </summary>
        private UniformParametricCurveMesher _fallbackCurveMesher;
        /// <summary>
        /// Private, so instances come only from the two factories above or from the Activator.
        /// meshStep means a segment count or a step length, depending on meshingMethod.
        /// </summary>
        private SimpleMesher(MeshingMethod meshingMethod, double meshStep, double fallbackMesherStep)
        {
            this.MeshStep = meshStep;
            this.MeshingMethod = meshingMethod;
            // Both fallback meshers are created once here and reused by every Mesh call. They are
            // reached only when MeshGeometry does not recognise the geometry and the geometry is
            // parametric.
            _fallbackSurfaceMesher = new UniformParametricSurfaceMesher(fallbackMesherStep, forceSplit: false);
            // The curve fallback gets the same step as the surface fallback. Serialize reads the
            // fallback step back from this mesher's Step.
            _fallbackCurveMesher = new UniformParametricCurveMesher(fallbackMesherStep);
        }
        /// <summary>
        /// Gets the curve interval for getting points.
        /// For MeshingMethods.Fixed method interval is fixed.
        /// </summary>
        public double MeshStep { get; private set; }
        /// <summary>
        /// Gets the method for profile curve generation.
        /// </summary>
        public MeshingMethod MeshingMethod { get; set; }
        /// <summary>
        /// Adds bytes that describes the instance.
        /// </summary>
        /// <param name="bytes"></param>
        public void AddBytes(List<byte> bytes)
        {
            // BitConverter.GetBytes on a double yields 8 bytes. The description is therefore 8
            // bytes of MeshStep followed by 1 byte for the method, 9 bytes in total. The fallback
            // step does not take part.
            CollectionsHelper.CopyTo(BitConverter.GetBytes(this.MeshStep), bytes);
            // The enum value is cast to a single byte.
            bytes.Add((byte)this.MeshingMethod);
        }
        /// <summary>
        /// Meshes surface and appends the mesh to existing mesh.
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="mesh"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool Mesh(ISurface<Vector3> surface, IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            // A surface meshed into a PolylineMesh is given the curve channel set rather than the
            // surface channel set. This keeps the requested channels consistent with the kind of
            // children being produced.
            ChannelSetDeclaration<Vector3> requiredChannels = mesh is PolylineMesh ? parameters.RequiredCurveChannels : parameters.RequiredSurfaceChannels;

            // MeshGeometry returns true whenever it recognises the geometry type, even if the
            // static routine it called added nothing. Only unrecognised geometry reaches the
            // fallback below.
            if (this.MeshGeometry(surface, mesh, requiredChannels, parameters.InifiniteLenght))
            {
                return true;
            }
            // Only parametric surfaces can be meshed by the uniform fallback. Any other
            // unrecognised surface ends with false and leaves the mesh untouched.
            if (surface is IParametricSurface<Vector3>)
            {
                // The fallback receives the same mesh and parameters, so it appends to the same
                // point and channel lists.
                return _fallbackSurfaceMesher.Mesh(surface as IParametricSurface<Vector3>, mesh, parameters);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Meshes curve and appends the mesh to existing mesh.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="mesh"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool Mesh(ICurve<Vector3> curve, IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            // Curves always use the curve channel set, whatever kind of mesh is the destination.
            ChannelSetDeclaration<Vector3> requiredChannels = parameters.RequiredCurveChannels;

            // Recognised primitives such as lines, polylines and ellipses are meshed directly, and
            // the fallback is skipped.
            if (this.MeshGeometry(curve, mesh, requiredChannels, parameters.InifiniteLenght))
            {
                return true;
            }
            if (curve is IParametricCurve<Vector3>)
            {
                // Unrecognised parametric curves are sampled by the uniform curve mesher, using
                // the fallback step given at construction.
                return _fallbackCurveMesher.Mesh(curve as IParametricCurve<Vector3>, mesh, parameters);
            }
            else
            {
                // A non-parametric curve of an unrecognised type produces nothing and reports
                // false.
                return false;
            }
        }
        /// <summary>
        /// Gets hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Combines only the method and the step with XOR. The fallback step is not part of the
            // hash.
            return this.MeshingMethod.GetHashCode() ^ this.MeshStep.GetHashCode();
        }
        /// <summary>
        /// Determines if the provided object is equal to this.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // The steps are compared with an absolute tolerance of 1e-12, and the method must
            // match exactly. Two meshers that differ only in their fallback step compare equal.
            return obj is SimpleMesher other && other.MeshingMethod == this.MeshingMethod && other.MeshStep.Equal(this.MeshStep, 1e-12);
        }
        /// <summary>
        /// Fill data table to serialize.
        /// </summary>
        /// <param name="data"></param>
        public void Serialize(ISerializationData data)
        {
            // The property names written here are the keys that Activator.CreateObject reads back.
            data.AddValueType(this.MeshStep, "MeshStep");
            data.AddValueType(this.MeshingMethod, "MeshingMethod");
            // The fallback step is taken from the curve mesher. The constructor gives both
            // fallback meshers the same value, so this one field restores both.
            data.AddValueType(_fallbackCurveMesher.Step, "FallbackMesherStep");
        }
        /// <summary>
        /// Class for creating SimpleMesher instance back from XML serialization.
        /// </summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// Always return false because no callback is used in actual deserialization form.
            /// </summary>
            public bool CanFillProperties
            {
                get
                {
                    return false;
                }
            }
            /// <summary>
            /// Creates SimpleMesher instance from stored table.
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public object CreateObject(IDeserializationData data)
            {
                // If MeshingMethod is missing from the stored data, it defaults to FixedStep.
                double value = data.GetPropertyValue("MeshStep", 0d);
                // Data without a fallback mesher step reuses MeshStep for it. A missing step
                // defaults to 0.
                return new SimpleMesher(data.GetPropertyValue("MeshingMethod", MeshingMethod.FixedStep), value, data.GetPropertyValue("FallbackMesherStep", value));
            }
            /// <summary>
            /// Not used.
            /// </summary>
            /// <param name="data"></param>
            /// <param name="item"></param>
            public void FillProperties(IDeserializationData data, object item)
            {
                // CanFillProperties returns false, so this activator has no separate fill pass.
                // Calling this method throws.
                throw new NotImplementedException();
            }
        }
        #region Meshing functions
        /// <summary>
        /// Creates mesh from rectangle with top left coordinate [-<paramref name="halfWidth"/>, -<paramref name="halfHeight"/>].
        /// </summary>
        /// <param name="halfWidth">Half size of width. The width of base rectangle before transformation</param>
        /// <param name="halfHeight">Half size of height. The height of base rectangle before transformation</param>
        /// <param name="transformation">Axis definitions to set positions of points in the mesh.</param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <returns></returns>
        public static bool MeshRectangle(double halfWidth, double halfHeight, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // The four corners lie in the local XY plane at z = 0 and run counter-clockwise from
            // (-w, -h). For example, halfWidth 2 and halfHeight 1 give (-2,-1), (2,-1), (2,1),
            // (-2,1).
            Vector3 point1 = new Vector3(-halfWidth, -halfHeight, 0);
            Vector3 point2 = new Vector3(halfWidth, -halfHeight, 0);
            Vector3 point3 = new Vector3(halfWidth, halfHeight, 0);
            Vector3 point4 = new Vector3(-halfWidth, halfHeight, 0);
            // The corners are moved into place before they are added, so the mesh holds only
            // transformed positions.
            transformation.TransformPoint(ref point1);
            transformation.TransformPoint(ref point2);
            transformation.TransformPoint(ref point3);
            transformation.TransformPoint(ref point4);
            // Indices of the new children are offsets from this count, because the mesh may
            // already hold points from earlier calls.
            int pointsStartIndex = mesh.Points.Count;
            // Kept so that the polygon-normal padding below covers only the children this call
            // adds.
            int oldChildrenCount = mesh.ChildrenCount;
            mesh.Points.TryEnsureCapacity(4);
            // Point order matters: the index lists below and the texture coordinates refer to
            // corners by their position, 0 to 3, after pointsStartIndex.
            mesh.Points.Add(point1);
            mesh.Points.Add(point2);
            mesh.Points.Add(point3);
            mesh.Points.Add(point4);
            if (mesh is TriangleMesh)
            {
                TriangleMesh triangleMesh = mesh as TriangleMesh;
                // Two triangles fan from the first corner: (0,1,2) and (0,2,3). With
                // pointsStartIndex 10 they are (10,11,12) and (10,12,13).
                triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + 1, pointsStartIndex + 2));
                triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + 2, pointsStartIndex + 3));
            }
            else if (mesh is PolygonMesh)
            {
                PolygonMesh polygonMesh = mesh as PolygonMesh;
                // A polygon mesh gets the rectangle as a single four-corner child.
                polygonMesh.ChildrenIndexes.Add(new IndexPolygon(pointsStartIndex, pointsStartIndex + 1, pointsStartIndex + 2, pointsStartIndex + 3));
            }
            else if (mesh is PolylineMesh)
            {
                PolylineMesh polylineMesh = mesh as PolylineMesh;
                // The outline repeats the first index at the end, giving 5 indices, so the
                // polyline closes on itself. A mesh of any other type gets the points but no
                // children.
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex, pointsStartIndex + 1, pointsStartIndex + 2, pointsStartIndex + 3, pointsStartIndex));
            }
            // Texture coordinates are written only if the caller asked for them and the mesh
            // actually has that channel. The mapping flips v against local y: (-w,-h)→(0,1),
            // (w,-h)→(1,1), (w,h)→(1,0) and (-w,h)→(0,0).
            if (requiredChannels.Contains(CommonChannelsD3.TextureCoordinate.Name, ChannelBind.Point))
            {
                IList<Vector2> textureCoordinates = mesh.PointsChannel<Vector2>(CommonChannelsD3.TextureCoordinate.Name)?.Data;
                if (textureCoordinates != null)
                {
                    textureCoordinates.Add(new Vector2(0, 1));
                    textureCoordinates.Add(new Vector2(1, 1));
                    textureCoordinates.Add(new Vector2(1, 0));
                    textureCoordinates.Add(new Vector2(0, 0));
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.Normal.Name, ChannelBind.Point))
            {
                IList<Vector3> normals = mesh.PointsChannel<Vector3>(CommonChannelsD3.Normal.Name)?.Data;
                if(normals != null)
                {
                    // The corners are coplanar, so one normal from the first three transformed
                    // corners is shared by all four points.
                    Vector3 normal = Plane.NormalFromPoints(point1, point2, point3);
                    for (int polessIndex = 0; polessIndex < 4; polessIndex++)
                    {
                        normals.Add(normal);
                    }
                }
            }
            // The polygon-normal channel is bound to children. It gets one null per child added: 2
            // for a triangle mesh, 1 for a polygon or polyline mesh.
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Use null for no normal.
                    for (int i = oldChildrenCount; i < mesh.ChildrenCount; i++)
                    {
                        polygonNormals.Add(null);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates mesh from ellipse with center [0, 0].
        /// </summary>
        /// <param name="halfWidth">Half size of width. The width of base ellipse before transformation</param>
        /// <param name="halfHeight">Half size of height. The height of base ellipse before transformation</param>
        /// <param name="transformation">Axis definitions to set positions of points in the mesh. Transformation is applied before generation of full model.</param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <param name="segmentsCount"></param>
        /// <returns></returns>
        public static bool MeshEllipse(double halfWidth, double halfHeight, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels, int segmentsCount)
        {
            Vector3[] points;
            double alpha = 0;
            // This is the angular step between rim points. For example, 8 segments give π/4, with
            // rim points at 0, π/4, … 7π/4. The last rim point does not repeat angle 0.
            double d = System.Math.PI * 2 / segmentsCount;
            
            if (mesh is TriangleMesh)
            {
                // A triangle mesh needs a fan centre, so the array holds the origin first and then
                // segmentsCount rim points. Eight segments give 9 points.
                points = new Vector3[segmentsCount + 1];
                points[0] = new Vector3(0, 0, 0);
                for (int i = 1; i <= segmentsCount; i++)
                {
                    // The rim position is built from the half width with the cosine and from the
                    // half height with the sine, at z = 0.
                    points[i] = new Vector3(Ellipse<Vector3>.PositionX1(halfWidth, System.Math.Cos(alpha)), Ellipse<Vector3>.PositionX2(halfHeight, System.Math.Sin(alpha)), 0);
                    alpha += d;
                }
            }
            else
            {
                // Polygon and polyline meshes get only the rim points, with no centre.
                points = new Vector3[segmentsCount];
                for (int i = 0; i < segmentsCount; i++)
                {
                    points[i] = new Vector3(Ellipse<Vector3>.PositionX1(halfWidth, System.Math.Cos(alpha)), Ellipse<Vector3>.PositionX2(halfHeight, System.Math.Sin(alpha)), 0);
                    alpha += d;
                }
            }
            // All generated points, including the centre, are transformed in one pass. The same
            // array is then added to the mesh and later sampled for the normal.
            transformation.TransformPoints(points);
            // The start index and children count are taken after the points are generated but
            // before anything is added. Indices and channels for this call are relative to them.
            int pointsStartIndex = mesh.Points.Count;
            int oldChildrenCount = mesh.ChildrenCount;
            mesh.Points.TryAddRange(points);
            if (mesh is TriangleMesh)
            {
                IList<IndexTriangle> triangles = (mesh as TriangleMesh).ChildrenIndexes;
                triangles.TryEnsureCapacity(segmentsCount);
                // Fan triangles run from the centre through consecutive rim points. With 8
                // segments and start 0 they are (0,1,2) through (0,7,8), and the next line closes
                // the fan with (0,8,1). That makes segmentsCount triangles in total.
                for (int num = 1; num < segmentsCount; num++)
                {
                    triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + num, pointsStartIndex + num + 1));
                }
                triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + segmentsCount, pointsStartIndex + 1));
            }
            else
            {
                // The rim indices run from start to start+segmentsCount-1, and the start index is
                // appended again. As a result, both the polyline and the polygon child carry a
                // repeated closing index.
                List<int> indexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsStartIndex + segmentsCount - 1);
                indexes.Add(pointsStartIndex);
                if (mesh is PolylineMesh)
                {
                    (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(indexes));
                }
                else if (mesh is PolygonMesh)
                {
                    (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(indexes));
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.TextureCoordinate.Name, ChannelBind.Point))
            {
                IList<Vector2> textureCoordinates = mesh.PointsChannel<Vector2>(CommonChannelsD3.TextureCoordinate.Name)?.Data;
                if(textureCoordinates != null)
                {
                    double width = halfWidth * 2;
                    double height = halfHeight * 2;
                    // Texture coordinates are measured from the transformed origin, using only the
                    // X1 and X2 world coordinates, divided by the full width and the negated full
                    // height. Untransformed, with halfWidth 2 and halfHeight 1, point (2,0) maps
                    // to (0.5,0) and point (0,1) maps to (0,-0.5). A centre point maps to (0,0).
                    Vector3 middle = transformation.TransformPoint(Vector3.Zero);
                    // The loop covers every point this call added, so the centre of a triangle fan
                    // also gets a coordinate.
                    for (int indexPoints = pointsStartIndex; indexPoints < mesh.Points.Count; indexPoints++)
                    {
                        Vector3 point = mesh.Points[indexPoints];
                        textureCoordinates.Add(new Vector2((point.X1 - middle.X1) / width, (point.X2 - middle.X2) / -height));
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.Normal.Name, ChannelBind.Point))
            {
                IList<Vector3> normals = mesh.PointsChannel<Vector3>(CommonChannelsD3.Normal.Name)?.Data;
                if(normals != null)
                {
                    normals.TryEnsureCapacity(points.Length);
                    // The normal comes from points[0], points[1] and points[Length/2]. In a
                    // triangle mesh points[0] is the centre: with 8 segments the samples are the
                    // centre, rim point 1 and rim point 4.
                    Vector3 normal = Plane.NormalFromPoints(points[0], points[1], points[points.Length / 2]);
                    for (int i = 0; i < points.Length; i++)
                    {
                        normals.Add(normal);
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Use null for no normal.
                    polygonNormals.TryEnsureCapacity(mesh.ChildrenCount - oldChildrenCount);
                    // Each child added by this call gets a null. For example, 8 triangles for an
                    // 8-segment fan, or a single polygon or polyline.
                    for (int i = oldChildrenCount; i < mesh.ChildrenCount; i++)
                    {
                        polygonNormals.Add(null);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates mesh from ellipse arc.
        /// </summary>
        /// <param name="halfWidth">Half size of width. The width of base arc before transformation</param>
        /// <param name="halfHeight">Half size of height. The height of base arc before transformation</param>
        /// <param name="transformation">Axis definitions to set positions of points in the mesh. Transformation is applied before generation of full model.</param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <param name="segmentsCount"></param>
        /// <param name="startAngle">The start angle in radians.</param>
        /// <param name="endAngle">The end angle in radians.</param>
        /// <param name="arcMode">Determines how are ends closed.</param>
        /// <returns></returns>
        public static bool MeshArc(double halfWidth, double halfHeight, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels, int segmentsCount, double startAngle, double endAngle, ArcModes arcMode)
        {
            // Here segmentsCount is the number of points, not the number of spans.
            // MeshEllipsePoints also reports through close whether the outline should return to
            // its first point.
            Vector3[] points = MeshEllipsePoints(halfWidth, halfHeight, transformation, segmentsCount, startAngle, endAngle, arcMode, out bool close);
            int pointsStartIndex = mesh.Points.Count;
            int oldChildrenCount = mesh.ChildrenCount;
            // The arc points are appended as a block, so point k of the array becomes mesh index
            // pointsStartIndex + k.
            mesh.Points.TryAddRange(points);
            if (mesh is TriangleMesh)
            {
                IList<IndexTriangle> triangles = (mesh as TriangleMesh).ChildrenIndexes;
                triangles.TryEnsureCapacity(segmentsCount);
                // The fan runs from points[0], which is the centre in ClosedByCenter mode and the
                // first arc point otherwise. With 5 points the triangles are (0,1,2), (0,2,3) and
                // (0,3,4), that is segmentsCount - 2 triangles.
                for (int num = 1; num < segmentsCount - 1; num++)
                {
                    triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + num, pointsStartIndex + num + 1));
                }
                // Only ClosedByEnds adds the extra triangle (0, n-1, 1) between the last and the
                // second point.
                if(arcMode == ArcModes.ClosedByEnds)
                {
                    triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + segmentsCount - 1, pointsStartIndex + 1));
                }
            }
            else
            {
                // Indices cover all segmentsCount points. When close is true, the start index is
                // appended so that the outline returns to its first point.
                List<int> indexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsStartIndex + segmentsCount - 1);
                if (close)
                {
                    indexes.Add(pointsStartIndex);
                }
                if (mesh is PolylineMesh)
                {
                    (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(indexes));
                }
                else if (mesh is PolygonMesh)
                {
                    (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(indexes));
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.TextureCoordinate.Name, ChannelBind.Point))
            {
                IList<Vector2> textureCoordinates = mesh.PointsChannel<Vector2>(CommonChannelsD3.TextureCoordinate.Name)?.Data;
                if (textureCoordinates != null)
                {
                    double width = halfWidth * 2;
                    double height = halfHeight * 2;
                    // The texture mapping matches MeshEllipse: offsets from the transformed origin
                    // divided by the full width and the negated full height. It covers every point
                    // this call added, including a ClosedByCenter centre.
                    Vector3 middle = transformation.TransformPoint(Vector3.Zero);
                    for (int indexPoints = pointsStartIndex; indexPoints < mesh.Points.Count; indexPoints++)
                    {
                        Vector3 point = mesh.Points[indexPoints];
                        textureCoordinates.Add(new Vector2((point.X1 - middle.X1) / width, (point.X2 - middle.X2) / -height));
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.Normal.Name, ChannelBind.Point))
            {
                IList<Vector3> normals = mesh.PointsChannel<Vector3>(CommonChannelsD3.Normal.Name)?.Data;
                if (normals != null)
                {
                    normals.TryEnsureCapacity(points.Length);
                    // The normal is sampled from the first, second and middle arc points, as in
                    // MeshEllipse. With 5 points these are indices 0, 1 and 2.
                    Vector3 normal = Plane.NormalFromPoints(points[0], points[1], points[points.Length / 2]);
                    for (int i = 0; i < points.Length; i++)
                    {
                        normals.Add(normal);
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Use null for no normal.
                    polygonNormals.TryEnsureCapacity(mesh.ChildrenCount - oldChildrenCount);
                    // One null per child this call added keeps the polygon-normal channel as long
                    // as the children list.
                    for (int i = oldChildrenCount; i < mesh.ChildrenCount; i++)
                    {
                        polygonNormals.Add(null);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates mesh from cuboid with center [0, 0, 0].
        /// </summary>
        /// <param name="halfWidth">Half size of width. The width of base cuboid before transformation</param>
        /// <param name="halfHeight">Half size of height. The height of base cuboid before transformation</param>
        /// <param name="halfDepth">Half size of depth. The depth of base cuboid before transformation</param>
        /// <param name="transformation">Axis definitions to set positions of points in the mesh.</param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <returns></returns>
        public static bool MeshCuboid(double halfWidth, double halfHeight, double halfDepth, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // Nothing is added only when all three half sizes are zero or negative. That still
            // counts as success.
            if(halfWidth <= 0 && halfHeight <= 0 && halfDepth <= 0)
            {
                return true;
            }
            // Try abstract empty dimensions.
            if (mesh is PolylineMesh)
            {
                // For polyline meshes only, a cuboid with one non-positive half size is drawn as a
                // single rectangle outline in the remaining two dimensions. Triangle and polygon
                // meshes still get the full box.
                if (halfWidth <= 0)
                {
                    // With no width, a quarter turn about E2 is prepended so that the rectangle,
                    // given halfDepth and halfHeight, stands across the depth axis.
                    transformation.Prepend(MatrixD3.Rotation(Vector3.E2, System.Math.PI / 2));
                    return MeshRectangle(halfDepth, halfHeight, transformation, mesh, requiredChannels);
                }
                else if (halfHeight <= 0)
                {
                    // With no height, the rectangle is given halfWidth and halfDepth, and
                    // MatrixD3.XYToXZ is prepended to it.
                    transformation.Prepend(MatrixD3.XYToXZ);
                    return MeshRectangle(halfWidth, halfDepth, transformation, mesh, requiredChannels);
                }
                else if (halfDepth <= 0)
                {
                    // With no depth, the rectangle already lies in the local XY plane, so no extra
                    // rotation is needed.
                    return MeshRectangle(halfWidth, halfHeight, transformation, mesh, requiredChannels);
                }
            }
            // Points 1 to 4 form the +depth face and points 5 to 8 the -depth face. Both run
            // counter-clockwise in XY, starting from (-w,-h).
            Vector3 point1 = new Vector3(-halfWidth, -halfHeight, halfDepth);
            Vector3 point2 = new Vector3(halfWidth, -halfHeight, halfDepth);
            Vector3 point3 = new Vector3(halfWidth, halfHeight, halfDepth);
            Vector3 point4 = new Vector3(-halfWidth, halfHeight, halfDepth);
            Vector3 point5 = new Vector3(-halfWidth, -halfHeight, -halfDepth);
            Vector3 point6 = new Vector3(halfWidth, -halfHeight, -halfDepth);
            Vector3 point7 = new Vector3(halfWidth, halfHeight, -halfDepth);
            Vector3 point8 = new Vector3(-halfWidth, halfHeight, -halfDepth);
            // The corners are transformed once here. They are then reused several times for the
            // duplicated face points below.
            transformation.TransformPoint(ref point1);
            transformation.TransformPoint(ref point2);
            transformation.TransformPoint(ref point3);
            transformation.TransformPoint(ref point4);
            transformation.TransformPoint(ref point5);
            transformation.TransformPoint(ref point6);
            transformation.TransformPoint(ref point7);
            transformation.TransformPoint(ref point8);
            int pointsStartIndex = mesh.Points.Count;
            int oldChildrenCount = mesh.ChildrenCount;
            if (mesh is TriangleMesh)
            {
                // Each of the 6 faces gets its own 4 points, 24 in total, so each face can carry
                // its own flat normal. Faces are added in this order: +z (1,2,3,4), -y (1,5,6,2),
                // +y (4,3,7,8), -x (5,1,4,8), +x (2,6,7,3), -z (6,5,8,7).
                mesh.Points.TryEnsureCapacity(24);
                mesh.Points.Add(point1);
                mesh.Points.Add(point2);
                mesh.Points.Add(point3);
                mesh.Points.Add(point4);
                mesh.Points.Add(point1);
                mesh.Points.Add(point5);
                mesh.Points.Add(point6);
                mesh.Points.Add(point2);
                mesh.Points.Add(point4);
                mesh.Points.Add(point3);
                mesh.Points.Add(point7);
                mesh.Points.Add(point8);
                mesh.Points.Add(point5);
                mesh.Points.Add(point1);
                mesh.Points.Add(point4);
                mesh.Points.Add(point8);
                mesh.Points.Add(point2);
                mesh.Points.Add(point6);
                mesh.Points.Add(point7);
                mesh.Points.Add(point3);
                mesh.Points.Add(point6);
                mesh.Points.Add(point5);
                mesh.Points.Add(point8);
                mesh.Points.Add(point7);
                TriangleMesh triangleMesh = mesh as TriangleMesh;
                triangleMesh.ChildrenIndexes.TryEnsureCapacity(12);
                for (int quad = 0; quad < 6; quad++)
                {
                    // Face q owns points start+4q to start+4q+3, and each face is split into
                    // (0,1,2) and (0,2,3). That gives 12 triangles. For q = 1 and start 0 the
                    // triangles are (4,5,6) and (4,6,7).
                    triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex + quad * 4, pointsStartIndex + 1 + quad * 4, pointsStartIndex + 2 + quad * 4));
                    triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex + quad * 4, pointsStartIndex + 2 + quad * 4, pointsStartIndex + 3 + quad * 4));
                }
            }
            else if (mesh is PolygonMesh)
            {
                // Polygon meshes use the same 24-point face layout as triangle meshes, so the
                // per-point normals below line up for both.
                mesh.Points.TryEnsureCapacity(24);
                mesh.Points.Add(point1);
                mesh.Points.Add(point2);
                mesh.Points.Add(point3);
                mesh.Points.Add(point4);
                mesh.Points.Add(point1);
                mesh.Points.Add(point5);
                mesh.Points.Add(point6);
                mesh.Points.Add(point2);
                mesh.Points.Add(point4);
                mesh.Points.Add(point3);
                mesh.Points.Add(point7);
                mesh.Points.Add(point8);
                mesh.Points.Add(point5);
                mesh.Points.Add(point1);
                mesh.Points.Add(point4);
                mesh.Points.Add(point8);
                mesh.Points.Add(point2);
                mesh.Points.Add(point6);
                mesh.Points.Add(point7);
                mesh.Points.Add(point3);
                mesh.Points.Add(point6);
                mesh.Points.Add(point5);
                mesh.Points.Add(point8);
                mesh.Points.Add(point7);
                PolygonMesh polygonMesh = mesh as PolygonMesh;
                polygonMesh.ChildrenIndexes.TryEnsureCapacity(6);
                for (int quad = 0; quad < 6; quad++)
                {
                    // One four-corner polygon per face, 6 children in total.
                    polygonMesh.ChildrenIndexes.Add(new IndexPolygon(pointsStartIndex + quad * 4, pointsStartIndex + 1 + quad * 4, pointsStartIndex + 2 + quad * 4, pointsStartIndex + 3 + quad * 4));
                }
            }
            else if (mesh is PolylineMesh)
            {
                // A wireframe needs only the 8 distinct corners.
                mesh.Points.TryEnsureCapacity(8);
                mesh.Points.Add(point1);
                mesh.Points.Add(point2);
                mesh.Points.Add(point3);
                mesh.Points.Add(point4);
                mesh.Points.Add(point5);
                mesh.Points.Add(point6);
                mesh.Points.Add(point7);
                mesh.Points.Add(point8);
                PolylineMesh polylineMesh = mesh as PolylineMesh;
                // Use each 'physical' point only once. Use points more than once maybe more effective.
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex, pointsStartIndex + 1, pointsStartIndex + 2, pointsStartIndex + 3, pointsStartIndex));
                // Children are two closed face loops, +depth and then -depth, followed by four
                // straight edges joining corresponding corners. That is 6 polylines.
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex + 4, pointsStartIndex + 5, pointsStartIndex + 6, pointsStartIndex + 7, pointsStartIndex + 4));
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex, pointsStartIndex + 4));
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex + 1, pointsStartIndex + 5));
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex + 2, pointsStartIndex + 6));
                polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex + 3, pointsStartIndex + 7));
            }
            // This block and the one further down look up the same channel name, with element
            // types Vector3 and Tuple. Each writes only when its typed lookup returns a channel.
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Vector3> polygonNormals = mesh.ChildrenChannel<Vector3>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Six new children, from a polygon or polyline mesh, get one transformed axis
                    // normal each, in the face order used above.
                    if(mesh.ChildrenCount - oldChildrenCount == 6)
                    {
                        polygonNormals.Add(transformation.TransformVector(Vector3.E3));
                        polygonNormals.Add(transformation.TransformVector(Vector3.E2Negated));
                        polygonNormals.Add(transformation.TransformVector(Vector3.E2));
                        polygonNormals.Add(transformation.TransformVector(Vector3.E1Negated));
                        polygonNormals.Add(transformation.TransformVector(Vector3.E1));
                        polygonNormals.Add(transformation.TransformVector(Vector3.E3Negated));
                    }
                    else
                    {
                        // Twelve triangles get each face normal twice, because every face was
                        // split into two triangles.
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E3), 2);
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E2Negated), 2);
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E2), 2);
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E1Negated), 2);
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E1), 2);
                        AddNormal(polygonNormals, transformation.TransformVector(Vector3.E3Negated), 2);
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.Normal.Name, ChannelBind.Point))
            {
                IList<Vector3> normals = mesh.PointsChannel<Vector3>(CommonChannelsD3.Normal.Name)?.Data;
                if (normals != null)
                {
                    // Four identical normals per face, matching the 24 points in face order. The
                    // polyline branch adds only 8 points, which get zero normals instead.
                    if (mesh is PolylineMesh)
                    {
                        // The polyline branch added 8 points, so this adds 8 zero vectors.
                        AddNormal(normals, Vector3.Zero, mesh.Points.Count - pointsStartIndex);
                    }
                    else
                    {
                        // Four copies per face, in the face order used for the 24 points: +z, -y,
                        // +y, -x, +x, -z. The axes pass through TransformVector, so they follow
                        // the cuboid's rotation.
                        AddNormal(normals, transformation.TransformVector(Vector3.E3), 4);
                        AddNormal(normals, transformation.TransformVector(Vector3.E2Negated), 4);
                        AddNormal(normals, transformation.TransformVector(Vector3.E2), 4);
                        AddNormal(normals, transformation.TransformVector(Vector3.E1Negated), 4);
                        AddNormal(normals, transformation.TransformVector(Vector3.E1), 4);
                        AddNormal(normals, transformation.TransformVector(Vector3.E3Negated), 4);
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Nulls are written only if the channel was found under the Tuple element
                    // type. One is added per child from this call.
                    polygonNormals.TryEnsureCapacity(mesh.ChildrenCount - oldChildrenCount);
                    // Use null for no normal.
                    for (int i = oldChildrenCount; i < mesh.ChildrenCount; i++)
                    {
                        polygonNormals.Add(null);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates mesh from  polyline.
        /// </summary>
        /// <param name="points">Polyline's points description.</param>
        /// <param name="transformation">Axis definitions to set positions of points in the mesh.</param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <returns></returns>
        public static bool MeshPolyline(IList<Vector3> points, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // An empty point list adds nothing and still reports success, whatever the mesh type.
            if(points.Count == 0)
            {
                return true;
            }
            // Polylines can be stored only in a PolylineMesh. Any other mesh is left untouched and
            // the call returns false.
            if (!(mesh is PolylineMesh polylineMesh))
            {
                return false;
            }
            int pointsStartIndex = mesh.Points.Count;
            mesh.Points.TryEnsureCapacity(points.Count);
            for (int point = 0; point < points.Count; point++)
            {
                // Each input point is transformed as it is copied. The input list itself is not
                // changed.
                mesh.Points.Add(transformation.TransformPoint(points[point]));
            }
            // The polyline is left open: indices run from start to start+Count-1, with no closing
            // index.
            List<int> pointsIndexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsStartIndex + points.Count - 1);
            polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsIndexes));
            // This call adds exactly one child, so exactly one null polygon normal is appended. No
            // point channels such as normals or texture coordinates are filled here.
            AddOneEmptyPolygonNormal(mesh, requiredChannels);
            return true;
        }
        /// <summary>
        /// Creates mesh from points where each point is reachable from each point by some polylines. In other words the path through points is not necessary unbroken.
        /// </summary>
        /// <param name="points">Geometry points.</param>
        /// <param name="transformation">How to position points in the mesh.</param>
        /// <param name="mesh">Destination mesh.</param>
        /// <param name="requiredChannels"></param>
        /// <returns></returns>
        public static bool MeshPolygon(IList<Vector3> points, MatrixD3 transformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            if (points.Count == 0)
            {
                return true;
            }
            int pointsStartIndex = mesh.Points.Count;
            int oldChildrenCount = mesh.ChildrenCount;
            // A polyline mesh accepts any non-empty point count and draws the polygon as an
            // outline.
            if (mesh is PolylineMesh)
            {
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int point = 0; point < points.Count; point++)
                {
                    mesh.Points.Add(transformation.TransformPoint(points[point]));
                }
                List<int> pointsIndexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsStartIndex + points.Count - 1);
                // The outline is closed only when there are more than two points. Two points give
                // a single segment rather than a segment drawn back on itself.
                if (pointsIndexes.Count > 2)
                {
                    pointsIndexes.Add(pointsStartIndex);
                }
                (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(pointsIndexes));
            }
            else if (mesh is PolygonMesh)
            {
                // A polygon or triangle child needs at least three points. With fewer, nothing is
                // added and the call still returns true.
                if (points.Count < 3)
                {
                    return true;
                }
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int point = 0; point < points.Count; point++)
                {
                    mesh.Points.Add(transformation.TransformPoint(points[point]));
                }
                List<int> pointsIndexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsStartIndex + points.Count - 1);
                (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(pointsIndexes));
            }
            else //TriangleMesh
            {
                // Triangle meshes receive the whole ring of new indices through mesh.Add, not
                // individual triangles.
                if (points.Count < 3)
                {
                    return true;
                }
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int point = 0; point < points.Count; point++)
                {
                    mesh.Points.Add(transformation.TransformPoint(points[point]));
                }
                int[] pointsIndexes = new int[points.Count];
                for (int point = 0; point < points.Count; point++)
                {
                    pointsIndexes[point] = pointsStartIndex + point;
                }
                mesh.Add(pointsIndexes);
            }
            // Every point-bound channel the caller declared, other than Positions, receives
            // exactly one entry per point added. This keeps point channels as long as the points
            // list.
            foreach (IChannelDeclaration<Vector3> channelDeclaration in requiredChannels)
            {
                if (channelDeclaration.BindType == ChannelBind.Point && channelDeclaration.Name != "Positions")
                {
                    if (channelDeclaration.Name == CommonChannelsD3.TextureCoordinate.Name)
                    {
                        Channel<string, Vector2> channel = mesh.PointsChannel<Vector2>("TextureCoordinates");
                        if (channel != null)
                        {
                            // Texture coordinates come from the bounding box of the untransformed
                            // input points, in X1 and X2. For points (0,0), (4,0) and (4,2), the
                            // point (4,0) maps to (1,0) and (4,2) maps to (1,1).
                            LinearAlgebra.Helper.MinMaxCoordinates(points, out Vector3 min, out Vector3 max);
                            double width = max.X1 - min.X1;
                            double height = max.X2 - min.X2;
                            for (int point = 0; point < points.Count; point++)
                            {
                                var polyPoint = points[point];
                                channel.Data.Add(new Vector2((polyPoint.X1 - min.X1) / width, (polyPoint.X2 - min.X2) / height));
                            }
                        }
                    }
                    else if (channelDeclaration.Name == CommonChannelsD3.Normal.Name)
                    {
                        Channel<string, Vector3> channel = mesh.PointsChannel<Vector3>(CommonChannelsD3.Normal.Name);
                        if (channel != null)
                        {
                            // One Newell normal is computed from the untransformed input points
                            // and repeated for every point added.
                            Vector3 normal = Helper.NewellsNormal(points);
                            for (int point = pointsStartIndex; point < mesh.Points.Count; point++)
                            {
                                channel.Data.Add(normal);
                            }
                        }
                    }
                    else
                    {
                        IChannel<string> channel = mesh.PointsChannel(channelDeclaration.Name);
                        if (channel != null)
                        {
                            // Any other declared point channel gets default values, one per added
                            // point.
                            channel.AddDefault(mesh.Points.Count - pointsStartIndex);
                        }
                    }
                }
            }
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    // Use null for no normal.
                    polygonNormals.TryEnsureCapacity(mesh.ChildrenCount - oldChildrenCount);
                    // One null per child added. For a triangle mesh this is however many children
                    // mesh.Add produced.
                    for (int i = oldChildrenCount; i < mesh.ChildrenCount; i++)
                    {
                        polygonNormals.Add(null);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates mesh from line.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="mesh">Destination mesh</param>
        /// <param name="requiredChannels"></param>
        /// <returns></returns>
        public static bool MeshLine(Vector3 start, Vector3 end, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // Like MeshPolyline, this accepts only a PolylineMesh and returns false otherwise.
            if (!(mesh is PolylineMesh polylineMesh))
            {
                return false;
            }
            int pointsStartIndex = mesh.Points.Count;
            mesh.Points.TryEnsureCapacity(2);
            // Start and end are stored as given: no transformation is applied here.
            mesh.Points.Add(start);
            mesh.Points.Add(end);
            polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex, pointsStartIndex + 1));
            // A two-point segment is one child, so one null polygon normal is added.
            AddOneEmptyPolygonNormal(mesh, requiredChannels);
            return true;
        }
        /// <summary>
        /// Computes points for ellipse arc.
        /// </summary>
        /// <param name="halfWidth"></param>
        /// <param name="halfHeight"></param>
        /// <param name="transformation"></param>
        /// <param name="segmentsCount"></param>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <param name="arcMode"></param>
        /// <param name="close"></param>
        /// <returns></returns>
        public static Vector3[] MeshEllipsePoints(double halfWidth, double halfHeight, MatrixD3 transformation, int segmentsCount, double startAngle, double endAngle, ArcModes arcMode, out bool close)
        {
            // A span of 2π, within 1e-6, counts as a full circle whatever the arc mode.
            bool fullCircle = (endAngle - startAngle).Equal(System.Math.PI * 2, 1e-06);
            // The outline must be closed for a full circle, or for any mode other than Open.
            close = fullCircle || arcMode != ArcModes.Open;
            Vector3[] points = new Vector3[segmentsCount];
            double alpha = startAngle;
            double d;
            if (fullCircle)
            {
                // For a full circle the span is divided by the point count, so the last point
                // stops one step short of the first. With 4 points the angles are 0, π/2, π and
                // 3π/2.
                d = (endAngle - startAngle) / segmentsCount;
            }
            else
            {
                // For an arc both end angles are included, so the span is divided into
                // segmentsCount - 1 steps. For example, a span of π with 5 points gives a step of
                // π/4.
                d = (endAngle - startAngle) / (segmentsCount - 1);
            }

            // In ClosedByCenter mode, slot 0 holds the centre and only segmentsCount - 1 points
            // lie on the arc, so the step is recomputed over segmentsCount - 2 gaps. With 5 points
            // and a span of π the step is π/3, giving arc angles 0, π/3, 2π/3 and π.
            if(!fullCircle && arcMode == ArcModes.ClosedByCenter)
            {
                d = (endAngle - startAngle) / (segmentsCount - 2);
                points[0] = new Vector3(0, 0, 0);
                for (int index = 1; index < segmentsCount; index++)
                {
                    points[index] = new Vector3(Ellipse<Vector3>.PositionX1(halfWidth, System.Math.Cos(alpha)), Ellipse<Vector3>.PositionX2(halfHeight, System.Math.Sin(alpha)), 0);
                    alpha += d;
                }
            }
            else
            {
                for (int index = 0; index < segmentsCount; index++)
                {
                    points[index] = new Vector3(Ellipse<Vector3>.PositionX1(halfWidth, System.Math.Cos(alpha)), Ellipse<Vector3>.PositionX2(halfHeight, System.Math.Sin(alpha)), 0);
                    alpha += d;
                }
            }

            // The centre and the arc points are transformed together, in place, before the array
            // is returned.
            transformation.TransformPoints(points);
            return points;
        }
        #endregion
        #region Geometry specific functions
        /// <summary>
        /// Dispatches on the runtime type in a fixed order, and each recognised branch returns true
        /// regardless of what its mesher reported. Only unrecognised types, and extrusions with
        /// another base, return false. inifiniteGeometrySize sets how much of a ray or an unbounded
        /// line is drawn.
        /// </summary>
        private bool MeshGeometry(IGeometry<Vector3> geometry, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels, double inifiniteGeometrySize = 0d)
        {
            if (geometry is Rectangle rectangleGeometry)
            {
                MeshRectangle(rectangleGeometry, MatrixD3.Identity, mesh, requiredChannels);
                return true;
            }
            else if (geometry is Ellipse ellipseGeometry)
            {
                MeshEllipse(ellipseGeometry, MatrixD3.Identity, mesh, requiredChannels);
                return true;
            }
            else if (geometry is Polygon polygonGeometry)
            {
                MeshPolygon(polygonGeometry.Points, MatrixD3.Identity, mesh, requiredChannels);
                return true;
            }
            else if (geometry is Polyline polylineGeometry)
            {
                MeshPolyline(polylineGeometry.Points, MatrixD3.Identity, mesh, requiredChannels);
                return true;
            }
            else if (geometry is Line lineGeometry)
            {
                if (lineGeometry.Type == LineTypes.Segment)
                {
                    MeshLine(lineGeometry.Start, lineGeometry.End, mesh, requiredChannels);
                }
                else if (lineGeometry.Type == LineTypes.Ray)
                {
                    // A ray is cut at parameter inifiniteGeometrySize from its start.
                    MeshLine(lineGeometry.Start, lineGeometry.Point(inifiniteGeometrySize), mesh, requiredChannels);
                }
                else if (lineGeometry.Type == LineTypes.Line)
                {
                    // An unbounded line is cut symmetrically, from parameter -size/2 to +size/2. A
                    // size of 100 gives the span from -50 to 50.
                    MeshLine(lineGeometry.Point(-inifiniteGeometrySize / 2), lineGeometry.Point(inifiniteGeometrySize / 2), mesh, requiredChannels);
                }
                return true;
            }
            else if (geometry is Cuboid cuboidGeometry)
            {
                // The cuboid is built around the origin and then moved by a translation to its
                // NonTransformMiddle. Its own transformation, if any, is appended after that.
                MatrixD3 transformation = MatrixD3.Translation(cuboidGeometry.NonTransformMiddle);
                if (cuboidGeometry.Transformation != null)
                {
                    transformation.Append(cuboidGeometry.Transformation.ToMatrixD3());
                }
                MeshCuboid(cuboidGeometry.HalfSize.Width, cuboidGeometry.HalfSize.Height, cuboidGeometry.HalfSize.Depth, transformation, mesh, requiredChannels);
                return true;
            }
            else if (geometry is ExtrudedGeometryVector eg)
            {
                // The caps are already positioned by Bottom and Top, so no further transformation
                // is applied to them. Only the extrusion vector is rotated by the shape's
                // transformation.
                MatrixD3 transformation = MatrixD3.Identity;
                Vector3 extrusionVector = eg.ExtrusionVector;
                eg.Transformation?.TransformVector(ref extrusionVector);
                if (eg.Base is Rectangle)
                {
                    // This is the index of the first bottom corner. The side walls are built from
                    // the bottom points in this range.
                    int bottomPointsIndex = mesh.Points.Count;
                    MeshRectangle(eg.Bottom as Rectangle, transformation, mesh, requiredChannels);
                    if (eg.Height > 0)
                    {
                        // The top cap starts right after the bottom cap's points. That index is
                        // also passed as the exclusive end of the bottom range when generating the
                        // sides.
                        int topPointsIndex = mesh.Points.Count;
                        MeshRectangle(eg.Top as Rectangle, transformation, mesh, requiredChannels);
                        // Rectangle sides are passed false, so they get null polygon normals
                        // instead of computed pairs.
                        GenerateExtrudedSurface(mesh, bottomPointsIndex, topPointsIndex, extrusionVector, false, requiredChannels);
                    }
                    return true;
                }
                else if (eg.Base is Ellipse)
                {
                    // The bottom ellipse's outline starts one index after the current count. In a
                    // TriangleMesh, MeshEllipse puts the fan centre [0, 0] first, and the side
                    // walls must not go through the centre. For polygon and polyline meshes no
                    // centre point is added, so no offset is applied.
                    int bottomPointsIndex = mesh.Points.Count + (mesh is TriangleMesh ? 1 : 0); // Ellipse contains point [0, 0].
                    // This is called after the index above is computed, because the offset depends
                    // on the point count before the bottom ellipse is added.
                    MeshEllipse(eg.Bottom as Ellipse, transformation, mesh, requiredChannels);
                    if (eg.Height > 0)
                    {
                        int topPointsIndex = mesh.Points.Count;
                        MeshEllipse(eg.Top as Ellipse, transformation, mesh, requiredChannels);
                        // Ellipse sides are passed true, so each side gets a pair of neighbouring
                        // normals in the polygon-normal channel.
                        GenerateExtrudedSurface(mesh, bottomPointsIndex, topPointsIndex, extrusionVector, true, requiredChannels);
                    }
                    return true;
                }
                else if (eg.Base is Polygon)
                {
                    // If MeshPolygon adds nothing, for example with fewer than three points in a
                    // polygon mesh, this index equals the top index and no side walls are
                    // produced.
                    int bottomPointsIndex = mesh.Points.Count;
                    MeshPolygon( (eg.Bottom as Polygon).Points, transformation, mesh, requiredChannels);
                    if (eg.Height > 0)
                    {
                        int topPointsIndex = mesh.Points.Count;
                        MeshPolygon( (eg.Top as Polygon).Points, transformation, mesh, requiredChannels);
                        // Polygon sides, like rectangle sides, are passed false, so they get null
                        // polygon normals.
                        GenerateExtrudedSurface(mesh, bottomPointsIndex, topPointsIndex, extrusionVector, false, requiredChannels);
                    }
                    return true;
                }
            }
            // Reached for unknown geometry types, and for extrusions whose base is none of the
            // three handled shapes. The caller then tries the parametric fallback.
            return false;
        }
        private void MeshEllipse(Ellipse ellipse, MatrixD3 globalTransformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // Transforms are chained in this order: an optional flip, a half-turn about E2, then
            // the ellipse's own transformation, then the global transformation.
            MatrixD3 transformation = MatrixD3.Identity;
            if (ellipse.IsFlipped)
            {
                transformation.Append(MatrixD3.Rotation(Vector3.E2, System.Math.PI));
            }
            if (ellipse.Transformation != null)
            {
                transformation.Append(ellipse.Transformation.ToMatrixD3());
            }
            transformation.Append(globalTransformation);
            ellipse.GetArc(out double startAngle, out double endAngle);
            int segmentsCount;
            if (this.MeshingMethod == MeshingMethod.FixedCount)
            {
                // FixedCount stores the count in MeshStep, and the cast truncates it, so a stored
                // 12.7 becomes 12 segments.
                segmentsCount = (int)this.MeshStep;
            }
            else
            {
                // With a fixed step, the 2D mesher derives the count from the half sizes, the
                // angular range and the step length.
                segmentsCount = D2.SimpleMesher.ComputeEllipseSegmentsCount(ellipse.HalfSize.Width, ellipse.HalfSize.Height, startAngle, endAngle, this.MeshStep);
            }
            // The same 1e-6 tolerance as in MeshEllipsePoints decides whether a closed ellipse or
            // an arc is produced.
            if ((endAngle - startAngle).Equal(System.Math.PI * 2, 1e-06))
            {
                MeshEllipse(ellipse.HalfSize.Width, ellipse.HalfSize.Height, transformation, mesh, requiredChannels, segmentsCount);
            }
            else
            {
                // For an arc, the count becomes the number of points MeshEllipsePoints generates,
                // and ArcMode decides how the ends are closed.
                MeshArc(ellipse.HalfSize.Width, ellipse.HalfSize.Height, transformation, mesh, requiredChannels, segmentsCount, startAngle, endAngle, ellipse.ArcMode);
            }
        }
        /// <summary>
        /// Builds a fan around a centre at pointsStartIndex with count rim points after it. With
        /// count 3 and start 0 this gives (0,1,2), (0,2,3) and the closing (0,3,1).
        /// </summary>
        internal static void GenerateEllipseIndices(IList<IndexTriangle> triangles, int pointsStartIndex, int count)
        {
            triangles.TryEnsureCapacity(count);
            for (int num = 1; num < count; num++)
            {
                triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + num, pointsStartIndex + num + 1));
            }
            triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + count, pointsStartIndex + 1));
        }
        /// <summary>
        /// The polygon uses count consecutive indices, from start to start+count-1, with no
        /// repeated closing index.
        /// </summary>
        internal static void GenerateEllipseIndices(IList<IndexPolygon> polygons, int pointsStartIndex, int count)
        {
            int pointsEndIndex = pointsStartIndex + count - 1;
            List<int> indexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsEndIndex);
            polygons.Add(new IndexPolygon(indexes));
        }
        /// <summary>
        /// Same range as the polygon overload, but the start index is appended so that the polyline
        /// closes.
        /// </summary>
        internal static void GenerateEllipseIndices(IList<IndexPolyline> polylines, int pointsStartIndex, int count)
        {
            int pointsEndIndex = pointsStartIndex + count - 1;
            List<int> indexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsEndIndex);
            indexes.Add(pointsStartIndex);
            polylines.Add(new IndexPolyline(indexes));
        }
        /// <summary>
        /// The same fan as the first overload, except that the closing triangle back to point 1 is
        /// added only for a full circle.
        /// </summary>
        internal static void GenerateEllipseIndices(IList<IndexTriangle> triangles, int count, bool isFullCircle, int pointsStartIndex)
        {
            triangles.TryEnsureCapacity(count);
            for (int num = 1; num < count; num++)
            {
                triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + num, pointsStartIndex + num + 1));
            }
            if (isFullCircle)
            {
                triangles.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + count, pointsStartIndex + 1));
            }
        }
        internal static void GenerateEllipseIndices(IList<IndexPolygon> polygons, int count, bool isFullCircle, int pointsStartIndex)
        {
            // A full circle uses count points. An arc uses count + 1 points, from start to
            // start+count, so with count 4 and start 0 the indices are 0 to 4.
            int pointsEndIndex = isFullCircle ? pointsStartIndex + count - 1 : pointsStartIndex + count;
            List<int> indexes = CollectionsHelper.GenerateIndices(pointsStartIndex, pointsEndIndex);
            polygons.Add(new IndexPolygon(indexes));
        }
        internal static void GenerateEllipseIndices(IList<IndexPolyline> polylines, int startIndex, int endIndex, bool addStartIndex = false)
        {
            // The indices are inclusive of both startIndex and endIndex. addStartIndex closes the
            // outline by repeating the first index.
            List<int> indexes = CollectionsHelper.GenerateIndices(startIndex, endIndex);
            if (addStartIndex)
            {
                indexes.Add(startIndex);
            }
            polylines.Add(new IndexPolyline(indexes));
        }
        private static void MeshRectangle(Rectangle rectangle, MatrixD3 globalTransformation, IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // The rectangle is meshed around the origin and moved to its NonTransformMiddle first.
            MatrixD3 transformation = MatrixD3.Translation(rectangle.NonTransformMiddle);
            if (rectangle.IsFlipped)
            {
                // A flipped rectangle gets a half-turn about E2, built with NonTransformMiddle as
                // the third argument of Rotation.
                transformation.Append(MatrixD3.Rotation(Vector3.E2, System.Math.PI, rectangle.NonTransformMiddle));
            }
            if (rectangle.Transformation != null)
            {
                transformation.Append(rectangle.Transformation.ToMatrixD3());
            }
            // The global transformation is applied last, after the rectangle's own transformation.
            transformation.Append(globalTransformation);
            MeshRectangle(rectangle.HalfSize.Width, rectangle.HalfSize.Height, transformation, mesh, requiredChannels);
        }
        private static void AddNormal(IList<Vector3> normals, Vector3 normal, int count)
        {
            // Appends count copies of the same vector. MeshCuboid uses it for four points per face
            // or two triangles per face.
            for (int i = 0; i < count; i++)
            {
                normals.Add(normal);
            }
        }
        private static void GenerateExtrudedSurface(IMesh<Vector3> mesh, int pointsStartingIndex, int bottomPointsCount, Vector3 extrusionVector, bool canGeneratePolygonNormals, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            // A zero extrusion adds no side points or children. The polygon-normal channel is not
            // padded either.
            if (extrusionVector.IsZero)
            {
                return;
            }
            bool normals = requiredChannels.Contains(CommonChannelsD3.Normal.Name, ChannelBind.Point);
            bool textureCoord = requiredChannels.Contains(CommonChannelsD3.TextureCoordinate.Name, ChannelBind.Point);
            bool generatePolygonNormals = requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children);
            int childrenStartingIndex = mesh.ChildrenCount;
            IList<Vector3> pointsNormals = null;
            if (normals)
            {
                // Point normals are looked up under the literal channel name Normals, and only
                // when the caller declared the normal channel.
                pointsNormals = mesh.PointsChannel<Vector3>("Normals")?.Data;
            }
            // Generate mesh between two surfaces. Two triangles between each nearest point.
            List<Vector3> polygonNormals = new List<Vector3>();
            // Each bottom point is paired with the next, and the last wraps back to
            // pointsStartingIndex. For bottom points 10 to 13 (end 14) the edges are 10-11, 11-12,
            // 12-13 and 13-10, giving one side per edge.
            for (int point = pointsStartingIndex; point < bottomPointsCount; point++)
            {
                Vector3 startPoint1 = mesh.Points[point];
                Vector3 startPoint2 = mesh.Points[(point + 1 >= bottomPointsCount) ? pointsStartingIndex : point + 1];
                Vector3 endPoint2 = startPoint2 + extrusionVector;
                Vector3 endPoint1 = startPoint1 + extrusionVector;
                // Each side gets four fresh points rather than sharing bottom points, so it can
                // carry its own flat normal.
                int pointsStartIndex = mesh.Points.Count;
                // The order is bottom edge forwards, then top edge backwards: start1, start2,
                // end2, end1. The index patterns below rely on this order.
                mesh.Points.Add(startPoint1);
                mesh.Points.Add(startPoint2);
                mesh.Points.Add(endPoint2);
                mesh.Points.Add(endPoint1);
                if(pointsNormals != null)
                {
                    // All four points of the side share the normal of the plane through start1,
                    // end2 and start2.
                    Vector3 normal = Plane.NormalFromPoints(startPoint1, endPoint2, startPoint2);
                    for (int pointIndex = 0; pointIndex < 4; pointIndex++)
                    {
                        pointsNormals.Add(normal);
                    }
                }
                if(polygonNormals != null)
                {
                    // One side normal is collected per edge. Later they are paired with their
                    // neighbours for the polygon-normal channel.
                    polygonNormals.Add(Plane.NormalFromPoints(startPoint1, endPoint2, startPoint2));
                }
                // The quad is listed as 0, 3, 2, 1, which winds it the opposite way to the order
                // the points were added in.
                if (mesh is PolygonMesh)
                {
                    (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(pointsStartIndex, pointsStartIndex + 3, pointsStartIndex + 2, pointsStartIndex + 1));
                }
                else if (mesh is PolylineMesh)
                {
                    PolylineMesh polylineMesh = mesh as PolylineMesh;
                    // Each side contributes only its two vertical edges, so neighbouring sides
                    // draw the same vertical line twice. The caps already supply the horizontal
                    // outlines.
                    polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex, pointsStartIndex + 3));
                    polylineMesh.ChildrenIndexes.Add(new IndexPolyline(pointsStartIndex + 1, pointsStartIndex + 2));
                }
                else if(mesh is TriangleMesh)
                {
                    TriangleMesh triangleMesh = mesh as TriangleMesh;
                    // The triangles (0,2,1) and (0,3,2) use the same reversed winding as the
                    // polygon quad.
                    triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + 2, pointsStartIndex + 1));
                    triangleMesh.ChildrenIndexes.Add(new IndexTriangle(pointsStartIndex, pointsStartIndex + 3, pointsStartIndex + 2));
                }
            }
            // Has mesh polygon normals
            if (generatePolygonNormals)
            {
                IList<Tuple> fragmentNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (fragmentNormals != null)
                {
                    // Computing polygon normals is not supported.
                    if (!canGeneratePolygonNormals)
                    {
                        // When per-side normals cannot be computed, the channel is padded with
                        // nulls ("no normal") until it reaches mesh.ChildrenCount. The target is
                        // the children count, and the method returns early
                        // here.
                        while (fragmentNormals.Count < mesh.ChildrenCount)
                        {
                            // Nulls are appended until the channel count equals the mesh's whole
                            // children count.
                            fragmentNormals.Add(null);
                        }
                        return;
                    }
                    // Each side adds two pairs: its previous neighbour's normal with its own, and
                    // its own with the next neighbour's. With 4 sides, side 0 gives (n3,n0) and
                    // (n0,n1), and side 3 wraps to give (n2,n3) and (n3,n0).
                    fragmentNormals.TryEnsureCapacity(polygonNormals.Count * 2);
                    for (int i = 0; i < polygonNormals.Count; i++)
                    {
                        int previousIndex = i == 0 ? polygonNormals.Count - 1 : i - 1;
                        int nextIndex = i == polygonNormals.Count - 1 ? 0 : i + 1;
                        fragmentNormals.Add(new Tuple(polygonNormals[previousIndex], polygonNormals[i]));
                        fragmentNormals.Add(new Tuple(polygonNormals[i], polygonNormals[nextIndex]));
                    }
                }
            }

        }
        /// <summary>
        /// Used by MeshPolyline and MeshLine, which each add exactly one child. It keeps the
        /// polygon-normal channel one entry per child when that channel is requested and present.
        /// </summary>
        private static void AddOneEmptyPolygonNormal(IMesh<Vector3> mesh, ChannelSetDeclaration<Vector3> requiredChannels)
        {
            if (requiredChannels.Contains(CommonChannelsD3.PolygonNormal.Name, ChannelBind.Children))
            {
                IList<Tuple> polygonNormals = mesh.ChildrenChannel<Tuple>(CommonChannelsD3.PolygonNormal.Name)?.Data;
                if (polygonNormals != null)
                {
                    polygonNormals.Add(null);
                }
            }
        }
        #endregion
    }
}
