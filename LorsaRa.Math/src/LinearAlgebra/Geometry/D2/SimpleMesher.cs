/*
 * Turns 2D geometry into mesh data, adding vertices, index lists and texture coordinates to a
 * caller's mesh. The two Mesh methods first try MeshGeometry, which recognises rectangles,
 * ellipses, polygons, polylines and lines and sends each to a static helper. Any other shape goes
 * to a uniform parametric mesher if it is parametric; if not, the result is false. Every static
 * helper appends to the mesh rather than replacing its contents. Each one records
 * mesh.Points.Count before it adds points, so the new index lists refer only to the new points.
 * MeshingMethod decides whether MeshStep is read as a vertex count or as a distance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    /// <summary>Represents a simple mesher that generates a mesh as a set of elements (vertices, polylines, triangles).</summary>
    public class SimpleMesher : ISurfaceMesher<Vector2>, ICurveMesher<Vector2>, ISerializable
    {

        #region fields

        /// <summary>
        /// Meshes any parametric surface that MeshGeometry does not recognise; it is built in the
        /// constructor with the fallback step.
        /// </summary>
        private UniformParametricSurfaceMesher _fallbackSurfaceMesher;
        /// <summary>
        /// Meshes parametric curves that MeshGeometry does not recognise; Serialize reads its Step
        /// as the stored fallback step.
        /// </summary>
        private UniformParametricCurveMesher _fallbackCurveMesher;

        #endregion

        #region constructors

        /// <summary>
        /// Private, so instances come only from FixedCount, FixedStep or the nested Activator. Both
        /// fallback meshers get the same fallbackMesherStep.
        /// </summary>
        private SimpleMesher(MeshingMethod meshingMethod, double meshStep, double fallbackMesherStep)
        {
            // In FixedCount mode this holds the vertex count as a double; private MeshEllipse
            // casts it back to int.
            MeshStep = meshStep;
            MeshingMethod = meshingMethod;
            _fallbackSurfaceMesher = new UniformParametricSurfaceMesher(fallbackMesherStep, false);
            _fallbackCurveMesher = new UniformParametricCurveMesher(fallbackMesherStep);
        }

        #endregion

        #region properties

        /// <summary>Gets the mesh step.</summary>
        public double MeshStep { get; private set; }

        /// <summary>Gets or sets the meshing method.</summary>
        public MeshingMethod MeshingMethod { get; set; }

        #endregion

        #region methods

        /// <summary>Generates a surface mesh.</summary>
        public bool Mesh(ISurface<Vector2> surface, IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            // Polyline meshes are outlines, so they receive the curve channel set even when a
            // surface is being meshed.
            ChannelSetDeclaration<Vector2> requiredChannels = mesh is PolylineMesh ? parameters.RequiredCurveChannels : parameters.RequiredSurfaceChannels;
            if (MeshGeometry(surface, mesh, requiredChannels, parameters.InifiniteLenght))
                return true;
            // Reached only for geometry that MeshGeometry does not recognise; non-parametric
            // surfaces give false and leave the mesh unchanged.
            return surface is IParametricSurface<Vector2> ? _fallbackSurfaceMesher.Mesh(surface as IParametricSurface<Vector2>, mesh, parameters) : false;
        }

        /// <summary>Generates a curve mesh.</summary>
        public bool Mesh(ICurve<Vector2> curve, IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            ChannelSetDeclaration<Vector2> requiredChannels = parameters.RequiredCurveChannels;
            // Curves always use the curve channel set, whatever kind of mesh is passed in.
            if (MeshGeometry(curve, mesh, requiredChannels, parameters.InifiniteLenght))
                return true;
            // Same fallback as the surface overload, but through the curve mesher.
            return curve is IParametricCurve<Vector2> ? _fallbackCurveMesher.Mesh(curve as IParametricCurve<Vector2>, mesh, parameters) : false;
        }

        /// <summary>Copies bytes to list directly.</summary>
        public void AddBytes(List<byte> bytes)
        {
            // Writes the 8 bytes of the double MeshStep and then a single byte for the method, so
            // the enum value is cut to one byte.
            LorsaRa.Common.Collections.Helper.CopyTo(BitConverter.GetBytes(MeshStep), bytes);
            bytes.Add((byte)MeshingMethod);
        }

        /// <summary>Serves as a hash function for this type.</summary>
        public override int GetHashCode()
        {
            // Built only from the two values that Equals compares; the fallback step plays no
            // part.
            return MeshingMethod.GetHashCode() ^ MeshStep.GetHashCode();
        }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj)
        {
            SimpleMesher m = obj as SimpleMesher;
            // MeshStep is compared with an absolute tolerance of 1e-12, so steps that differ by
            // rounding noise count as equal.
            return m != null && m.MeshingMethod == MeshingMethod && DoubleHelper.Equal(m.MeshStep, MeshStep, 1e-12);
        }

        /// <summary>
        /// Stores MeshStep, MeshingMethod and the fallback mesher step.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
            // The property names written here must match the ones that Activator.CreateObject
            // reads.
            data.AddValueType(MeshStep, "MeshStep");
            data.AddValueType(MeshingMethod, "MeshingMethod");
            // Both fallback meshers were built with the same step, so storing one of them is
            // enough to rebuild both.
            data.AddValueType(_fallbackCurveMesher.Step, "FallbackMesherStep");
        }

        #endregion

        #region static functions

        /// <summary>Creates a mesher that generates fixed number of vertices.</summary>
        public static SimpleMesher FixedCount(int count, double fallbackMesherStep)
        {
            // The count is stored in MeshStep, and fallbackMesherStep is kept separate because a
            // count is not a distance for the parametric meshers.
            return new SimpleMesher(MeshingMethod.FixedCount, count, fallbackMesherStep);
        }

        /// <summary>Creates a mesher that generates vertices with fixed distance from each other.</summary>
        public static SimpleMesher FixedStep(double fixedStep)
        {
            // The same distance drives both the direct meshing and the fallback meshers.
            return new SimpleMesher(MeshingMethod.FixedStep, fixedStep, fixedStep);
        }

        /// <summary>Generates a rectangle mesh and adds it to the mesh.</summary>
        public static bool MeshRectangle(double halfWidth, double halfHeight, MatrixD2 transformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            // Corners are built around the origin in the order a(-,-), b(+,-), c(+,+), d(-,+); the
            // index patterns below depend on this order.
            Vector2 a = new Vector2(-halfWidth, -halfHeight);
            Vector2 b = new Vector2(halfWidth, -halfHeight);
            Vector2 c = new Vector2(halfWidth, halfHeight);
            Vector2 d = new Vector2(-halfWidth, halfHeight);
            transformation.TransformPoint(ref a);
            transformation.TransformPoint(ref b);
            transformation.TransformPoint(ref c);
            transformation.TransformPoint(ref d);
            // The new corners will sit at startIndex through startIndex+3, whatever points the
            // mesh already holds.
            int startIndex = mesh.Points.Count;
            int indexBufferStartIndex = mesh.ChildrenCount;
            mesh.Points.TryEnsureCapacity(4);
            mesh.Points.Add(a);
            mesh.Points.Add(b);
            mesh.Points.Add(c);
            mesh.Points.Add(d);
            if (mesh is TriangleMesh)
            {
                TriangleMesh m = mesh as TriangleMesh;
                // Two triangles split the quad along the a–c diagonal. For example, with
                // startIndex 10 they are (10,11,12) and (10,12,13).
                m.ChildrenIndexes.Add(new IndexTriangle(startIndex, startIndex + 1, startIndex + 2));
                m.ChildrenIndexes.Add(new IndexTriangle(startIndex, startIndex + 2, startIndex + 3));
            }
            else if (mesh is PolygonMesh)
                (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(startIndex, startIndex + 1, startIndex + 2, startIndex + 3));
            else if (mesh is PolylineMesh)
                (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(startIndex, startIndex + 1, startIndex + 2, startIndex + 3, startIndex));
            // Texture coordinates go in only when the channel is both required and present on the
            // mesh, one per corner in corner order.
            if (requiredChannels.Contains(CommonChannelsD2.TextureCoordinate.Name))
            {
                IList<Vector2> texCoords = mesh.PointsChannel<Vector2>(CommonChannelsD2.TextureCoordinate.Name)?.Data;
                if (texCoords != null)
                {
                    // V is flipped: corner a (-w,-h) gets (0,1) and corner c (+w,+h) gets (1,0).
                    texCoords.Add(new Vector2(0, 1));
                    texCoords.Add(new Vector2(1, 1));
                    texCoords.Add(new Vector2(1, 0));
                    texCoords.Add(new Vector2(0, 0));
                }
            }
            // Always true. A mesh that is not a triangle, polygon or polyline mesh still gains the
            // four points, just with no child indices.
            return true;
        }

        /// <summary>Generates the points of a rectangle mesh.</summary>
        public static Vector2[] MeshRectanglePoints(double halfWidth, double halfHeight, MatrixD2 transformation)
        {
            // Same corner order as MeshRectangle, so these points line up with its index patterns.
            Vector2[] result = new Vector2[]
            {
                new Vector2(-halfWidth,-halfHeight),
                new Vector2( halfWidth,-halfHeight),
                new Vector2( halfWidth, halfHeight),
                new Vector2(-halfWidth, halfHeight)
            };
            transformation.TransformPoints(result);
            return result;
        }

        /// <summary>Generates a ellipse mesh and adds it to the mesh.</summary>
        public static bool MeshEllipse(double halfWidth, double halfHeight, MatrixD2 transformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels, int segmentsCount)
        {
            Vector2[] vertices;

            double actualAngle = 0;
            // The step is one full turn divided evenly, so the last rim point stops one step short
            // of 2π and never repeats the first point. For example, with 4 segments it is π/2.
            double angleStep = System.Math.PI * 2 / segmentsCount;
            if (mesh is TriangleMesh)
            {
                // Triangle meshes get an extra centre vertex at index 0 to serve as the hub of a
                // triangle fan.
                vertices = new Vector2[segmentsCount + 1];
                vertices[0] = new Vector2(0, 0);
                for (int i = 1; i <= segmentsCount; i++)
                {
                    vertices[i] = new Vector2(Ellipse<Vector2>.PositionX1(halfWidth, System.Math.Cos(actualAngle)), Ellipse<Vector2>.PositionX2(halfHeight, System.Math.Sin(actualAngle)));
                    actualAngle += angleStep;
                }
            }
            else
            {
                // Outline meshes need only the rim points; the loop is closed later by repeating
                // the first index.
                vertices = new Vector2[segmentsCount];
                for (int i = 0; i < segmentsCount; i++)
                {
                    vertices[i] = new Vector2(Ellipse<Vector2>.PositionX1(halfWidth, System.Math.Cos(actualAngle)), Ellipse<Vector2>.PositionX2(halfHeight, System.Math.Sin(actualAngle)));
                    actualAngle += angleStep;
                }
            }
            transformation.TransformPoints(vertices);

            // Taken after the vertices are transformed but before they are added, so startIndex
            // points at the first new vertex, which is the centre in fan mode.
            int startIndex = mesh.Points.Count;
            mesh.Points.TryAddRange(vertices);
            if (mesh is TriangleMesh)
            {
                IList<IndexTriangle> triangles = (mesh as TriangleMesh).ChildrenIndexes;
                triangles.TryEnsureCapacity(segmentsCount);
                for (int j = 1; j < segmentsCount; j++)
                    triangles.Add(new IndexTriangle(startIndex, startIndex + j, startIndex + j + 1));
                triangles.Add(new IndexTriangle(startIndex, startIndex + segmentsCount, startIndex + 1));
            }
            else
            {
                // Indices for the rim points, with the first index repeated at the end so the
                // outline closes. For example, 4 points at startIndex 0 give 0,1,2,3,0.
                List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(startIndex, startIndex + segmentsCount - 1);
                indices.Add(startIndex);
                if (mesh is PolylineMesh)
                    (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(indices));
                else if (mesh is PolygonMesh)
                    (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(indices));
            }

            if (requiredChannels.Contains(CommonChannelsD2.TextureCoordinate.Name))
            {
                IList<Vector2> texCoords = mesh.PointsChannel<Vector2>(CommonChannelsD2.TextureCoordinate.Name)?.Data;
                if (texCoords != null)
                {
                    // Coordinates are measured from the transformed origin and divided by the full
                    // untransformed width and height. With an identity transform, the point
                    // (halfWidth, 0) maps to (0.5, 0), and the centre vertex maps to (0,0).
                    double wid = halfWidth * 2;
                    double hei = halfHeight * 2;
                    // The ellipse is built around the origin, so transforming the origin gives its
                    // centre in the mesh.
                    Vector2 start = transformation.TransformPoint(Vector2.Zero);
                    for (int i = startIndex; i < mesh.Points.Count; i++)
                    {
                        Vector2 t = mesh.Points[i];
                        // The X2 term is negated to flip V, matching the flip used for rectangles.
                        texCoords.Add(new Vector2((t.X1 - start.X1) / wid, (t.X2 - start.X2) / hei * -1));
                    }
                }
            }
            return true;
        }

        /// <summary>Generates a arc mesh and adds it to the mesh.</summary>
        public static bool MeshArc(double halfWidth, double halfHeight, MatrixD2 transformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels, int segmentsCount, double startAngle, double endAngle, ArcModes arcMode)
        {
            bool close;
            // Returns exactly segmentsCount vertices, already transformed. For ClosedByCenter
            // arcs, vertex 0 is the ellipse centre.
            Vector2[] vertices = MeshEllipsePoints(halfWidth, halfHeight, transformation, segmentsCount, startAngle, endAngle, arcMode, out close);

            int startIndex = mesh.Points.Count;
            mesh.Points.TryAddRange(vertices);
            if (mesh is TriangleMesh)
            {
                IList<IndexTriangle> triangles = (mesh as TriangleMesh).ChildrenIndexes;
                triangles.TryEnsureCapacity(segmentsCount);
                // Fan triangles from vertex 0 over neighbouring vertices 1 to n-1. When the arc is
                // closed by its centre, vertex 0 is that centre, so this forms a pie slice.
                for (int j = 1; j < segmentsCount - 1; j++)
                    triangles.Add(new IndexTriangle(startIndex, startIndex + j, startIndex + j + 1));
                // For ClosedByEnds, one more triangle runs from the first vertex through the last
                // one and back to the second.
                if (arcMode == ArcModes.ClosedByEnds)
                    triangles.Add(new IndexTriangle(startIndex, startIndex + segmentsCount - 1, startIndex + 1));
            }
            else
            {
                List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(startIndex, startIndex + segmentsCount - 1);
                // close comes from MeshEllipsePoints; open arcs stay as polylines with their ends
                // apart.
                if (close)
                    indices.Add(startIndex);
                if (mesh is PolylineMesh)
                    (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(indices));
                else if (mesh is PolygonMesh)
                    (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(indices));
            }

            if (requiredChannels.Contains(CommonChannelsD2.TextureCoordinate.Name))
            {
                IList<Vector2> texCoords = mesh.PointsChannel<Vector2>(CommonChannelsD2.TextureCoordinate.Name)?.Data;
                if (texCoords != null)
                {
                    double wid = halfWidth * 2;
                    double hei = halfHeight * 2;
                    // Texture coordinates use the same centre-relative, V-flipped rule as
                    // MeshEllipse, so arcs and full ellipses share one texture layout.
                    Vector2 start = transformation.TransformPoint(Vector2.Zero);
                    for (int i = startIndex; i < mesh.Points.Count; i++)
                    {
                        Vector2 t = mesh.Points[i];
                        texCoords.Add(new Vector2((t.X1 - start.X1) / wid, (t.X2 - start.X2) / hei * -1));
                    }
                }
            }
            return true;
        }

        /// <summary>Generates the points of an ellipse or arc.</summary>
        public static Vector2[] MeshEllipsePoints(double halfWidth, double halfHeight, MatrixD2 transformation, int segmentsCount, double startAngle, double endAngle, ArcModes arcMode, out bool close)
        {
            // An arc that spans 2π, within a tolerance of 1e-6, is treated as a full ellipse.
            bool fullEllipse = DoubleHelper.Equal(endAngle - startAngle, System.Math.PI * 2, 1E-6);
            // Tells the caller whether to repeat the first index. This holds for a full ellipse
            // and for any arc mode other than Open.
            close = fullEllipse || arcMode != ArcModes.Open;
            Vector2[] vertices = new Vector2[segmentsCount];
            double actualAngle = startAngle;

            double angleStep;
            if (fullEllipse)
                angleStep = (endAngle - startAngle) / segmentsCount;
            else
                angleStep = (endAngle - startAngle) / (segmentsCount - 1);
            if (!fullEllipse && arcMode == ArcModes.ClosedByCenter)
            {
                // Vertex 0 is given to the centre, so only n-1 rim points remain and the span is
                // divided by n-2. For example, 0 to π/2 with n=5 gives rim angles 0, π/6, π/3 and
                // π/2.
                angleStep = (endAngle - startAngle) / (segmentsCount - 2);
                vertices[0] = new Vector2(0, 0);
                for (int i = 1; i < segmentsCount; i++)
                {
                    vertices[i] = new Vector2(
                        Ellipse<Vector2>.PositionX1(halfWidth, System.Math.Cos(actualAngle)),
                        Ellipse<Vector2>.PositionX2(halfHeight, System.Math.Sin(actualAngle)));
                    actualAngle += angleStep;
                }
            }
            else
            {
                for (int i = 0; i < segmentsCount; i++)
                {
                    vertices[i] = new Vector2(
                        Ellipse<Vector2>.PositionX1(halfWidth, System.Math.Cos(actualAngle)),
                        Ellipse<Vector2>.PositionX2(halfHeight, System.Math.Sin(actualAngle)));
                    actualAngle += angleStep;
                }
            }
            // All points are built around the origin and moved into place in one step at the end.
            transformation.TransformPoints(vertices);
            return vertices;
        }

        /// <summary>Generates a polyline mesh and adds it to the mesh.</summary>
        public static bool MeshPolyline(IList<Vector2> points, MatrixD2 transformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            // An empty point list counts as success and leaves the mesh unchanged.
            if (points.Count == 0)
                return true;
            PolylineMesh pmesh = mesh as PolylineMesh;
            // Only polyline meshes can hold an open chain; for any other mesh this returns false
            // without adding points.
            if (pmesh == null)
                return false;
            int startIndex = mesh.Points.Count;
            mesh.Points.TryEnsureCapacity(points.Count);
            for (int i = 0; i < points.Count; i++)
                mesh.Points.Add(transformation.TransformPoint(points[i]));
            // The chain is left open, with no repeated first index, unlike MeshPolygon.
            // requiredChannels is not read here, so no channel data is added.
            List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(startIndex, startIndex + points.Count - 1);
            pmesh.ChildrenIndexes.Add(new IndexPolyline(indices));
            return true;
        }

        /// <summary>Generates a polygon mesh and adds it to the mesh.</summary>
        public static bool MeshPolygon(IList<Vector2> points, MatrixD2 transformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            if (points.Count == 0)
                return true;
            int startIndex = mesh.Points.Count;
            int childrenStartIndex = mesh.ChildrenCount;
            if (mesh is PolylineMesh)
            {
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int i = 0; i < points.Count; i++)
                    mesh.Points.Add(transformation.TransformPoint(points[i]));
                List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(startIndex, startIndex + points.Count - 1);
                // Only three or more points are closed back to the start; two points stay as a
                // single segment instead of a doubled-back line.
                if (indices.Count > 2)
                    indices.Add(startIndex);
                (mesh as PolylineMesh).ChildrenIndexes.Add(new IndexPolyline(indices));
            }
            else if (mesh is PolygonMesh)
            {
                // Fewer than three points cannot form a polygon area, so nothing is added and the
                // result is still true.
                if (points.Count < 3)
                    return true;
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int i = 0; i < points.Count; i++)
                    mesh.Points.Add(transformation.TransformPoint(points[i]));
                List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(startIndex, startIndex + points.Count - 1);
                (mesh as PolygonMesh).ChildrenIndexes.Add(new IndexPolygon(indices));
            }
            else
            {
                if (points.Count < 3)
                    return true;
                mesh.Points.TryEnsureCapacity(points.Count);
                for (int i = 0; i < points.Count; i++)
                    mesh.Points.Add(transformation.TransformPoint(points[i]));
                int[] indices = new int[points.Count];
                for (int i = 0; i < points.Count; i++)
                    indices[i] = startIndex + i;
                // Any other mesh type receives the point indices through its own Add method, and
                // that method decides how the polygon is stored.
                mesh.Add(indices);
            }
            // Every per-vertex channel except positions gets one entry per new point, which keeps
            // each channel the same length as Points.
            foreach (IChannelDeclaration<Vector2> channel in requiredChannels)
            {
                if (channel.BindType == ChannelBind.Vertices && channel.Name != "Positions")
                {
                    if (channel.Name == CommonChannelsD2.TextureCoordinate.Name)
                    {
                        Channel<string, Vector2> texCoordsChannel = mesh.PointsChannel<Vector2>("TextureCoordinates");
                        if (texCoordsChannel != null)
                        {
                            // Texture coordinates come from the bounding box of the untransformed
                            // input points, so they run from 0 to 1. For example, the square
                            // (0,0), (2,0), (2,2), (0,2) maps to (0,0), (1,0), (1,1), (0,1).
                            points.MinMaxCoordinates(out Vector2 min, out Vector2 max);
                            var wid = max.X1 - min.X1;
                            var hei = max.X2 - min.X2;
                            for (int i = 0; i < points.Count; i++)
                            {
                                Vector2 p = points[i];
                                texCoordsChannel.Data.Add(new Vector2((p.X1 - min.X1) / wid, (p.X2 - min.X2) / hei));
                            }
                        }
                        // Texture coordinates are already written at this point, so the default
                        // padding below is skipped for them.
                        continue;
                    }
                    IChannel<string> channelO = mesh.PointsChannel(channel.Name);
                    // Other required channels are padded with default values. The count is the
                    // number of points this call added, which is zero for a polyline mesh given
                    // one point.
                    channelO?.AddDefault(mesh.Points.Count - startIndex);
                }
            }
            return true;
        }

        /// <summary>Generates a line mesh and adds it to the mesh.</summary>
        public static bool MeshLine(Vector2 start, Vector2 end, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            // Like MeshPolyline, this accepts only polyline meshes and returns false for others.
            // The endpoints are added as given, with no transformation and no channel data.
            PolylineMesh pmesh = mesh as PolylineMesh;
            if (pmesh == null)
                return false;
            int startIndex = mesh.Points.Count;
            mesh.Points.TryEnsureCapacity(2);
            mesh.Points.Add(start);
            mesh.Points.Add(end);
            pmesh.ChildrenIndexes.Add(new IndexPolyline(startIndex, startIndex + 1));
            return true;
        }

        /// <summary>Computes the segments count for ellipse mesh.</summary>
        public static int ComputeEllipseSegmentsCount(double halfWidth, double halfHeight, double startAngle, double endAngle, double meshStep)
        {
            // A zero step falls back to the minimum instead of dividing by zero. MinMeshStep is
            // used here as a segment count.
            if (meshStep == 0)
                return MeshParameters<Vector2>.MinMeshStep;
            // The circumference is scaled by the fraction of a full turn the arc covers, divided
            // by the step and rounded up. For example, a circumference of 10, a half-turn span and
            // a step of 1 give 5. Convert.ToInt32 throws OverflowException if the value is outside
            // the int range.
            int result = Convert.ToInt32(System.Math.Ceiling(Ellipse<Vector2>.GetCircumference(halfWidth, halfHeight, -1) * ((endAngle - startAngle) / (System.Math.PI * 2)) / meshStep));
            // Counts below the minimum are raised to it, so very small shapes or large steps still
            // give a usable outline.
            if (result < MeshParameters<Vector2>.MinMeshStep)
                result = MeshParameters<Vector2>.MinMeshStep;
            return result;
        }

        #endregion

        #region helpers

        /// <summary>
        /// The first matching type check wins. Any recognised shape returns true, even when its
        /// helper returned false, so the fallback meshers run only for unrecognised geometry.
        /// </summary>
        private bool MeshGeometry(IGeometry<Vector2> geometry, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels, double inifiniteGeometrySize = 0)
        {
            if (geometry is Rectangle)
            {
                MeshRectangle(geometry as Rectangle, MatrixD2.Identity, mesh, requiredChannels);
                return true;
            }
            if (geometry is Ellipse)
            {
                MeshEllipse(geometry as Ellipse, MatrixD2.Identity, mesh, requiredChannels);
                return true;
            }
            if (geometry is Polygon)
            {
                MeshPolygon((geometry as Polygon).Points, MatrixD2.Identity, mesh, requiredChannels);
                return true;
            }
            if (geometry is Polyline)
            {
                MeshPolyline((geometry as Polyline).Points, MatrixD2.Identity, mesh, requiredChannels);
                return true;
            }
            if (geometry is Line)
            {
                Line l = geometry as Line;
                // Segments use their own endpoints. Rays are cut at a length of
                // inifiniteGeometrySize from the start, and full lines are centred so the same
                // total length is split across both sides. Any other line type adds nothing but
                // still returns true.
                if (l.Type == LineTypes.Segment)
                    MeshLine(l.Start, l.End, mesh, requiredChannels);
                else if (l.Type == LineTypes.Ray)
                    MeshLine(l.Start, l.Point(inifiniteGeometrySize), mesh, requiredChannels);
                else if (l.Type == LineTypes.Line)
                    MeshLine(l.Point(-inifiniteGeometrySize / 2), l.Point(inifiniteGeometrySize / 2), mesh, requiredChannels);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a transform from the ellipse's own transformation, if it has one, followed by the
        /// global one. It then chooses the segment count and sends full turns to MeshEllipse and
        /// partial turns to MeshArc.
        /// </summary>
        private void MeshEllipse(Ellipse ellipse, MatrixD2 globalTransformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            MatrixD2 transformation = MatrixD2.Identity;
            if (ellipse.Transformation != null)
                transformation.Append(ellipse.Transformation.ToMatrixD2());
            transformation.Append(globalTransformation);
            ellipse.GetArc(out double startAngle, out double endAngle);
            int segmentsCount;
            // In FixedCount mode MeshStep already holds the count. Otherwise the count is derived
            // from arc length by ComputeEllipseSegmentsCount.
            if (MeshingMethod == MeshingMethod.FixedCount)
                segmentsCount = (int)MeshStep;
            else
                segmentsCount = ComputeEllipseSegmentsCount(ellipse.HalfSize.Width, ellipse.HalfSize.Height, startAngle, endAngle, MeshStep);
            // Uses the same 1e-6 full-turn test as MeshEllipsePoints, so the choice made here
            // agrees with the closing logic there.
            if (DoubleHelper.Equal(endAngle - startAngle, System.Math.PI * 2, 1E-6))
                // full ellipse
                MeshEllipse(ellipse.HalfSize.Width, ellipse.HalfSize.Height, transformation, mesh, requiredChannels, segmentsCount);
            else
                MeshArc(ellipse.HalfSize.Width, ellipse.HalfSize.Height, transformation, mesh, requiredChannels, segmentsCount, startAngle, endAngle, ellipse.ArcMode);
        }

        /// <summary>
        /// Corners are built around the origin, so the first step is a translation to the
        /// rectangle's untransformed middle. The rectangle's own transformation follows, then the
        /// global one.
        /// </summary>
        private static void MeshRectangle(Rectangle rectangle, MatrixD2 globalTransformation, IMesh<Vector2> mesh, ChannelSetDeclaration<Vector2> requiredChannels)
        {
            MatrixD2 transformation = MatrixD2.Translation(rectangle.NonTransformMiddle);
            if (rectangle.Transformation != null)
                transformation.Append(rectangle.Transformation.ToMatrixD2());
            transformation.Append(globalTransformation);
            MeshRectangle(rectangle.HalfSize.Width, rectangle.HalfSize.Height, transformation, mesh, requiredChannels);
        }

        #endregion

        ///<summary>Represents activator for simple mesher.</summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// false means FillProperties is never expected to be used; CreateObject builds the
            /// whole object.
            /// </summary>
            public bool CanFillProperties => false;

            public object CreateObject(IDeserializationData data)
            {
                // A missing MeshStep reads as 0; data without a fallback mesher step reuses MeshStep
                // for it.
                double step = data.GetPropertyValue<double>("MeshStep", 0);
                // The method is read before the steps are passed on, so a FixedCount mesher gets
                // its count back as MeshStep.
                return new SimpleMesher(data.GetPropertyValue<MeshingMethod>("MeshingMethod"), step, data.GetPropertyValue<double>("FallbackMesherStep", step));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                // Instances are immutable apart from MeshingMethod and cannot be filled after
                // creation; this matches CanFillProperties being false.
                throw new NotSupportedException();
            }
        }
    }
}
