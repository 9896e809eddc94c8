/*
 * Combines two solid surface operands into one 3D solid by adding, subtracting or intersecting
 * them. Mesh gets a polygon mesh for each operand and intersects the two to collect cut paths,
 * caching all three unless the uniform surface mesher sets ForceSplit. MeshPolygon or MeshPolyline
 * then keeps or drops each operand's pieces by testing them against the other operand's
 * intersectable, and imports what is left. CSGIntersectable answers ray and point queries by
 * combining the operands' own answers under the same operation. InvalidateCachedValues drops the
 * cached meshes, cuts and intersectables, and Mesh and EnsureIntersectables rebuild them on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class CSGeometry : GeometryWithTransformation<Vector3>, ISurface<Vector3>, ISolid, IGeometryWithSurfaceBorder, IPlaneIntersectable, IGeometry
    {
        #region Static fields

        public static readonly IProperty Object1Property;
        public static readonly IProperty Object2Property;
        public static readonly IProperty OperationProperty;

        #endregion

        #region Data members

        private GeometryWithBorderModes _mode;
        private CSGOperation _operation;
        private IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> _object1;
        private IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> _object2;
        private PolygonMesh _cachedMesh1;
        private PolygonMesh _cachedMesh2;
        private List<PointTuple<Vector3>> _cachedCuts;

        #endregion

        #region Class constructor

        /// <summary>
        /// Defines the three property descriptors. Both operand properties get the same metadata
        /// flags, while Operation swaps the IsReadOnlyValue and IsReadOnlyValueAccess settings.
        /// </summary>
        static CSGeometry()
        {
            {
                var pd = Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>("Object1", true, false, null);
                Object1Property = pd;
                var metadata = pd.Metadata;
                Common.Metadata.IsReadOnly[metadata] = false;
                Common.Metadata.IsReadOnlyValue[metadata] = false;
                Common.Metadata.IsReadOnlyValueAccess[metadata] = true;
            }
            {
                var pd = Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>("Object2", true, false, null);
                Object2Property = pd;
                var metadata = pd.Metadata;
                Common.Metadata.IsReadOnly[metadata] = false;
                Common.Metadata.IsReadOnlyValue[metadata] = false;
                Common.Metadata.IsReadOnlyValueAccess[metadata] = true;
            }
            {
                var pd = Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>("Operation", true, false, null);
                OperationProperty = pd;
                var metadata = pd.Metadata;
                Common.Metadata.IsReadOnly[metadata] = false;
                Common.Metadata.IsReadOnlyValue[metadata] = true;
                Common.Metadata.IsReadOnlyValueAccess[metadata] = false;
            }
        }

        #endregion

        #region Constructor

        public CSGeometry(IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> object1,
                          IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> object2, CSGOperation operation)
        {
            // A null operand fails the first "is" test, so null inputs are rejected here with the
            // "not solid" ArgumentException. Both interfaces are required because CSGIntersectable
            // needs solid containment and MeshPolygon needs surface meshes.
            if (!(object1 is ISolid))
                throw new ArgumentException("Object1 is not solid.", nameof(object1));
            if (!(object2 is ISolid))
                throw new ArgumentException("Object2 is not solid.", nameof(object2));

            if (!(object1 is ISurface<Vector3>))
                throw new ArgumentException("Object1 is not surface.", nameof(object1));
            if (!(object2 is ISurface<Vector3>))
                throw new ArgumentException("Object2 is not surface.", nameof(object2));

            _object1 = object1;
            _object2 = object2;
            // Registers the operands so their changes reach OnSubChanged, which raises
            // OnMeshChanged. The registration uses the IGeometry views of the operands.
            RegisterSubChange(true, Object1, nameof(Object1));
            RegisterSubChange(true, Object2, nameof(Object2));
            _operation = operation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns null if the operand is not an IGeometry, although the constructor only requires
        /// ISolid and ISurface.
        /// </summary>
        public IGeometry Object1 => _object1 as IGeometry;

        public IGeometry Object2 => _object2 as IGeometry;

        public CSGOperation Operation
        {
            [DebuggerStepThrough]
            get { return _operation; }
            // SetValue receives whether the value actually differs, so assigning the current
            // operation is not treated as a change.
            set { SetValue("Operation", value != _operation, value, ref _operation); }
        }

        public GeometryWithBorderModes Mode
        {
            [DebuggerStepThrough]
            get { return _mode; }
            set { SetValue(nameof(Mode), value != _mode, value, ref _mode); }
        }

        public override string Name => ResourceValue<string>.GetValue("CSGGeometry");

        public override int Dimension => 3;

        /// <summary>
        /// Mode is not listed here, even though it is serialized and compared in DoEquals.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(Object1Property, Object2Property, OperationProperty);

        #endregion

        #region ISurfaceMeshable & ICurveMeshable implementation

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            bool forceSplit = false;
            // Only the uniform parametric surface mesher can request a fresh split. With any other
            // mesher, or when ForceSplit is false, the cached meshes and cuts are reused.
            if (parameters.SurfaceMesher is UniformParametricSurfaceMesher<Vector3>)
            {
                forceSplit = (parameters.SurfaceMesher as UniformParametricSurfaceMesher<Vector3>).ForceSplit;
            }

            PolygonMesh mesh1, mesh2;
            List<PointTuple<Vector3>> intersectionCuts;
            if (forceSplit)
            {
                //pozvat split pri kazdem meshovani
                intersectionCuts = new List<PointTuple<Vector3>>();
                GetMeshData(parameters, out mesh1, out mesh2, intersectionCuts, 0.000000000001);
            }
            else
            {
                // The cache is rebuilt only after InvalidateCachedValues has nulled the meshes.
                // The cut list is cleared and refilled rather than replaced, so the same list
                // instance stays cached.
                if (_cachedMesh1 == null || _cachedMesh2 == null || _cachedCuts == null)
                {
                    if (_cachedCuts == null) _cachedCuts = new List<PointTuple<Vector3>>();
                    else _cachedCuts.Clear();

                    GetMeshData(parameters, out _cachedMesh1, out _cachedMesh2, _cachedCuts, 0.000000000001);
                }

                mesh1 = _cachedMesh1;
                mesh2 = _cachedMesh2;
                intersectionCuts = _cachedCuts;
            }

            // The output mesh type decides the path. A PolylineMesh gets trimmed edge curves plus
            // the cut paths, and any other mesh gets trimmed polygons.
            if (mesh is PolylineMesh)
                MeshPolyline(mesh as PolylineMesh, mesh1, mesh2, intersectionCuts, parameters);
            else
                MeshPolygon(mesh, mesh1, mesh2, parameters, 0.000000000001);
        }

        /// <summary>
        /// Works on clones of the operands' polygon meshes, so the trimming done later in
        /// MeshPolygon operates on these instances. IntersectPolygonPolygon adds the cut segments
        /// between the two meshes to intersectionCuts using the given tolerance.
        /// </summary>
        private void GetMeshData(ISurfaceMeshParameters<Vector3> parameters, out PolygonMesh mesh1, out PolygonMesh mesh2, List<PointTuple<Vector3>> intersectionCuts, double tolerance)
        {
            mesh1 = Helper.GetPolygonMesh(_object1, parameters, true).Clone() as PolygonMesh;
            mesh2 = Helper.GetPolygonMesh(_object2, parameters, true).Clone() as PolygonMesh;

            Helper.IntersectPolygonPolygon(mesh1, mesh2, tolerance, false, intersectionCuts, true);
        }

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            // Captures the current operation, so changing Operation afterwards does not affect an
            // intersectable that was already created.
            return new CSGIntersectable(
                (_object1 as IGeometry<Vector3>).CreateIntersectable(transformation),
                (_object2 as IGeometry<Vector3>).CreateIntersectable(transformation), _operation);
        }

        #endregion

        #region ISurface implementation

        /// <summary>
        /// The result counts as a valid surface or solid only when both operands do.
        /// </summary>
        public bool IsValidSurface => (Object1 as ISurface<Vector3>).IsValidSurface && (Object2 as ISurface<Vector3>).IsValidSurface;

        /// <summary>
        /// Flips both operands, then invalidates because the cached meshes and intersectables were
        /// built from the old orientation.
        /// </summary>
        public void Flip()
        {
            (Object1 as ISurface<Vector3>).Flip();
            (Object2 as ISurface<Vector3>).Flip();
            InvalidateCachedValues();
        }

        #endregion

        #region ISolid implementation

        public bool IsValidSolid => (Object1 as ISolid).IsValidSolid && (Object2 as ISolid).IsValidSolid;

        #endregion

        #region IGeometryWithSurfaceBorder implementation

        /// <summary>
        /// Yields the two operands as border surfaces, Object1 first.
        /// </summary>
        IEnumerable<ISurface<Vector3>> IGeometryWithSurfaceBorder.Border
        {
            get
            {
                yield return Object1 as ISurface<Vector3>;
                yield return Object2 as ISurface<Vector3>;
            }
        }

        #endregion

        /// <summary>
        /// Also invalidates both operands' caches. It nulls the meshes and intersectables so that
        /// the next Mesh call and the next EnsureIntersectables call rebuild them.
        /// </summary>
        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();

            (_object1 as IGeometry<Vector3>).InvalidateCachedValues();
            (_object2 as IGeometry<Vector3>).InvalidateCachedValues();

            if (_cachedCuts != null) _cachedCuts.Clear();

            _cachedMesh1 = null;
            _cachedMesh2 = null;
            _intersectable1 = null;
            _intersectable2 = null;
        }

        #region Private implementation

        #region Serialization

        public class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            /// <summary>
            /// Rebuilds through the public constructor, so deserialized operands go through the
            /// same solid and surface checks. Mode is not a constructor argument and is applied
            /// afterwards in FillProperties.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                var objects = (IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>) data.GetPropertyValue("Object1");
                var object2 = (IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>) data.GetPropertyValue("Object2");
                var operation = (CSGOperation)data.GetPropertyValue(nameof(Operation));

                return new CSGeometry(objects, object2, operation);
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                (item as CSGeometry).Mode = (GeometryWithBorderModes) data.GetPropertyValue(nameof(Mode));
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Mode and Operation are written as values, and the operands are written as references
            // under the names that Activator reads back.
            data.AddValueType(_mode, nameof(Mode));
            data.AddValueType(_operation, nameof(Operation));
            data.Add(_object1, nameof(Object1), SerializationType.ReferenceType);
            data.Add(_object2, nameof(Object2), SerializationType.ReferenceType);
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
        }

        #endregion

        private static ISurfaceMeshParameters<Vector3> _meshParameters;

        /// <summary>
        /// For Add and Intersect, the box grows by both operands. For Subtract, the result lies
        /// inside Object1, so only Object1 contributes. An operation value outside these three
        /// cases leaves the corners untouched.
        /// </summary>
        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            switch (Operation)
            {
                case CSGOperation.Add:
                    {
                        Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
                        Object2.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
                        break;
                    }
                case CSGOperation.Subtract:
                    {
                        Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
                        break;
                    }
                case CSGOperation.Intersect:
                    {
                        Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
                        Object2.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
                        break;
                    }
            }
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            // Operation is narrowed to a byte, widened to a short and written as two bytes, and
            // Mode is written as one byte. The operands follow in fixed order, so swapping them
            // changes the hash.
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes((short) ((byte) Operation)));
            hash.ValueHashCodes.Add((byte) _mode);
            _object1.FillGeometryHashCode(hash);
            _object2.FillGeometryHashCode(hash);
        }

        /// <summary>
        /// A lazily created shared default that uses a 0.001 step for both the curve and surface
        /// meshers. It is built on first access and reused by every instance.
        /// </summary>
        protected static ISurfaceMeshParameters<Vector3> MeshParameters
        {
            get
            {
                if (_meshParameters == null)
                {
                    double d = 0.001;
                    _meshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(d),
                        new UniformParametricSurfaceMesher(d, false), 100);
                }

                return _meshParameters;
            }
        }

        protected override bool CanCacheValues => false;

        /// <summary>
        /// Trims m1 and m2 in place against the other operand's intersectable. Add keeps each
        /// operand's part outside the other, Intersect keeps the parts inside, and Subtract keeps
        /// Object1 outside Object2 together with Object2's part inside Object1.
        /// </summary>
        protected void MeshPolygon(IMesh<Vector3> mesh, PolygonMesh m1, PolygonMesh m2, ISurfaceMeshParameters<Vector3> parameters, double tolerance)
        {
            mesh.Transformation = Transformation;

            // The trimming below needs _intersectable1 and _intersectable2, which stay null until
            // this call creates them.
            EnsureIntersectables();

            switch (Operation)
            {
                case CSGOperation.Add:
                    {
                        Helper.DoSubtract(m1, _intersectable2, tolerance);
                        Helper.DoSubtract(m2, _intersectable1, tolerance);
                        break;
                    }
                case CSGOperation.Intersect:
                    {
                        Helper.DoIntersect(m1, _intersectable2, tolerance);
                        Helper.DoIntersect(m2, _intersectable1, tolerance);
                        break;
                    }
                case CSGOperation.Subtract:
                    {
                        Helper.DoSubtract(m1, _intersectable2, tolerance);
                        Helper.DoIntersect(m2, _intersectable1, tolerance);
                        break;
                    }
            }

            LinearAlgebra.Geometry.Helper.ImportChildren(mesh, m1, 0, m1.ChildrenIndexes.Count, false, false);
            // The fifth argument is true only for Subtract, which is the same case in which
            // CSGIntersectable negates Object2's normals.
            LinearAlgebra.Geometry.Helper.ImportChildren(mesh, m2, 0, m2.ChildrenIndexes.Count, Operation == CSGOperation.Subtract, false);
        }

        /// <summary>
        /// Produces edge polylines for the result. Each operand's curves are split where they cross
        /// the other operand's polygon mesh, then kept or dropped by the same rule as MeshPolygon,
        /// and finally the surface cut paths are appended.
        /// </summary>
        protected void MeshPolyline(PolylineMesh mesh, PolygonMesh polygonMesh1, PolygonMesh polygonMesh2, IEnumerable<PointTuple<Vector3>> cuts, ISurfaceMeshParameters<Vector3> parameters)
        {
            var meshCurvesMesh1 = Helper.GetPolylineMesh(_object1, parameters, true).Clone() as PolylineMesh;
            var meshCurvesMesh2 = Helper.GetPolylineMesh(_object2, parameters, true).Clone() as PolylineMesh;

            mesh.Transformation = Transformation;
            EnsureIntersectables();

            // Transformations are applied to the cloned curve meshes before splitting them against
            // the polygon meshes.
            meshCurvesMesh1.ApplyTransformation(true);
            meshCurvesMesh2.ApplyTransformation(true);
            // Splitting first ensures that each curve piece lies entirely inside or outside the
            // other solid, so the keep-or-drop test below applies to whole segments.
            Helper.SplitPolylinePolygon(meshCurvesMesh1, polygonMesh2, 0.000001);
            Helper.SplitPolylinePolygon(meshCurvesMesh2, polygonMesh1, 0.000001);

            switch (Operation)
            {
                case CSGOperation.Add:
                    {
                        Helper.DoSubtract(meshCurvesMesh1, _intersectable2, 0.000001);
                        Helper.DoSubtract(meshCurvesMesh2, _intersectable1, 0.000001);
                        break;
                    }
                case CSGOperation.Intersect:
                    {
                        // The Intersect calls use the overload without a tolerance, unlike the
                        // DoSubtract calls, which pass 0.000001.
                        Helper.DoIntersect(meshCurvesMesh1, _intersectable2);
                        Helper.DoIntersect(meshCurvesMesh2, _intersectable1);
                        break;
                    }
                case CSGOperation.Subtract:
                    {
                        Helper.DoSubtract(meshCurvesMesh1, _intersectable2, 0.000001);
                        Helper.DoIntersect(meshCurvesMesh2, _intersectable1);
                        break;
                    }
            }

            LinearAlgebra.Geometry.Helper.ImportChildren(mesh, meshCurvesMesh1, 0, meshCurvesMesh1.ChildrenIndexes.Count, false, false);
            LinearAlgebra.Geometry.Helper.ImportChildren(mesh, meshCurvesMesh2, 0, meshCurvesMesh2.ChildrenIndexes.Count, false, false);

            // Adds the intersection cuts collected by GetMeshData as extra paths, so the seam
            // where the two surfaces meet appears in the polyline output.
            Helper.AddIntersectionPaths(mesh, cuts, 0.000001);
        }

        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, Tolerances tolerances)
        {
            if (!(other is CSGeometry)) return false;

            var csg = (other as CSGeometry);

            // Operands are compared position by position, so an Add with Object1 and Object2
            // swapped is not equal, even though the resulting solid is the same.
            return
                csg.Operation == Operation &&
                csg.Mode == Mode &&
                csg.Object1.Equals(Object1, tolerances) &&
                csg.Object2.Equals(Object2, tolerances);
        }

        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as CSGeometry;

            // The clone gets its own operand copies and registers on them, so its change
            // notifications come from its own operands and not from the source's.
            result._object1 = _object1.Clone() as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
            result._object2 = _object2.Clone() as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
            result.RegisterSubChange(true, result.Object1, nameof(Object1));
            result.RegisterSubChange(true, result.Object2, nameof(Object2));

            return result;
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            // Only changes coming from the operands trigger OnMeshChanged. Other senders get just
            // the base handling.
            if (sender == Object1 || sender == Object2)
            {
                OnMeshChanged();
            }
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // Every property change is reported as a mesh change.
            return true;
        }

        #region CSG intersectable

        /// <summary>
        /// Answers geometric queries for a CSG result by combining the two operands'
        /// intersectables. The operation is fixed at construction.
        /// </summary>
        public class CSGIntersectable : IIntersectable<Vector3>
        {
            #region Private fields

            private CSGOperation _operation;
            private IIntersectable<Vector3> _object1;
            private IIntersectable<Vector3> _object2;

            #endregion

            #region Constructor

            public CSGIntersectable(IIntersectable<Vector3> object1, IIntersectable<Vector3> object2, CSGOperation operation)
            {
                _object1 = object1;
                _object2 = object2;
                _operation = operation;
            }

            #endregion

            #region Intersectable implementation

            /// <summary>
            /// Reports a hit if at least one intersection point survives the operation's filtering,
            /// by running the full IntersectionPoints query.
            /// </summary>
            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                var points = new List<PointIntersection<Vector3>>();
                IntersectionPoints(points, lineStart, lineDirection, lineType, tolerance);
                return points.Count > 0;
            }

            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                switch (_operation)
                {
                    case CSGOperation.Add:
                        {
                            // Example: A is hit at x=0 and x=4, and B at x=2 and x=6. A's x=4 lies
                            // strictly inside B and is removed, and a point on B's surface would
                            // be kept. B's x=2 lies inside A and is removed, along with any B
                            // point that duplicates a kept A point. The result is 0 and 6.
                            int offset = buffer.Count;

                            _object1.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                            for (int i = buffer.Count - 1; i >= offset; i--)
                            {
                                var item = buffer[i];
                                if (_object2.SolidContains(item.Point, tolerance) &&
                                    !_object2.SurfaceContains(item.Point, tolerance))
                                {
                                    buffer.RemoveAt(i);
                                }
                            }

                            int depth = buffer.Count;
                            _object2.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                            for (int i = buffer.Count - 1; i >= depth; i--)
                            {
                                var item = buffer[i];
                                bool found = false;
                                for (int j = offset; j < depth; j++)
                                {
                                    if (item.Point.VectorEqual(buffer[j].Point, tolerance))
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found && _object1.SolidContains(item.Point, tolerance) &&
                                    !_object1.SurfaceContains(item.Point, tolerance))
                                {
                                    found = true;
                                }

                                if (found) buffer.RemoveAt(i);
                            }

                            break;
                        }
                    case CSGOperation.Subtract:
                        {
                            // A's hits occupy [offset, depth) and B's hits occupy [depth, end).
                            // Example: A spans 0..4 and B spans 2..6. A's 4 lies inside B and is
                            // dropped, B's 2 lies inside A and is kept with a flipped normal, and
                            // B's 6 is dropped. The result is 0 and 2.
                            int offset = buffer.Count;

                            _object1.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                            int depth = buffer.Count;
                            _object2.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);

                            for (int i = depth - 1; i >= offset; i--)
                            {
                                var item = buffer[i];
                                for (int j = depth; j < buffer.Count; j++)
                                {
                                    var item2 = buffer[j];
                                    // A point from A and a point from B with the same position and
                                    // normal form a coincident face, so both are discarded.
                                    if (item.Point.VectorEqual(item2.Point, tolerance) &&
                                        item.Normal.VectorEqual(item2.Normal, tolerance))
                                    {
                                        // j is always greater than i, so removing j first leaves
                                        // index i valid. depth drops because one of A's entries is
                                        // gone.
                                        buffer.RemoveAt(j);
                                        buffer.RemoveAt(i);
                                        depth--;
                                        break;
                                    }
                                }
                            }


                            for (int i = depth - 1; i >= offset; i--)
                            {
                                var item = buffer[i].Point;
                                // A's surviving hits are dropped when they are inside B.
                                if (_object2.SolidContains(item, tolerance))
                                {
                                    buffer.RemoveAt(i);
                                    depth--;
                                }
                            }

                            for (int i = buffer.Count - 1; i >= depth; i--)
                            {
                                var item = buffer[i];
                                // B's hits survive only inside A, and their normals are negated
                                // because B's surface bounds the cavity from the other side.
                                if (!_object1.SolidContains(item.Point, tolerance)) buffer.RemoveAt(i);
                                else buffer[i] = new PointIntersection<Vector3>(item.Point, item.Normal.Negated);
                            }

                            break;
                        }
                    case CSGOperation.Intersect:
                        {
                            // Example: A spans 0..4 and B spans 2..6. A's 0 is outside B and
                            // dropped, and A's 4 is kept. B's 2 is kept and B's 6 is dropped. The
                            // last loop removes B points that duplicate one of A's. The result is
                            // 2 and 4.
                            int offset = buffer.Count;
                            _object1.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                            for (int i = buffer.Count - 1; i >= offset; i--)
                            {
                                var item = buffer[i];
                                if (!_object2.SolidContains(item.Point, tolerance)) buffer.RemoveAt(i);
                            }

                            int depth = buffer.Count;
                            _object2.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                            for (int i = buffer.Count - 1; i >= depth; i--)
                            {
                                if (!_object1.SolidContains(buffer[i].Point, tolerance)) buffer.RemoveAt(i);
                            }

                            // This loop starts at 0, not at offset, so points the caller already
                            // had in the buffer can also remove duplicate B hits.
                            for (int i = 0; i < depth; i++)
                            {
                                var item = buffer[i].Point;
                                for (int j = depth; j < buffer.Count; j++)
                                {
                                    if (item.VectorEqual(buffer[j].Point, tolerance))
                                    {
                                        buffer.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                }

                // sort based on distance from intersection start
                buffer.Sort((a, b) =>
                {
                    var distance1 = a.Point.DistanceSquared(lineStart);
                    var distance2 = b.Point.DistanceSquared(lineStart);
                    return distance1.CompareTo(distance2);
                });
            }

            /// <summary>
            /// Point membership of the combined solid. For Subtract, a point inside both operands
            /// still counts when it lies on either surface.
            /// </summary>
            public bool Intersects(Vector3 point, double tolerance)
            {
                switch (_operation)
                {
                    case CSGOperation.Add:
                        {
                            return _object1.SolidContains(point, tolerance) || _object2.SolidContains(point, tolerance);
                        }
                    case CSGOperation.Intersect:
                        {
                            return _object1.SolidContains(point, tolerance) && _object2.SolidContains(point, tolerance);
                        }
                    case CSGOperation.Subtract:
                        {
                            if (!_object1.SolidContains(point, tolerance)) return false;
                            if (!_object2.SolidContains(point, tolerance)) return true;
                            // For example, a point on B's surface inside A is part of the cavity
                            // wall and counts as belonging to the result.
                            return _object1.SurfaceContains(point, tolerance) || _object2.SurfaceContains(point, tolerance); // is surface point
                        }
                }

                // Reached only for an operation value outside the three handled cases.
                return false;
            }

            public bool SolidContains(Vector3 point, double tolerance)
            {
                // Solid containment uses the same rules as point intersection.
                return Intersects(point, tolerance);
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                switch (_operation)
                {
                    case CSGOperation.Add:
                        {
                            // A point on both surfaces is on the union's boundary. A point on one
                            // operand's surface counts only when it is not inside the other
                            // operand.
                            bool cs1 = _object1.SurfaceContains(point, tolerance);
                            bool cs2 = _object2.SurfaceContains(point, tolerance);
                            if (cs1 && cs2) return true;
                            if (cs1) return !_object2.SolidContains(point, tolerance);
                            return cs2 && !_object1.SolidContains(point, tolerance);
                        }
                    case CSGOperation.Subtract:
                        {
                            // On A's surface, the point counts when B does not contain it or when
                            // it is also on B's surface. Otherwise, it must be on B's surface and
                            // inside A.
                            bool cs1 = _object1.SurfaceContains(point, tolerance);
                            bool cs2 = _object2.SurfaceContains(point, tolerance);
                            if (cs1) return !_object2.SolidContains(point, tolerance) || cs2;
                            return _object1.SolidContains(point, tolerance) && cs2;
                        }
                    case CSGOperation.Intersect:
                        {
                            // A point on one operand's surface lies on the intersection's
                            // boundary only if the other operand contains it.
                            bool cs1 = _object1.SurfaceContains(point, tolerance);
                            bool cs2 = _object2.SurfaceContains(point, tolerance);
                            return (cs1 && _object2.SolidContains(point, tolerance)) ||
                                   (cs2 && _object1.SolidContains(point, tolerance));
                        }
                    default:
                        // Unlike Intersects, an unknown operation throws here instead of returning
                        // false.
                        throw new InvalidOperationException();
                }
            }

            public bool CurveContains(Vector3 point, double tolerance)
            {
                // Points are never reported as lying on a curve of the CSG result.
                return false;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Only _intersectable1 is checked, because the two fields are always set and cleared
        /// together here and in InvalidateCachedValues. Both are created with a null
        /// transformation.
        /// </summary>
        private void EnsureIntersectables()
        {
            if (_intersectable1 == null)
            {
                _intersectable1 = (_object1 as IGeometry<Vector3>).CreateIntersectable(null);
                _intersectable2 = (_object2 as IGeometry<Vector3>).CreateIntersectable(null);
            }
        }

        /// <summary>
        /// Classifies the plane against the bounding box only, not the exact CSG shape. BackSide is
        /// returned when the bounding box is not an IBoundingRegion.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            var box = BoundingBox as IBoundingRegion;
            if (box == null) return PlaneIntersection.BackSide;

            return box.Intersection(normal, d, tolerance);
        }

        /// <summary>
        /// Lazily created operand intersectables that MeshPolygon and MeshPolyline use for
        /// trimming.
        /// </summary>
        private IIntersectable<Vector3> _intersectable1, _intersectable2;

        #endregion
    }
}
