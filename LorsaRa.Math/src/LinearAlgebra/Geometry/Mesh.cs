/*
 * Holds an indexed mesh: a point list plus one index entry per child (face), where each entry
 * names positions in that list. Optional per-point and per-child channels are kept in step with
 * those lists. Edits go through Add, the Remove methods, Clear, ApplyTransformation and Optimize,
 * which change points and child indexes together. Optimize first drops points no child uses, then
 * merges points closer than the distance tolerance, and renumbers every child index after each
 * step. A bounding volume hierarchy over the children is built lazily by the subclass's
 * DoCreateBVH and kept until InvalidateCachedValues drops it. Static helpers clean up index loops
 * and split points shared between neighbouring children.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base for all meshes having mesh structure - indexed faces.
    /// </summary>
    /// <typeparam name="T">Type of mesh children</typeparam>
    /// <typeparam name="TI">Type of mesh children indexes</typeparam>
    /// <typeparam name="V">Type of mesh points</typeparam>
    public abstract class Mesh<T, TI, V> : GeometryWithTransformation<V>, IMesh<V>
        where T : IGeometry<V>
        where TI : IIndexes
        where V : struct, IVector<V, double>
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="points">The vertices representing the points in world space.</param>
        /// <param name="childrenIndexes">The vertices indexes that define faces in mesh that this mesh contains.</param>
        public Mesh(IList<V> points, IList<TI> childrenIndexes)
        {
            ValidationHelper.ValidateNonNullArgument(points, "points");
            ValidationHelper.ValidateNonNullArgument(childrenIndexes, "childrenIndexes");

            // Both lists are stored as given, not copied, so edits made through Points,
            // ChildrenIndexes or by a caller that still holds the lists all act on the same
            // objects.
            _points = points;
            _childrenIndexes = childrenIndexes;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="points">The vertices representing the points in world space.</param>
        /// <param name="childrenIndexes">The vertices indexes that define faces in mesh that this mesh contains.</param>
        public Mesh(IList<V> points, params TI[] childrenIndexes) :
            this(points, childrenIndexes?.ToList())
        {
        }

        #endregion //Constructors
        #region Properties

        /// <summary>
        /// Gets collection of points.
        /// </summary>
        public IList<V> Points
        {
            get
            {
                return _points;
            }
        }

        /// <summary>
        /// Gets collection of vertices indexes.
        /// </summary>
        public IList<TI> ChildrenIndexes
        {
            get
            {
                return _childrenIndexes;
            }
        }

        /// <summary>
        /// Gets whether mesh has required indexes and points.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                // True as soon as there is one index entry; the point count is not checked, so a
                // mesh with children but no points still reports true.
                return _childrenIndexes.Count > 0;
            }
        }

        /// <summary>
        /// Gets whether point attribute is available.
        /// </summary>
        public IChannelAccess<string> PointsChannels
        {
            get
            {
                // Non-null only when the points list object itself implements
                // IChannelAccess<string>; for a plain list this is null, and every method below
                // treats null as having no channels.
                return _points as IChannelAccess<string>;
            }
        }

        /// <summary>
        /// Gets whether children attribute is available.
        /// </summary>
        public IChannelAccess<string> ChildrenChannels
        {
            get
            {
                // Same rule for the index list: null unless that list implements
                // IChannelAccess<string>.
                return _childrenIndexes as IChannelAccess<string>;
            }
        }

        ///<inheritdoc/>
        public bool CanApplyTransformation
        {
            get
            {
                // Baking in needs a pending transformation and a points list that
                // Helper.IsReadOnly reports as writable, because ApplyTransformation rewrites the
                // points in place.
                return HasTransformation && !LorsaRa.Common.Collections.Helper.IsReadOnly(_points);
            }
        }

        /// <summary>
        /// Bounding Volume Hierarchy of the mesh used for intersection calculations.
        /// </summary>
        public BoundingVolumeHierarchy<int, V> BVH
        {
            get
            {
                // Built on first read from the current points and indexes, then reused;
                // InvalidateCachedValues sets it back to null so the next read rebuilds it.
                if (_bvh == null)
                    _bvh = DoCreateBVH(Points, ChildrenIndexes);
                return _bvh;
            }
        }

        /// <inheritdoc/>
        public int ChildrenCount
        {
            get
            {
                return _childrenIndexes.Count;
            }
        }

        #endregion // Properties
        #region Abstract methods

        /// <summary>
        /// Creates a new child obeject instance, id is an unique id inside collection of children.
        /// </summary>
        /// <param name="i"></param>
        /// <returns>New child obeject instance.</returns>
        public abstract T CreateGeometry(int i);

        /// <inheritdoc/>
        public abstract void Add(params int[] pointIndexes);

        /// <inheritdoc/>
        public abstract void Add(List<int> pointIndexes);

        /// <summary>
        /// Creates a new BVH instance of the correct type.
        /// </summary>
        /// <param name="points">Vertices that define the mesh in world space.</param>
        /// <param name="indices">Mesh indexes.</param>
        /// <returns>New BVH instance.</returns>
        protected abstract BoundingVolumeHierarchy<int, V> DoCreateBVH(IList<V> points, IList<TI> indices);

        #endregion // Abstract methods
        #region Methods

        /// <inheritdoc/> 
        public virtual bool Optimize(IMeshOptimizationParameters parameters)
        {
            // Only point reduction is done here, so nothing changes and false is returned in three
            // cases: ReducePoints is off, there are fewer than two points, or there is more than
            // one points channel, whose data this method does not rebuild.
            if (!parameters.ReducePoints)
                return false;
            if (Points.Count < 2)
                return false;
            if (PointsChannels != null && PointsChannels.ChannelCount > 1)
                return false;

            // The tolerance is squared once so later checks can compare squared distances; e.g. a
            // tolerance of 0.01 gives 0.0001.
            double toleranceSquared = parameters.Tolerances.DistanceTolerance;
            toleranceSquared = toleranceSquared * toleranceSquared;

            // Work happens on a copy of the points; the two scratch arrays hold, per original
            // point, a mapping (-1 means keep) and a running count of removed points.
            List<V> points = new List<V>(Points);
            int[] pointIndices = new int[points.Count];
            int[] offsets = new int[points.Count];

            // Order matters: unused points go first. Both passes rewrite ChildrenIndexes in place
            // to the new numbering, so child indexes change here even though the points list is
            // only written back below; when nothing is removed the renumbering is the identity.
            RemoveUnusedPoints(toleranceSquared, points, pointIndices, offsets);
            RemoveDuplicitPoints(toleranceSquared, points, pointIndices, offsets);

            //assign back only if point count changed
            if (_points.Count != points.Count)
            {
                // The stored list is emptied and refilled rather than replaced, so the same list
                // object stays in use.
                _points.Clear();
                LorsaRa.Common.Collections.Helper.CopyTo(points, _points, false);
                return true;
            }
            return false;
        }

        /// <inheritdoc/> 
        public void Clear()
        {
            // Points and indexes are cleared first, then the data list of every channel in both
            // channel sets, leaving the channels with zero entries to match.
            Points.Clear();
            ChildrenIndexes.Clear();
            var pc = PointsChannels;
            if (pc != null)
                foreach (IChannel<string> channel in pc)
                    channel.GetData().Clear();
            pc = ChildrenChannels;
            if (pc != null)
                foreach (IChannel<string> channel in pc)
                    channel.GetData().Clear();
        }

        ///<inheritdoc/>
        public Channel<string, TData> PointsChannel<TData>(string id)
        {
            // The as cast yields null when the channel exists but holds a data type other than
            // TData.
            return PointsChannel(id) as Channel<string, TData>;
        }

        ///<inheritdoc/>
        public IList<TData> PointsChannelData<TData>(string id)
        {
            Channel<string, TData> ch = PointsChannel<TData>(id);
            return ch != null ? ch.Data : null;
        }

        /// <inheritdoc/>
        public Channel<string, TData> ChildrenChannel<TData>(string id)
        {
            if (ChildrenChannels == null)
                return null;
            return ChildrenChannels.Channel<TData>(id);
        }

        /// <inheritdoc/>
        public IList<TData> ChildrenChannelData<TData>(string id)
        {
            Channel<string, TData> ch = ChildrenChannel<TData>(id);
            return ch != null ? ch.Data : null;
        }

        /// <inheritdoc/>
        public IChannel<string> PointsChannel(string id)
        {
            var pc = PointsChannels;
            // A channel named Positions among the points channels wins. Only when none is found
            // does the call fall back to a Positions channel built once over _points and cached in
            // _pointsChannel.
            IChannel<string> c = pc == null ? null : pc.Channel(id);
            if (c == null && id == "Positions")
            {
                if (_pointsChannel == null)
                    _pointsChannel = new Channel<string, V>("Positions", _points);
                c = _pointsChannel;
            }
            return c;
        }

        /// <inheritdoc/>
        public IChannel<string> ChildrenChannel(string id)
        {
            return ChildrenChannels == null ? null : ChildrenChannels.Channel(id);
        }

        /// <inheritdoc/>
        public void Add(IList<V> points)
        {
            // Each incoming point is resolved to an index in Points by
            // AddNotContainedAndFindIndex, in input order. The resulting array goes to the
            // abstract Add, which creates the child from those indexes.
            int[] pointIndexes = new int[points.Count];
            int i = 0;
            foreach (var p in points)
            {
                pointIndexes[i] = Points.AddNotContainedAndFindIndex(p);
                ++i;
            }
            Add(pointIndexes);
        }

        ///<inheritdoc/>
        public void ApplyTransformation(bool notify)
        {
            // Returns silently when no transformation is pending or the points are read-only; in
            // that case any transformation stays pending.
            if (!CanApplyTransformation)
                return;
            // Points are rewritten in place. Then every child and point channel that is an
            // IGeometryChannel<V> receives the same transformation, so geometric channel data
            // follows the positions.
            Transformation.TransformPoints(_points);

            //propagate to children
            var channels = ChildrenChannels;
            if (channels != null)
                foreach (var ch in channels)
                {
                    var t = ch as IGeometryChannel<V>;
                    if (t != null)
                        t.Transform(Transformation);
                }

            channels = PointsChannels;
            if (channels != null)
                foreach (var ch in channels)
                {
                    var t = ch as IGeometryChannel<V>;
                    if (t != null)
                        t.Transform(Transformation);
                }

            // The transformation is cleared only after all data is transformed, since the steps
            // above read it; notify chooses between the property setter and the silent setter.
            if (notify)
                Transformation = null;
            else
                SetTransformationWithoutNotification(null);
        }

        ///<inheritdoc/>
        public void TransformAndApplyWithoutNotification(ITransformation<V, double> transformation)
        {
            // Sets the transformation without notification, then bakes it in, also without
            // notification.
            TransformWithoutNotification(transformation);
            ApplyTransformation(false);
        }

        #endregion //Methods
        #region Overrides of GeometryBase

        public override void Serialize(ISerializationData data)
        {
            // Base data is written first, then the points and child indexes as value-type arrays
            // named Points and ChildrenIndexes.
            base.Serialize(data);

            data.AddArray(_points, "Points", false, SerializationType.ValueType);
            data.AddArray(_childrenIndexes, "ChildrenIndexes", false, SerializationType.ValueType);
        }

        public override void InvalidateCachedValues()
        {
            // Dropping the cached BVH makes the next read of BVH rebuild it from the current
            // points and indexes.
            base.InvalidateCachedValues();

            _bvh = null;
        }


        /// <summary>
        /// Call this method to tell the object graph that the mesh has changed.
        /// This will notify observers and invalidate the parent's bounding region if it has one.
        /// This is mostly used internally but is available for external callers to use as well.
        /// </summary>
        public void NotifyGeometryChanged()
        {
            // Raises a change of IsValid first, then the mesh-changed event through
            // NotifyMeshChanged.
            OnPropertyChanged("IsValid", null, null);
            NotifyMeshChanged();
        }

        ///<inheritodoc/>
        public IIndexes GetChildrenIndexesAt(int index)
        {
            // Returned as IIndexes; when TI is a value type this is a boxed copy, so edits to it
            // do not reach the stored entry.
            return _childrenIndexes[index];
        }

        /// <inheritdoc/>
        public void RemoveChildren(IList<int> indexes)
        {
            // Indexes are removed in the order given, and each removal shifts the later children
            // down. E.g. indexes [1, 3] on children A to E remove B and then E (at position 3
            // after the shift), while [3, 1] removes D and B.
            for (int i = 0; i < indexes.Count; ++i)
                ChildrenIndexes.RemoveAt(indexes[i]);

            // Every child channel receives the same removal sequence, so its entries stay aligned
            // with ChildrenIndexes.
            var channels = ChildrenChannels;
            if (channels != null)
                foreach (var ch in channels)
                    for(int i = 0; i < indexes.Count; ++i)
                        ch.RemoveAt(indexes[i]);
        }

        /// <inheritdoc/>
        public void RemoveChild(int index)
        {
            // The matching entry is removed from every child channel as well, keeping them
            // aligned.
            ChildrenIndexes.RemoveAt(index);

            var channels = ChildrenChannels;
            if (channels != null)
                foreach (var ch in channels)
                        ch.RemoveAt(index);
        }

        /// <inheritdoc/>
        public void RemovePoint(int index)
        {
            // With points channels present, the removal goes through each channel and Points is
            // not touched directly here; without them, only Points shrinks. Child indexes are not
            // renumbered in either case.
            var pc = PointsChannels;
            if (pc != null)
                foreach (var ch in pc)
                    ch.RemoveAt(index);
            else
                Points.RemoveAt(index);
        }

        ///<inheritdoc/>
        public override void AddSnapData(SnapData<V> snapData)
        {
            // Snap corners are given in world space: the raw points when no transformation is
            // pending, otherwise transformed copies, leaving Points unchanged.
            if (Transformation == null)
                snapData.Corners.AddRange(Points);
            else
            {
                snapData.Corners.EnsureCapacity(Points.Count);
                foreach (V p in Points)
                    snapData.Corners.Add(Transformation.TransformPoint(p));
            }
        }

        ///<inheritdoc/>
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            // Point bytes are appended in list order, then index bytes, so reordering points or
            // children changes the hash even when the shape is the same.
            base.FillGeometryHashCode(hash);

            for (int p = 0; p < Points.Count; ++p)
                Points[p].AddBytes(hash.ValueHashCodes);

            for (int p = 0; p < _childrenIndexes.Count; ++p)
                _childrenIndexes[p].AddBytes(hash.ValueHashCodes);
        }

        ///<inheritdoc/>
        public virtual void Validate()
        {
            // Checks run in this order: children channels, points channels, index range. The first
            // mismatch throws an Exception whose message gives the counts.
            ValidateChildrenChannels();
            ValidatePointsChannels();
            ValidateIndexesRange();
        }

        /// <inheritdoc/>
        public void NotifyMeshChanged()
        {
            OnMeshChanged();
        }
        #endregion // Overrides of GeometryBase
        #region Static methods

        /// <summary>
        /// Removes consecutive or last-first indices that have the same value [i, j, j, k] == [i,j,k].
        /// Modifies input list and returns true if some removal occured.
        /// </summary>
        /// <param name="indexes">List of indices to modify.</param>
        public static bool RemoveUnnecessaryEdges<IndexesType>(IList<IndexesType> indexes) where IndexesType : Indexes
        {
            // Each child's index list is cleaned repeatedly: any change decrements i, so the same
            // child is examined again until a pass removes nothing.
            bool result = false;
            for (int i = 0; i < indexes.Count; ++i)
            {
                var l = indexes[i].Data;
                bool b = RemoveUnnecessaryEdges(l);
                if (b)
                {
                    result = true;
                    --i;
                }
                // When no spike was found and more than three indexes remain, a loop whose last
                // index equals its second loses its first entry, and one that repeats its first
                // index at the end loses that last entry; e.g. [0, 1, 2, 3, 0] becomes [0, 1, 2,
                // 3].
                if(!b && l.Count > 3)
                {
                    //0, 1, 2, 1, 0
                    if ( l[l.Count - 1] == l[1] )
                    {
                        l.RemoveAt(0);
                        result = true;
                        --i;
                    }
                    else
                        if (l[l.Count - 1] == l[0])
                    {
                        l.RemoveAt(l.Count - 1);
                        result = true;
                        --i;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes consecutive or last-first indices that have the same value [i, j, j, k] == [i,j,k].
        /// Modifies input list and returns true if some removal occured.
        /// </summary>
        /// <param name="data">List of indices to modify.</param>
        public static bool RemoveUnnecessaryEdges(List<int> data)
        {
            // Removes spikes: when an index equals the one two places later, the path goes out and
            // straight back, so the two entries after it are dropped; e.g. [3, 4, 5, 4, 6] becomes
            // [3, 4, 6]. After a removal i steps back by two (clamped at 0) so newly adjacent
            // entries are rechecked.
            int bc = data.Count;

            for (int i = 0; i < data.Count - 1; ++i)
            {
                int c = data[i];
                if (i + 2 < data.Count)
                {
                    int n = data[i + 2];
                    if (c == n)
                    {
                        data.RemoveRange(i + 1, 2);
                        i -= 2;
                        if (i < 0)
                            i = 0;
                    }
                }
                else
                {//is i+2 == count means  check the first one
                    // At the second-to-last entry the wrap-around is checked against the first
                    // index; if they match, the last two entries are dropped, e.g. [5, 1, 2, 5, 7]
                    // becomes [5, 1, 2].
                    int f = data[0];
                    if (c == f)
                    {
                        data.RemoveRange(i, 2);
                        i -= 2;
                        if (i < 0)
                            i = 0;
                    }
                }
            }
            // True when the count shrank, that is, when at least one removal happened.
            return bc != data.Count;
        }
        #endregion // Static methods
        #region Protected methods

        /// <summary>
        /// Equal when the points match within the distance tolerance and the children have the same indexes.
        /// </summary>
        protected override bool DoEquals(IGeometryWithTransformation<V> other, Tolerances tolerances)
        {
            // The other geometry must cast to this same generic mesh type and have equal point and
            // child counts before any element is compared.
            var mesh = other as Mesh<T, TI, V>;

            if (mesh == null || mesh.Points.Count != Points.Count || mesh.ChildrenIndexes.Count != ChildrenIndexes.Count)
                return false;

            // Points are compared by position within DistanceTolerance and child indexes by exact
            // Equals, both pairwise in list order, so the same faces stored in another order are
            // not equal.
            for (int i = 0; i < Points.Count; i++)
                if (!Points[i].VectorEqual(mesh.Points[i], tolerances.DistanceTolerance))
                    return false;

            for (int i = 0; i < ChildrenIndexes.Count; i++)
                if (!ChildrenIndexes[i].Equals(mesh.ChildrenIndexes[i]))
                    return false;

            return true;
        }

        ///<inheritdoc/>
        protected override object DoClone(object context)
        {
            // The base clone gets cloned point and index lists. The cached Positions channel is
            // rebuilt over the clone's own list, or dropped when the clone's points carry
            // channels, since PointsChannel looks there first.
            var mesh = base.DoClone(context) as Mesh<T, TI, V>;

            mesh._points = mesh._points.Clone();
            mesh._childrenIndexes = mesh._childrenIndexes.Clone();
            if (mesh.PointsChannels == null)
                mesh._pointsChannel = new Channel<string, V>("Positions", mesh._points);
            else
                mesh._pointsChannel = null;

            return mesh;
        }

        /// <summary>
        /// Remove points that aren't used by indices.
        /// Will move child indices accordingly.
        /// </summary>
        protected void RemoveUnusedPoints(double toleranceSquared, List<V> points, int[] pointIndices, int[] offsets)
        {
            if (points.Count != pointIndices.Length)
            {
                System.Array.Resize(ref pointIndices, points.Count);
                System.Array.Resize(ref offsets, points.Count);
            }

            // Afterwards pointIndices is -1 for unused points and 0 for used ones, and offsets[i]
            // counts the unused points at or before i.
            InitIndicesAndOffsets(points, ChildrenIndexes, pointIndices, offsets);
             
            //get indexes for children
            for (int i = 0; i < ChildrenIndexes.Count; ++i)
            {
                var indices = ChildrenIndexes[i];
                for (int j = 0; j < indices.Count; ++j)
                {
                    //offset point index for removing unused point
                    int sourceIndex = indices[j];
                    // A used point moves down by the number of unused points before it; e.g. with
                    // points 1 and 3 unused, index 4 has offset 2 and becomes 2.
                    sourceIndex = sourceIndex - offsets[sourceIndex];
                    indices[j] = sourceIndex;
                }
                // The entry is written back so the renumbering is kept even when TI is a value
                // type and indices is a copy.
                ChildrenIndexes[i] = indices;
            }

            // Removal runs from the end so earlier positions are still valid at each RemoveAt.
            for (int i = pointIndices.Length - 1; i >= 0; --i)
                if (pointIndices[i] < 0)
                    points.RemoveAt(i);
        }

        /// <summary>
        /// Removes colinear points in all children.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="indexes"></param>
        /// <param name="isClosed"></param>
        public static void RemoveColinearEdges<IndexesType>(IList<V> points, IList<IndexesType> indexes, bool isClosed) 
            where IndexesType : Indexes
        {
            //no need for extra tolerance as we only remove points which are collinear withing angular tolerance
            //specifically, when COS(angular tolerance) = 1, there shouldn't be any point removed
            //also when COS(angular tolearange) = MaxDouble, collinearity test should return false 

            List<V> ptrs = new List<V>();
            // ptrs holds the child's point values in index order and is edited together with data;
            // pts is a reusable three-point window.
            V[] pts = new V[3];

            for (int i = 0; i < indexes.Count; ++i)
            {
                ptrs.Clear();
                var ids = indexes[i];
                // GetValues fills ptrs with the points this child references, so ptrs and data
                // stay position-aligned as entries are removed.
                ids.GetValues(points, ptrs);
                List<int> data = ids.Data;
                // The window (j-2, j-1, j) slides along the child. When the middle point is
                // collinear within the fixed tolerance given to AreColinearPoints, it is removed
                // from both lists and j steps back, so the same start is tested against the next
                // point.
                for (int j = 2; j <= data.Count; ++j)
                {
                    pts[0] = ptrs[j - 2];
                    pts[1] = ptrs[j - 1];

                    if (j < data.Count)
                        pts[2] = ptrs[j];
                    else
                    {
                        // At j equal to Count an open child stops; a closed one wraps round and
                        // tests the last point between its predecessor and the first point.
                        if (!isClosed)
                            break;
                        pts[2] = ptrs[0];
                    }
                    if (pts.AreColinearPoints(0.00017453292519943296))
                    {
                        data.RemoveAt(j - 1);
                        ptrs.RemoveAt(j - 1);
                        --j;
                    }
                }
                // For closed children with more than two points left, the seam (last, first,
                // second) is checked. If the first vertex is collinear, the last index moves into
                // position 0 and the tail is dropped, which removes the original first vertex.
                if (isClosed)
                    if (ptrs.Count > 2)
                    {
                        pts[0] = ptrs[ptrs.Count - 1];
                        pts[1] = ptrs[0];
                        pts[2] = ptrs[1];

                        if (pts.AreColinearPoints(0.00017453292519943296))
                        {
                            int last = data[data.Count - 1];
                            data.RemoveAt(data.Count - 1);
                            data[0] = last;
                        }
                    }
            }
        }

        /// <summary>
        /// Marks points used by children and computes, for each point, the count of unused points up to it.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="childrenIndices"></param>
        /// <param name="pointIndices"></param>
        /// <param name="offsets"></param>
        protected static void InitIndicesAndOffsets(List<V> points, IList<TI> childrenIndices, int[] pointIndices, int[] offsets)
        {
            // All points start as unused (-1); any point a child references is then set to 0.
            for (int i = 0; i < points.Count; ++i)
                pointIndices[i] = -1;

            for (int j = 0; j < childrenIndices.Count; ++j)
            {
                var indices = childrenIndices[j];
                for (int k = 0; k < indices.Count; ++k)
                    pointIndices[indices[k]] = 0;
            }

            //offset indices
            int offset = 0;
            // offsets[i] is the running count of unused points up to and including i; e.g. marks
            // [0, -1, 0, -1, 0] give offsets [0, 1, 1, 2, 2].
            for (int i = 0; i < pointIndices.Length; ++i)
            {
                if (pointIndices[i] < 0)
                    ++offset;
                offsets[i] = offset;
            }
        }

        /// <summary>
        /// Gives neighbouring children their own copies of shared points. For each child, the BVH
        /// finds children whose volumes meet its bounding box, padded by 0.001, and every other
        /// child that uses one of its point indexes is redirected to a newly appended copy of that
        /// point. E.g. children [0, 1, 2] and [2, 3, 4] over five points leave the second child as
        /// [5, 3, 4], where point 5 is a copy of point 2.
        /// </summary>
        protected static void EnsurePointsAreNotShared<I>(IChannelAccess<string> pointsChannels, IList<Vector3> points, IList<I> childrenIndexes, BoundingVolumeHierarchy<int, Vector3> bvh) where I : IIndexes
        {
            List<int> pointsInBox = new List<int>();

            for (int i = 0; i < childrenIndexes.Count - 1; ++i)
            {
                var chi = childrenIndexes[i];
                if (chi.Count == 0)
                    continue;
                           
                LinearAlgebra.Helper.MinMaxCoordinates(points, chi, out var min, out var max);

                pointsInBox.Clear();
                bvh.AddIntersectables(pointsInBox, ref min, ref max, 0.001);

                for (int j = 0; j < chi.Count; ++j)
                {
                    for (int k = 0; k < pointsInBox.Count; ++k)
                    {
                        int m = pointsInBox[k];
                        if (m == i)
                            continue;

                        var chm = childrenIndexes[m];

                        // pi is reset for each neighbour, so each neighbouring child that shares
                        // the point gets its own appended copy, and all of that child's
                        // occurrences of the index point to the same copy.
                        int pi = -1;
                        //basically chi.Contains(chm[j]) but also having the index
                        for (int l = 0; l < chm.Count; ++l)
                            if (chi[j] == chm[l])
                            {
                                if (pi < 0)
                                {
                                    // With channels, each non-empty channel's data grows by a copy
                                    // of the shared entry; Points is extended separately only when
                                    // no channel has the Id Positions.
                                    if (pointsChannels != null)
                                    {
                                        foreach (var pc in pointsChannels)
                                        {
                                            var dt = pc.GetData();
                                            if (dt.Count == 0)
                                                continue;

                                            dt.Add(dt[chi[j]]);
                                        }
                                        if (!pointsChannels.Any(ch => ch.Id == "Positions"))
                                            points.Add(points[chi[j]]);
                                    }
                                    else
                                        points.Add(points[chi[j]]);

                                    // The copy was just appended, so its index is the last
                                    // position.
                                    pi = points.Count - 1; //point already added so -1
                                }
                                chm[l] = pi;
                            }
                        childrenIndexes[m] = chm;
                    }
                }
            }
        }
        #endregion // Protected methods
        #region Private methods

        /// <summary>
        /// Merges points within tolerance into the lower-indexed point. pointIndices[i] becomes -1
        /// for a kept point, or the index it merges into; offsets then count merged points,
        /// children are renumbered, and merged points are removed from the list.
        /// </summary>
        private void RemoveDuplicitPoints(double toleranceSquared, List<V> points, int[] pointIndices, int[] offsets)
        {
            if (points.Count != pointIndices.Length)
            {
                System.Array.Resize(ref pointIndices, points.Count);
                System.Array.Resize(ref offsets, points.Count);
            }

            for (int i = 0; i < points.Count; ++i)
                pointIndices[i] = -1;

            double tolerance = System.Math.Sqrt(toleranceSquared);
            // The BVH is built over the working copy and the current child indexes; a query
            // returns children near a point, and their indexes are the candidate duplicates.
            var bvh = DoCreateBVH(points, ChildrenIndexes);
            List<int> pointsInTolerence = new List<int>();

            for (int i = 0; i < points.Count; ++i)
            {
                var p = points[i];

                // A point already merged into another is not used as a search centre.
                if (pointIndices[i] >= 0)
                    continue;

                pointsInTolerence.Clear();
                bvh.AddIntersectables(pointsInTolerence, ref p, tolerance);

                foreach (int j in pointsInTolerence)
                {
                    var ch = ChildrenIndexes[j];
                    for (int k = 0; k < ch.Count; ++k)
                    {
                        var pind = ch[k];
                        // Only points not yet merged are candidates.
                        if (pind != i && pointIndices[pind] < 0)
                        {
                            if (points[pind].DistanceSquared(p) <= toleranceSquared)
                            {
                                // A pair merges toward the lower index, unless the point to be
                                // mapped already maps to an even lower one. One match per child is
                                // taken, then the scan moves to the next child.
                                if (pind < i)
                                {
                                    if (pointIndices[i] >= 0 && pointIndices[i] < pind)
                                        break;

                                    pointIndices[i] = pind;
                                }
                                else
                                {
                                    if (pointIndices[pind] >= 0 && pointIndices[pind] < i)
                                        break;

                                    pointIndices[pind] = i;
                                }
                                break;
                            }
                        }
                    }
                }
            }

            //connect pair of indices that are already pointing to duplicate points
            for (int i = 0; i < pointIndices.Length; ++i)
            {
                // Follows merge chains so each merged point points straight at its final target;
                // e.g. 5→3 and 3→1 leave 5→1.
                int j = pointIndices[i];
                int k;
                while (j >= 0 && pointIndices[j] >= 0 && pointIndices[pointIndices[i]] > 0)
                {
                    j = pointIndices[i] = k = pointIndices[j];
                }
            }

            // offsets[i] counts merged points at or before i; e.g. pointIndices [-1, 0, -1, 2]
            // gives offsets [0, 1, 1, 2].
            int offset = 0;
            for (int i = 0; i < pointIndices.Length; ++i)
            {
                if (pointIndices[i] >= 0)
                    ++offset;
                offsets[i] = offset;
            }

            //get indexes for children
            for (int i = 0; i < ChildrenIndexes.Count; ++i)
            {
                var indices = ChildrenIndexes[i];
                for (int j = 0; j < indices.Count; ++j)
                {
                    // Each index is redirected to its merge target (or itself) and then shifted
                    // down by the merged points before that target; with the example above,
                    // indexes 2 and 3 both become 1 and index 1 becomes 0.
                    var pind = indices[j];
                    var newi = pointIndices[pind];
                    if (newi < 0)
                        newi = pind;
                    newi -= offsets[newi];
                    indices[j] = newi;
                }
                ChildrenIndexes[i] = indices;
            }

            // Above 1000 points the kept points are copied out in one pass by
            // RemoveDuplicatePoints; smaller lists have merged points removed one at a time from
            // the end.
            if (points.Count > 1000)
                RemoveDuplicatePoints(pointIndices, points);
            else
                for (int i = pointIndices.Length - 1; i >= 0; --i)
                    if (pointIndices[i] >= 0)
                        points.RemoveAt(i);
        }

        /// <summary>
        /// Counts kept points (pointIndices -1) and returns early when nothing was merged.
        /// Otherwise it copies the kept points in order into a new array and refills the list from
        /// it.
        /// </summary>
        private static void RemoveDuplicatePoints(int[] pointIndices, List<V> points)
        {
            //remove duplicate points
            int count = 0;
            for (int i = 0; i < pointIndices.Length; ++i)
                if (pointIndices[i] < 0)
                    ++count;

            if (count == points.Count)
                return;

            V[] vPoints = new V[count];
            count = 0;
            for (int i = 0; i < points.Count; ++i)
                if (pointIndices[i] < 0)
                    vPoints[count++] = points[i];

            points.Clear();
            points.AddRange(vPoints);
        }

        /// <summary>
        /// Validate count of children chanels, and child index ranges.
        /// </summary>
        private void ValidateChildrenChannels()
        {
            var childrenChannels = ChildrenChannels;
            if (childrenChannels == null)
                return;
            // Every child channel must hold exactly one entry per child; e.g. 10 children and a
            // channel with 9 entries throws.
            foreach (IChannel<string> channel in childrenChannels)
                if (channel.Count != ChildrenCount)
                    throw new Exception($"Children count({ChildrenCount}) and channel {channel.Id} count({channel.Count}) mismatch.");
        }

        /// <summary>
        /// Validate count of points chanels.
        /// </summary>
        private void ValidatePointsChannels()
        {
            // Every points channel must hold exactly one entry per point, or an Exception is
            // thrown.
            var pointsChannels = PointsChannels;
            if (pointsChannels == null)
                return;
            //channel count must be the same as points count
            foreach (IChannel<string> channel in pointsChannels)
                if (channel.Count != Points.Count)
                    throw new Exception($"Points count({Points.Count}) and channel {channel.Id} count({channel.Count}) mismatch.");
        }

        /// <summary>
        /// Throws on the first index at or above the point count; with 4 points, index 4 throws and
        /// reports max value 3.
        /// </summary>
        private void ValidateIndexesRange()
        {
            //children indexes are only within points count
            int max = Points.Count;
            foreach (var chi in ChildrenIndexes)
                for (int i = 0; i < chi.Count; ++i)
                    if (chi[i] >= max)
                        throw new Exception($"Index out of range: {chi[i]}, max value: {max - 1}.");
        }

        #endregion // Private methods
        #region Fields

        /// <summary>
        /// Point and index lists taken from the constructor; only DoClone replaces them.
        /// </summary>
        private IList<V> _points;
        private IList<TI> _childrenIndexes;

        /// <summary>
        /// Positions channel created lazily by PointsChannel over _points when the points list has
        /// no such channel.
        /// </summary>
        private Channel<string, V> _pointsChannel;
        /// <summary>
        /// BVH cache; null until BVH is read, and again after InvalidateCachedValues.
        /// </summary>
        private BoundingVolumeHierarchy<int, V> _bvh;

        #endregion //Fields
    }
}
