/*
 * Derives what a geometry group reports from the child sequence a subclass supplies through
 * ChildrenInternal: class flags, dimension, the merged bounding region, sphere and box, line
 * intersections and equality. The group's Transformation is applied on top of the children's
 * merged bounds rather than pushed into the children. ApplyTransformation moves it into a list of
 * children and then clears it. The group reports its values as not cacheable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base class for group of geometric object.
    /// </summary>
    /// <typeparam name="T">Type of geometry in list</typeparam>
    /// <typeparam name="V">IVector&lt;S&gt; - Point type used in geometry computation</typeparam>
    public abstract class GeometryGroupBase<T, V> : GeometryWithTransformation<V>, IGeometryGroup<V>, IChildren<IGeometry<V>>
        where T : IGeometry<V>
        where V : struct, IVector<V, double>
    {
        #region Children

        /// <summary>
        /// May be null; HasChildren treats null and empty alike.
        /// </summary>
        protected abstract IEnumerable<T> ChildrenInternal { get; }

        /// <summary>
        /// See <see cref="IHierarchy.HasChildren"/>.
        /// </summary>
        public virtual bool HasChildren { get { return ChildrenInternal != null && !ChildrenInternal.IsEmpty(); } }

        /// <summary>
        /// See <see cref="IHierarchy{T}.Children"/>.
        /// </summary>
        public IEnumerable<T> Children { get { return ChildrenInternal; } }

        /// <summary>
        /// Explicit interface view that casts each child to IGeometry&lt;V&gt; as it is enumerated.
        /// </summary>
        IEnumerable<IGeometry<V>> IChildren<IGeometry<V>>.Children { get { return Children.Cast<IGeometry<V>>(); } }

        /// <summary>
        /// See <see cref="IGeometryGroup{V}.ChildrenClasses"/>.
        /// </summary>
        public virtual GeometryClasses ChildrenClasses(bool validOnly)
        {
            // Starts at None and ORs in each child's flags, so an empty group gives None.
            GeometryClasses result = GeometryClasses.None;
            if (HasChildren)
            {
                foreach (T child in Children)
                {
                    result |= child.Classes(validOnly);
                }
            }
            return result;
        }

        #endregion Children

        #region Common IGeometry members

        public override int Dimension
        {
            // Taken from the first child only; 0 for an empty group.
            get { return HasChildren ? ChildrenInternal.First().Dimension : 0; }
        }

        public override IBoundingRegion<V> BoundingRegion
        {
            get
            {
                if (HasChildren)
                {
                    IBoundingRegion<V> bounds = null;
                    foreach (T child in Children)
                    {
                        if (bounds == null)
                        {
                            // Cloned so the Include and Transform calls below do not change the
                            // first child's own region.
                            bounds = child.BoundingRegion.Clone() as IBoundingRegion<V>;
                        }
                        else
                        {
                            bounds.Include(child.BoundingRegion);
                        }
                    }
                    // The group's own Transformation is applied once, to the merged region.
                    if (bounds != null && Transformation != null)
                    {
                        bounds.Transform(Transformation);
                    }
                    return bounds;
                }
                // Null, not an empty region, when there are no children.
                return null;
            }
        }

        #endregion Common IGeometry members

        #region Hierarchy management - Concrete implementation

        public virtual bool CanApplyTransformation
        {
            // Requires a transformation, at least one child, and every child transformable.
            get { return HasTransformation && HasChildren && ChildrenInternal.All((g) => g.IsTransformable); }
        }

        public virtual void ApplyTransformation()
        {
            // Otherwise returns without doing anything and leaves Transformation in place.
            if (!CanApplyTransformation)
            {
                return;
            }
            // Only list-backed children can be transformed; other sequences throw
            // NotImplementedException.
            if (ChildrenInternal is IList<T>)
            {
                TransformationHelper.Transform(ChildrenInternal as IList<T>, Transformation, false);
            }
            else
            {
                throw new NotImplementedException(string.Format("Implement transformation of IEnumerable<{0}>", typeof(T).Name));
            }
            // Cleared once the children carry it, so bounds and other uses do not apply it a
            // second time.
            Transformation = null;
        }

        #endregion Hierarchy management - Concrete implementation

        #region IGeometry implementation

        /// <summary>
        /// Lazy iterator merging the children's hits: a point within tolerance of one already
        /// yielded is skipped, so when two children touch at the same point only the first child's
        /// intersection is returned.
        /// </summary>
        protected override IEnumerable<IPointIntersection<V>> DoIntersectionPoints(ILine<V> line, double tolerance)
        {
            var points = new List<V>();
            foreach (T child in Children)
            {
                IGeometry<V> childGeometry = child;
                // A null result from a child counts as no intersections.
                IEnumerable<IPointIntersection<V>> ips = childGeometry.IntersectionPoints(line, tolerance);
                if (ips != null)
                {
                    foreach (IPointIntersection<V> ip in ips)
                    {
                        // Each point is compared against every earlier one, so the cost grows with
                        // the square of the number of hits.
                        if (!points.Contains(ip.Point, tolerance))
                        {
                            points.Add(ip.Point);
                            yield return ip;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False, so the base class is told not to cache this group's values.
        /// </summary>
        protected override bool CanCacheValues { get { return false; } }

        /// <summary>
        /// The other object must be a group with the same T and V. Children are compared pairwise
        /// in order, so the same children in another order are not equal.
        /// </summary>
        protected override bool DoEquals(IGeometryWithTransformation<V> other, ITolerances<double> tolerances)
        {
            GeometryGroupBase<T, V> o = other as GeometryGroupBase<T, V>;
            if (o == null)
            {
                return false;
            }
            int count = Children.Count();
            if (count != o.Children.Count())
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                // ElementAt walks a non-indexed sequence from its start on each call.
                if (!Children.ElementAt(i).Equals(o.Children.ElementAt(i), tolerances))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same merge as BoundingRegion: the first child's sphere is cloned, the rest are included,
        /// then the group's Transformation is applied; null with no children.
        /// </summary>
        protected override IBoundingSphere<V> CreateBoundingSphere()
        {
            if (HasChildren)
            {
                IBoundingSphere<V> bounds = null;
                foreach (T child in Children)
                {
                    if (bounds == null)
                    {
                        // Cloned so Include and Transform below do not alter the first child's
                        // own bounding sphere.
                        bounds = child.BoundingSphere.Clone() as IBoundingSphere<V>;
                    }
                    else
                    {
                        bounds.Include(child.BoundingSphere);
                    }
                }
                if (bounds != null && Transformation != null)
                {
                    bounds.Transform(Transformation);
                }
                return bounds;
            }
            return null;
        }

        /// <summary>
        /// Same merge for boxes; null with no children.
        /// </summary>
        protected override IBoundingBox<V> CreateBoundingBox()
        {
            if (HasChildren)
            {
                IBoundingBox<V> bounds = null;

                foreach (T child in Children)
                {
                    if (bounds == null)
                    {
                        // Cloned so Include and Transform below do not alter the first child's
                        // own bounding box.
                        bounds = child.BoundingBox.Clone() as IBoundingBox<V>;
                    }
                    else
                    {
                        bounds.Include(child.BoundingBox);
                    }
                }

                if (bounds != null && Transformation != null)
                {
                    bounds.Transform(Transformation);
                }

                return bounds;
            }
            return null;
        }

        #endregion IGeometry implementation
    }
}
