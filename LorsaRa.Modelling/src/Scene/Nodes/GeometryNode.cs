/*
 * A scene node that holds one geometry and a material, exposes both as change-tracked properties,
 * and hands bounding-box and intersection work to the geometry. The constructors and DoClone
 * register these values with RegisterSubChange, and the setters call SetValue with a flag showing
 * whether a different instance was assigned. The intersectable is built on first use from the
 * geometry and the node's global transformation, and it stays cached until InvalidateCachedValues
 * clears it. Serialization and cloning add the geometry and material to the base behaviour.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes {
   public abstract class GeometryNode<T, V> : SceneNode<V>, IGeometryNode<V> where T : class, IGeometry<V> where V : struct, IVector<V, double> {
      /// <summary>
      /// Static fields in a generic class exist once per closed type, so each GeometryNode&lt;T,
      /// V&gt; instantiation gets its own property definitions.
      /// </summary>
      public static readonly IProperty GeometryProperty = Common.PropertyDefinitions.Helper.PropertyOf<GeometryNode<T,V>>(nameof(Geometry), false, true, new ResourceValue<string>("Geometry"));
      public static readonly IProperty MaterialProperty = Common.PropertyDefinitions.Helper.PropertyOf<GeometryNode<T, V>>(nameof(Material), false, false, new ResourceValue<string>("Material"));

      private IIntersectable<V> _intersectable;
      private IMaterial<V> _material;
      private T _geometry;

      public GeometryNode(T geometry) : this(){
         if (!(geometry is ValueType)) {
            ValidationHelper.ValidateNonNullArgument(geometry, nameof(geometry));
         }
         _geometry = geometry;
         RegisterSubChange(true, _geometry, nameof(Geometry));
      }

      /// <summary>
      /// Chaining to this(geometry) validates and registers the geometry before the material; the
      /// material itself is not checked for null.
      /// </summary>
      public GeometryNode(T geometry, IMaterial<V> material) : this(geometry)
      {
         _material = material;
         RegisterSubChange(true, _material, nameof(Material));
      }

      protected GeometryNode() { }

      public T Geometry {
         get => _geometry;
         set {
            ValidationHelper.ValidateNonNullArgument(value, nameof(Geometry));
            // The change flag is true only when a different instance is assigned, so setting the
            // same object again is passed to SetValue as no change.
            SetValue(nameof(Geometry), !ReferenceEquals(value, _geometry), value, ref _geometry, true);
         }
      }

      IGeometry<V> IGeometryNode<V>.Geometry {
         get => Geometry;
         set {
            // Null also fails the `is T` test, so the null check sits inside it: null throws
            // ArgumentNullException, and an IGeometry<V> of another type throws
            // InvalidOperationException.
            if (!(value is T)) {
               if (value == null) {
                  throw new ArgumentNullException("Geometry can not be set to null.");
               } else {
                  throw new InvalidOperationException("Invalid geometry type:" + value.GetType().FullName);
               }
            }
            Geometry = (T)value;
         }
      }

      public IMaterial<V> Material {
         get => _material;
         set => SetValue(nameof(Material), !ReferenceEquals(value, _material), value, ref _material, true);
      }

      public IIntersectable<V> Intersectable {
         get {
            // A null field means the intersectable was never built or was cleared by
            // InvalidateCachedValues.
            if (_intersectable == null) {
               _intersectable = CreateIntersectable(null);
            }
            return _intersectable;
         }
      }

      public override string DefaultName => Geometry.Name;

      public IIntersectable<V> CreateIntersectable(ITransformation<V, double> transformation) => Geometry.CreateIntersectable(GlobalTransformation.AppendIfNotNull(transformation));

      public override void GrowBoundingBoxByThisNode(ref V min, ref V max, ITransformation<V, double> transformation) => Geometry.GrowBoundingBox(ref min, ref max, transformation);

      public override OrientedBoundingBox<V> CreateOrientedBoundingBoxOfThisNode(ITransformation<V, double> transformation) => Geometry.CreateOrientedBoundingBox(transformation);

      public override void Serialize(ISerializationData data){
         base.Serialize(data);
         data.AddReferenceType(Geometry, nameof(Geometry));
         data.AddReferenceType(Material, nameof(Material));
      }

      public override void InvalidateCachedValues(){
         base.InvalidateCachedValues();
         // Dropping the cache makes the next Intersectable access rebuild it from the current
         // geometry and transformation.
         _intersectable = null;
      }

      override protected object DoClone(object context){
         var clone = base.DoClone(context) as GeometryNode<T, V>;
         var nodeContext = context as SceneNodeCloningContext;
         // Without a SceneNodeCloningContext, both material and geometry are cloned; otherwise
         // each flag decides, and an uncloned value stays as base.DoClone left it.
         if (nodeContext == null || nodeContext.CloneMaterial) {
            clone._material = Common.Helper.CloneOrDefault(Material, null);
         }
         if (nodeContext == null || nodeContext.CloneGeometry) {
            clone._geometry = Common.Helper.CloneOrDefault(Geometry, default(T));
         }
         // Registration is repeated on the clone so that its sub-change tracking covers its own
         // geometry and material, whether cloned or not.
         clone.RegisterSubChange(true, clone._geometry, nameof(Geometry));
         clone.RegisterSubChange(true, clone._material, nameof(Material));
         return clone;
      }

      public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(GeometryProperty, MaterialProperty);
   }
}
