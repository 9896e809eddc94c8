/*
 * Holds the per-view rendering settings for a scene: a default surface material and a default text
 * material, the arrays of node and geometry viewers, and a list of brush viewers. SetViewers
 * replaces both viewer arrays together and then raises ViewerSetsChanged. The virtual selecting
 * and highlighting hooks return the material they are given unchanged, so descendants can override
 * them to change how selected or highlighted views look. The two materials are written by
 * Serialize and restored by the nested Activator under the same property names. DoClone builds an
 * independent copy that has no event subscribers.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common;
using System.Linq;

// ReSharper disable CheckNamespace
namespace LorsaRa.Modelling.Scene
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Important: Any descendant class should have constructor doing clean default initialization 
    /// independent from the deserialization, that is suitable for XMLTagAttribute.AssembledType
    /// </summary>
    public class SceneViewMode<V> : DynamicProperties, ISceneViewMode<V> where V : struct, IVector<V, double>
    {
        #region fields

        /// <summary>
        /// Set non-null by the public constructor and by the property setters; the protected
        /// constructor leaves both null until the Activator fills them.
        /// </summary>
        private IMaterial<V> _defaultMaterial;
        private TextMaterial<V> _defaultTextMaterial;

        #endregion

        #region protected constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="defaultMaterial">The <see cref="IMaterial{V}">IMaterial&lt;V&gt;</see> to initialize the 
        /// <see cref="DefaultMaterial"/> property with.</param>
        /// <param name="defaultTextMaterial">The <see cref="TextMaterial{V}">TextMaterial&lt;V&gt;</see> to initialize the
        /// <see cref="DefaultTextMaterial"/> property with.</param>
        public SceneViewMode(IMaterial<V> defaultMaterial, TextMaterial<V> defaultTextMaterial)
            : base()
        {
            // Both materials are checked before either is stored, so a failed check leaves neither
            // field assigned.
            ValidationHelper.ValidateNonNullArgument(defaultMaterial, nameof(defaultMaterial));
            ValidationHelper.ValidateNonNullArgument(defaultTextMaterial, nameof(defaultTextMaterial));
            _defaultMaterial = defaultMaterial;
            _defaultTextMaterial = defaultTextMaterial;
        }

        /// <summary>
        /// This exists for the activator
        /// </summary>
        protected SceneViewMode()
            : base()
        { }

        #endregion

        #region public events

        public event EventHandler<EventArgs> ViewerSetsChanged;

        #endregion

        #region public ISceneViewMode implementation

        /// <summary>
        /// Null until SetViewers is first called; callers must handle a null array.
        /// </summary>
        public ISceneNodeViewer<V>[] NodeViewers { get; private set; }

        public IGeometryViewer<V>[] GeometryViewers { get; private set; }

        /// <summary>
        /// Created by the initializer for every constructor, including the one the Activator uses,
        /// so it is never null after construction.
        /// </summary>
        public IList<IBrushViewer<V>> BrushViewers { get; private set; } = new List<IBrushViewer<V>>();

        /// <summary>
        /// The <see cref="IMaterial{V}">IMaterial&lt;V&gt;</see> used for displaying the SceneProxy.
        /// </summary>
        public IMaterial<V> DefaultMaterial
        {
            get { return _defaultMaterial; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(DefaultMaterial));
                // The change flag uses a reference comparison, so assigning the same instance
                // again is reported as unchanged.
                SetValue(nameof(DefaultMaterial), value != _defaultMaterial, value, ref _defaultMaterial);
            }
        }

        public TextMaterial<V> DefaultTextMaterial
        {
            get { return _defaultTextMaterial; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(DefaultTextMaterial));
                SetValue(nameof(DefaultTextMaterial), value != _defaultTextMaterial, value, ref _defaultTextMaterial);
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public new SceneViewMode<V> Clone()
        {
            // The base result is cast with as, so this returns null if the base clone is not a
            // SceneViewMode.
            return base.Clone() as SceneViewMode<V>;
        }

        /// <summary>
        /// The arrays are stored as given, without copying or null checks.
        /// </summary>
        public void SetViewers(
            ISceneNodeViewer<V>[] sceneNodeViewers,
            IGeometryViewer<V>[] geometryViewers
            )
        {
            NodeViewers = sceneNodeViewers;
            GeometryViewers = geometryViewers;
            // The event is raised only after both arrays are assigned, so handlers see the new
            // node and geometry viewers together.
            ViewerSetsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The base implementation returns the node's own material; overrides can return a
        /// different one while a view is selected.
        /// </summary>
        public virtual IMaterial<V> SelectingMaterial(ISceneNodeView<V> sceneNodeView, IMaterial<V> material)
        {
            return material;
        }

        public virtual IMaterial<V> HighlightingMaterial(ISceneNodeView<V> sceneNodeView, IMaterial<V> material)
        {
            return material;
        }

        /// <summary>
        /// Returns the <see cref="TextMaterial{V}"/> to use while displaying a <see cref="ISceneNodeView{V}"/>.
        /// </summary>
        /// <param name="sceneNodeView">The <see cref="ISceneNodeView{V}"/> being displayed.</param>
        /// <param name="material">The <see cref="TextMaterial{V}"/> of the node. Never null.</param>
        public virtual TextMaterial<V> SelectingMaterial(ISceneNodeView<V> sceneNodeView, TextMaterial<V> material)
        {
            return material;
        }

        public virtual TextMaterial<V> HighlightingMaterial(ISceneNodeView<V> sceneNodeView, TextMaterial<V> material)
        {
            return material;
        }

        #endregion

        #region public XML.ISerializable implementation

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // These keys must match the names read in Activator.FillProperties, or a deserialized
            // instance would have null materials.
            data.AddReferenceType(DefaultMaterial, "DefaultMaterial");
            data.AddReferenceType(DefaultTextMaterial, "DefaultTextMaterial");
        }

        #endregion

        #region public TypeActivator class

        public class Activator : DynamicProperties.Activator
        {
            #region IDeserializationActivator implementation

            public override void FillProperties(IDeserializationData data, object item)
            {
                // The fields are written directly rather than through the setters, so there is no
                // null check and no change notification; a stored value of another type becomes
                // null because of the as casts, and item must be a SceneViewMode of V.
                base.FillProperties(data, item);
                (item as SceneViewMode<V>)._defaultMaterial = data.GetPropertyValue("DefaultMaterial") as IMaterial<V>;
                (item as SceneViewMode<V>)._defaultTextMaterial = data.GetPropertyValue("DefaultTextMaterial") as TextMaterial<V>;
            }

            public override object CreateObject(IDeserializationData data)
            {
                // Uses the protected constructor, so both materials stay null until FillProperties
                // runs.
                return new SceneViewMode<V>();
            }

            #endregion
        }

        #endregion

        #region protected clone/activate overrides

        /// <summary>
        /// This is overridden from <see cref="DynamicProperties.DoClone(object)"/>.
        /// Creates a deep copy of this object.
        /// </summary>
        protected override object DoClone(object context)
        {
            SceneViewMode<V> cloned = (base.DoClone(context) as SceneViewMode<V>);
            // Each material is copied with its own Clone, so changing a material on the clone does
            // not affect this instance.
            cloned._defaultMaterial = _defaultMaterial.Clone() as IMaterial<V>;
            cloned._defaultTextMaterial = _defaultTextMaterial.Clone() as TextMaterial<V>;
            // ToArray and ToList create new containers that hold the same viewer instances, so
            // adding or removing viewers on the clone leaves the original unchanged.
            cloned.GeometryViewers = GeometryViewers == null ? null : GeometryViewers.ToArray();
            cloned.NodeViewers = NodeViewers == null ? null : NodeViewers.ToArray();
            cloned.BrushViewers = BrushViewers.ToList();
            // Clearing the event keeps subscribers of the original from being notified when
            // SetViewers is called on the clone.
            cloned.ViewerSetsChanged = null;
            return cloned;
        }

        #endregion

        public virtual void CreateCurveMaterial(ISceneNodeView<V> sceneNodeView, SurfaceMaterial<V> material, ref CurveMaterial<V> curveMaterial)
        {
            // The incoming material is ignored here, and the result always comes from the helper
            // for this view mode; overrides may derive the curve material from the surface
            // material instead.
            curveMaterial = Helper.DefaultCurveMaterial<V>(this);
        }
    }
}
