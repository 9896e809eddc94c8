/*
 * Holds the state shared by every geometry: a cached bounding box, a sealed flag and the
 * MeshChanged event. Derived classes supply GrowBoundingBox, from which BoundingBox and
 * CreateOrientedBoundingBox build their boxes. Each property change clears the cache in
 * DoOnPropertyChanged and, when DidMeshChanged says so, raises MeshChanged. Transform runs
 * DoTransform only while unsealed, and a clone starts unsealed with no cache and no handlers.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base of every geometry. The bounding box is cached until <see cref="InvalidateCachedValues"/>;
    /// a change of a property for which <see cref="DidMeshChanged"/> is true raises <see cref="MeshChanged"/>.
    /// </summary>
    public abstract class Geometry<V> : NotifyPropertyChange, IModellingGeometry<V>, IMeshable, Common.ISealable, ISerializable where V : struct, IVector<V, double>
    {
        /// <summary>
        /// FillProperties does nothing here, so a derived activator that reads values after
        /// creation overrides it.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public virtual bool CanFillProperties { get { return true; } }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
            }
        }

        private IBoundingBox<V> _boundingBox;
        private bool _isSealed;

        public event EventHandler MeshChanged;

        public abstract int Dimension { get; }

        public bool IsSealed { get { return _isSealed; } }

        /// <summary>
        /// Marks the geometry as shared: <see cref="Transform"/> refuses to change it from now on.
        /// </summary>
        public void Seal()
        {
            _isSealed = true;
        }

        public abstract string Name { get; }

        public virtual bool IsTransformable { get { return true; } }

        public virtual IEnumerable<IProperty> AvailableProperties { get { return Enumerable.Empty<IProperty>(); } }

        /// <summary>
        /// When a derived class returns false, BoundingBox rebuilds the box on every read.
        /// </summary>
        protected virtual bool CanCacheValues { get { return true; } }

        protected virtual bool GeometryIsValid { get { return true; } }

        public virtual IBoundingBox<V> BoundingBox
        {
            get
            {
                // The cached box stays current only while every change goes through
                // InvalidateCachedValues.
                if (_boundingBox != null)
                    return _boundingBox;

                // A null transformation gives the box in the geometry's own coordinates.
                var box = CreateBoundingBox(null);

                if (CanCacheValues)
                    _boundingBox = box;

                return box;
            }
        }

        public abstract bool Equals(IGeometry other, Tolerances tolerances);

        public bool Equals(IGeometry other)
        {
            return Equals(other, Tolerances.None);
        }

        public abstract void FillGeometryHashCode(GeometryValueHash hash);

        public abstract void GrowBoundingBox(ref V minCorner, ref V maxCorner, ITransformation<V, double> transformation);

        public abstract IIntersectable<V> CreateIntersectable(ITransformation<V, double> transformation);

        public virtual void AddSnapData(SnapData<V> snapData)
        {
        }

        public virtual void InvalidateCachedValues()
        {
            _boundingBox = null;
        }

        public virtual void Serialize(ISerializationData data)
        {
        }

        public virtual void Transform(ITransformation<V, double> transformation)
        {
            if (_isSealed)
                throw new InvalidOperationException("The geometry is sealed.");

            DoTransform(transformation);
        }

        protected virtual void DoTransform(ITransformation<V, double> transformation)
        {
        }

        /// <summary>
        /// The axis-aligned box of the geometry after <paramref name="transformation"/>, as an oriented box.
        /// </summary>
        public virtual OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation)
        {
            var box = CreateBoundingBox(transformation);
            // The runtime box type picks the 2D or 3D oriented box; casting through object lets
            // the generic V be checked at run time.
            object result = box is D2.BoundingBox
                ? new D2.OrientedBoundingBox(((IBoundingBox<Vector2>)box).Position, ((IBoundingBox<Vector2>)box).HalfSize)
                : (object)new D3.OrientedBoundingBox(((IBoundingBox<Vector3>)box).Position, ((IBoundingBox<Vector3>)box).HalfSize);
            return (OrientedBoundingBox<V>)result;
        }

        /// <summary>
        /// Which side of the plane normal·p + d = 0 the bounding box corners lie on.
        /// </summary>
        public virtual PlaneIntersection Intersection(V normal, double d, double tolerance)
        {
            // front and back record whether any corner lies beyond the tolerance on that side.
            bool front = false, back = false;

            foreach (var corner in BoundingBox.Corners)
            {
                var distance = normal.DotProduct(corner) + d;
                front |= distance > tolerance;
                back |= distance < -tolerance;
            }

            // Corners on both sides, or all within tolerance, count as intersecting. Example:
            // normal (0,0,1), d = -1, tolerance 0.01; corners at z 0 and 2 give -1 and 1, so
            // Intersects; z from 2 to 3 gives only positive distances, so FrontSide.
            return front && back || !front && !back ? PlaneIntersection.Intersects : front ? PlaneIntersection.FrontSide : PlaneIntersection.BackSide;
        }

        protected void OnMeshChanged()
        {
            InvalidateCachedValues();
            MeshChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual bool DidMeshChanged(string propertyName)
        {
            return false;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // Clearing before the base call lets anything it runs that reads BoundingBox get a
            // rebuilt box.
            InvalidateCachedValues();
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (DidMeshChanged(propertyName))
                OnMeshChanged();
        }

        protected override object DoClone(object context)
        {
            // The clone is reset so it can be transformed and its MeshChanged reaches only its own
            // subscribers.
            var clone = (Geometry<V>)base.DoClone(context);
            clone._boundingBox = null;
            clone._isSealed = false;
            clone.MeshChanged = null;
            return clone;
        }

        private IBoundingBox<V> CreateBoundingBox(ITransformation<V, double> transformation)
        {
            // The corners start inverted, so the first point GrowBoundingBox adds sets both; with
            // no point added min stays above max.
            var min = new V();
            var max = new V();
            min.Set(double.MaxValue);
            max.Set(double.MinValue);
            GrowBoundingBox(ref min, ref max, transformation);
            return Helper.CreateBoundingBox(min, max);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
