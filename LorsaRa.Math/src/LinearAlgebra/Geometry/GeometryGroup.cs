/*
 * Backs a geometry group with a list of children. The list reaches the base class through
 * ChildrenInternal, cloning gives the copy _children.Clone(), and cache invalidation is passed on
 * to every child.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Concrete implementation of <see cref="LorsaRa.Math.LinearAlgebra.Geometry.GeometryGroupBase{T,V}"/>
    /// </summary>
    /// <typeparam name="T">Type of child geometry</typeparam>
    /// <typeparam name="V">IVector&lt;S&gt; - Point type used in geometry computation</typeparam>
    public abstract class GeometryGroup<T, V> : GeometryGroupBase<T, V>
        where T : IGeometry<V>
        where V : struct, IVector<V, double>
    {
        private IList<T> _children;

        public GeometryGroup(IList<T> children)
        {
            Children = children;
        }
        #region Hierarchy management

        #region IGeometry<V> explicit implementation

        public override string Name
        {
            get { return Resources.GeometryGroup; }
        }

        #endregion IGeometry<V> explicit implementation

        public IList<T> Children
        {
            get { return _children; }
            set
            {
                // Rejects a null list through ValidateNonNullArgument.
                value.ValidateNonNullArgument("Children");
                _children = value;
            }
        }

        /// <summary>
        /// Hides the base Clone only to return the group type; the result is null if the base clone
        /// is not a GeometryGroup&lt;T, V&gt;.
        /// </summary>
        new public GeometryGroup<T, V> Clone()
        {
            return base.Clone() as GeometryGroup<T, V>;
        }

        protected override IEnumerable<T> ChildrenInternal { get { return Children; } }

        #endregion Hierarchy management

        #region ICloneable implementation

        protected override object DoClone()
        {
            var clone = base.DoClone() as GeometryGroup<T, V>;
            // Set on the field, which bypasses the setter's null check.
            clone._children = _children.Clone();
            return clone;
        }

        #endregion ICloneable implementation

        #region GeometryWithTransformation

        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.GeometryWithTransformation{V}.InvalidateCachedValues"/>
        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();

            // Passes invalidation to each child, which must derive from Geometry<V> for the cast
            // to give a target.
            foreach (T t in _children)
            {
                ((t as Geometry<V>)).InvalidateCachedValues();
            }
        }

        #endregion GeometryWithTransformation
    }
}
