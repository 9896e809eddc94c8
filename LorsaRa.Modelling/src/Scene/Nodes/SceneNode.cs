/*
 * Generic scene-graph node over a vector type V. It holds a parent link, a child list, an optional
 * local transformation, enabled and visible flags, and lazily built bounding boxes; a small
 * immutable cloning-context class sits beside it. The global transformation is composed on demand
 * from Parent.GlobalTransformation and cached until ClearGlobalTransformation resets this node and
 * every SceneNode descendant. The own flags are combined with the parent's into
 * IsEnabledInStructure and IsVisibleInStructure, and those are pushed down to the children
 * whenever they change. Bounding boxes start as the Unset sentinel, are grown recursively over the
 * subtree, and go back to the sentinel through InvalidateCachedValues.
 */
namespace LorsaRa.Modelling.Scene.Nodes
{
	using Common;
	using Common.Collections;
	using Common.Events;
	using Common.PropertyDefinitions;
	using Common.XML;
	using Math.LinearAlgebra;
	using Math.LinearAlgebra.Geometry;
	using Math.LinearAlgebra.Geometry.D2;
	using Math.LinearAlgebra.Geometry.D3;
	using Modelling.Dimensions;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using _Metadata = Common.Metadata;
	using BoundingBox2 = Math.LinearAlgebra.Geometry.D2.BoundingBox;
	using BoundingBox3 = Math.LinearAlgebra.Geometry.D3.BoundingBox;

	public class SceneNode<V> : SceneItem, IDeserializable, ISceneNode<V> where V : struct, IVector<V, double>
	{
		public static readonly DynamicProperty DymensionDataProperty;
		public static readonly DynamicProperty IsGeneratedProperty;
		public static IProperty LayerProperty;
		public static IProperty TransformationProperty;
		public static IProperty IsEnabledProperty;
		public static IProperty IsVisibleProperty;

		static SceneNode ()
		{
			SceneNode<V>.IsGeneratedProperty = DynamicProperty.Register<bool>
					("IsGenerated", typeof (SceneNode<V>), false, true, null, true);
			SceneNode<V>._globalTransformationChangedArgs = new Common.Events.PropertyChangedEventArgs
					("GlobalTransformation", null, null);
			SceneNode<V>.DymensionDataProperty = DynamicProperty.Register<IList<IDimensionData<V>>>
						("DymensionData", typeof (SceneNode<V>), null, true, null, true);

			// The clone hook builds a new list with the source's capacity and copies the entries
			// into it, so a cloned node gets its own list instance instead of the original one.
			SceneNode<V>.DymensionDataProperty.CloneValueMethod = o =>
			{
				IList<IDimensionData<V>> data = o as IList<IDimensionData<V>>;
				List<IDimensionData<V>> cloned = new List<IDimensionData<V>> (data.Count);
				data.CopyTo (cloned, true);
				return cloned;
			};

			ResourceValue<string> groupKey = new ResourceValue<string> ("Group_General");

			// Layer and Transformation get resource-backed display names. All four registered
			// properties are then filed under the same "Group_General" metadata group key.
			IProperty property = SceneNode<V>.LayerProperty = Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>> ("Layer", false, false,
					new ResourceValue<string> ("Layer"), null);
			_Metadata.Group[property.Metadata] = groupKey;

			property = SceneNode<V>.TransformationProperty = Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>> ("Transformation", false,
					false, new ResourceValue<string> ("Transformation"), null);
			_Metadata.Group[property.Metadata] = groupKey;

			property = SceneNode<V>.IsEnabledProperty = Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>> ("IsEnabled", true, false);
			_Metadata.Group[property.Metadata] = groupKey;

			property = SceneNode<V>.IsVisibleProperty = Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>> ("IsVisible", true, false);
			_Metadata.Group[property.Metadata] = groupKey;
		}

		private ISceneNode<V> _parent;
		private ISceneNodeLayer _layer;
		private ParentChildrenList<ISceneNode<V>> _children;
		/// <summary>
		/// The inverse is computed lazily; null means it has not been computed yet or there is no
		/// local transformation.
		/// </summary>
		private ITransformation<V, double> _transformation, _inverseTransformation;
		/// <summary>
		/// Null is a legal global transformation when no node up the chain has a transformation.
		/// Because of that, validity is tracked by _isGlobalTransformationCached and not by a null
		/// check.
		/// </summary>
		private ITransformation<V, double> _globalTransformation, _inverseGlobalTransformation;
		private bool _isEnabled, _isVisible;
		private bool _isGlobalTransformationCached;
		/// <summary>
		/// Each derived flag is the node's own flag ANDed with the parent's derived flag; a root
		/// uses its own flag only.
		/// </summary>
		private bool _isEnabledInStructure, _isVisibleInStructure;
		/// <summary>
		/// BoundingBox&lt;V&gt;.Unset.Instance marks a stale box, while null marks a computed but
		/// empty box. Both are distinguished by reference comparison in the getters.
		/// </summary>
		private IBoundingBox<V> _boundingBox, _visibleBoundingBox,
				_visibleGlobalBoundingBox, _globalBoundingBox;
		private static Common.Events.PropertyChangedEventArgs _globalTransformationChangedArgs;

		public SceneNode ()
		{
			this.Init ();
			this._children = new ParentChildrenList<ISceneNode<V>> (this);
			// Registers the child list as a sub-change source of this node under the name
			// "Children".
			this.RegisterSubChange (true, this._children, nameof (this.Children));
		}

		public SceneNode (params ISceneNode<V>[] children)
		{
			this.Init ();
			this._children = new ParentChildrenList<ISceneNode<V>> (this, children);
			this.RegisterSubChange (true, this._children, nameof (this.Children));
		}

		public SceneNode (List<ISceneNode<V>> children)
		{
			this.Init ();
			this._children = new ParentChildrenList<ISceneNode<V>> (this, children);
			this.RegisterSubChange (true, this._children, nameof (this.Children));
		}

		/// <summary>
		/// 	The bounding box in local coordinates.
		/// </summary>
		public IBoundingBox<V> BoundingBox
		{
			get
			{
				// A null result from CreateBoundingBox is also cached, because null is not the
				// sentinel; an empty subtree is therefore not regrown until the cache is
				// invalidated.
				if (this._boundingBox == BoundingBox<V>.Unset.Instance)
				{
					// "Local" here means the subtree box mapped through this node's own
					// Transformation, that is, in the parent's frame.
					this._boundingBox = this.CreateBoundingBox (true, false, this.Transformation);
				}
				return this._boundingBox;
			}
		}

		/// <summary>
		/// 	The visible bounding box in local coordinates.
		/// </summary>
		public IBoundingBox<V> VisibleBoundingBox
		{
			get
			{
				if (this._visibleBoundingBox == BoundingBox<V>.Unset.Instance)
				{
					// Passing onlyVisible also passes onlyEnabled, so this box covers nodes that
					// are both enabled and visible in the structure.
					this._visibleBoundingBox = this.CreateBoundingBox (true, true, this.Transformation);
				}
				return this._visibleBoundingBox;
			}
		}

		/// <summary>
		/// 	The bounding box in world coordinates.
		/// </summary>
		public IBoundingBox<V> GlobalBoundingBox
		{
			get
			{
				if (this._globalBoundingBox == BoundingBox<V>.Unset.Instance)
				{
					this._globalBoundingBox = this.CreateBoundingBox (true, false, this.GlobalTransformation);
				}
				return this._globalBoundingBox;
			}
		}

		/// <summary>
		/// 	The visible bounding box in world coordinates.
		/// </summary>
		public IBoundingBox<V> VisibleGlobalBoundingBox
		{
			get
			{
				if (this._visibleGlobalBoundingBox == BoundingBox<V>.Unset.Instance)
				{
					this._visibleGlobalBoundingBox = this.CreateBoundingBox (true, true, this.GlobalTransformation);
				}
				return this._visibleGlobalBoundingBox;
			}
		}

		/// <summary>
		/// 	Grows the given corners by the this node and all children.
		/// </summary>
		public virtual void GrowBoundingBox (ref V minCorner, ref V maxCorner, bool onlyEnabled, bool onlyVisible,
				ITransformation<V, double> transformation)
		{
			// Only this node's own geometry is filtered here. Children are still visited, and each
			// applies the filter against its own structural flags, which already include every
			// ancestor's flags.
			if ((!onlyEnabled || this.IsEnabledInStructure) && (!onlyVisible || this.IsVisibleInStructure))
			{
				this.GrowBoundingBoxByThisNode (ref minCorner, ref maxCorner, transformation);
			}
			if (this.HasChildren)
			{
				for (int i = 0; i < this.Children.Count; i++)
				{
					ISceneNode<V> child = this.Children[i];
					ITransformation<V, double> childTransformation = child.Transformation;
					// The accumulated transformation is combined with the child's own through
					// Prepend. If the child has none, the accumulated one is passed on unchanged;
					// if nothing is accumulated, the child's own is used as is.
					if (transformation != null)
					{
						if (childTransformation != null)
						{
							childTransformation = transformation.Prepend (childTransformation);
						}
						else
						{
							childTransformation = transformation;
						}
					}
					child.GrowBoundingBox (ref minCorner, ref maxCorner, onlyEnabled, onlyVisible,
							childTransformation);
				}
			}
		}

		/// <summary>
		/// 	Grows the given corners by the bounding box of this node.
		/// </summary>
		public virtual void GrowBoundingBoxByThisNode (ref V minCorner, ref V maxCorner,
				ITransformation<V, double> transformation)
		{
		}

		/// <summary>
		/// Dispatches on the runtime vector type, because the generic V cannot be used to build a
		/// concrete box. The result goes through object to reach IBoundingBox&lt;V&gt;.
		/// </summary>
		private IBoundingBox<V> CreateBoundingBox (bool onlyEnabled, bool onlyVisible,
				ITransformation<V, double> transformation)
		{
			//Our transformation does not fit. so we cannot use the dedicated `SceneNode<V>` but have to go
			// with the `ISceneNode` version only.
			if (this is ISceneNode<Vector3>)
			{
				// The corners start as NaN, and GrowBoundingBoxByThisNode overrides are expected
				// to widen them from that state.
				Vector3 minCorner = Vector3.NaN, maxCorner = Vector3.NaN;
				(this as ISceneNode<Vector3>).GrowBoundingBox (ref minCorner, ref maxCorner, onlyEnabled,
						onlyVisible, transformation as ITransformation<Vector3, double>);
				// If the minimum corner is still NaN, no node in the subtree grew the box, and
				// null is returned.
				if (!minCorner.IsNaN ())
				{
					BoundingBox3 boundingBox = new BoundingBox3 ();
					boundingBox.MinCorner = minCorner;
					boundingBox.MaxCorner = maxCorner;
					return (IBoundingBox<V>) (object) boundingBox;
				}
			}
			else
			{
				Vector2 minCorner = Vector2.NaN, maxCorner = Vector2.NaN;
				(this as ISceneNode<Vector2>).GrowBoundingBox (ref minCorner, ref maxCorner, onlyEnabled,
						onlyVisible, transformation as ITransformation<Vector2, double>);
				if (!minCorner.IsNaN ())
				{
					BoundingBox2 boundingBox = new BoundingBox2 ();
					boundingBox.MinCorner = minCorner;
					boundingBox.MaxCorner = maxCorner;
					return (IBoundingBox<V>) (object) boundingBox;
				}
			}
			return null;
		}

		public bool HasTransformation => this.Transformation != null;

		/// <summary>
		/// 	The local transformation.
		/// </summary>
		public ITransformation<V, double> Transformation
		{
			get { return this._transformation; }
			set
			{
				// Assigning null over null is a no-op. Any other assignment, even the same
				// instance, clears the caches and raises both notifications.
				if (value == null && this._transformation == null)
				{
					return;
				}
				ITransformation<V, double> lastValue = this._transformation;
				this._transformation = value;
				this._inverseTransformation = null;
				// The subtree's global cache is cleared before the events fire, so any handler
				// that reads GlobalTransformation gets a recomputed value.
				this.ClearGlobalTransformation ();
				this.OnPropertyChanged (nameof (this.Transformation), value, lastValue);
				this.NotifyGlobalTransformationChange ();
			}
		}

		/// <summary>
		/// 	The inverse local transformation.
		/// </summary>
		public ITransformation<V, double> InverseTransformation
		{
			get
			{
				// Computed on first read and then reused; the Transformation setter drops it.
				if (this._inverseTransformation == null && this._transformation != null)
				{
					this._inverseTransformation = this._transformation.Inverse;
				}
				return this._inverseTransformation;
			}
		}

		/// <summary>
		/// 	The world transformation.
		/// </summary>
		public ITransformation<V, double> GlobalTransformation
		{
			get
			{
				if (this._isGlobalTransformationCached)
				{
					return this._globalTransformation;
				}
				// Example: the root has no transformation and the child has T, so the child's
				// global is T. A grandchild with U then gets U.Append(T). A node without its own
				// transformation simply reuses its parent's global.
				this._globalTransformation = this.Parent == null ? null : this.Parent.GlobalTransformation;
				if (this._globalTransformation == null)
				{
					this._globalTransformation = this.Transformation;
				}
				else if (this.HasTransformation)
				{
					this._globalTransformation = this.Transformation.Append (this._globalTransformation);
				}
				this._isGlobalTransformationCached = true;
				// A recomputed global transformation invalidates its cached inverse.
				this._inverseGlobalTransformation = null;
				return this._globalTransformation;
			}
		}

		/// <summary>
		/// 	The inverse world transformation.
		/// </summary>
		public ITransformation<V, double> InverseGlobalTransformation
		{
			get
			{
				// The getter call in the condition may recompute _globalTransformation and null
				// the inverse first. Only after that is the inverse taken from the refreshed
				// field.
				if (this._inverseGlobalTransformation == null && this.GlobalTransformation != null)
				{
					this._inverseGlobalTransformation = this._globalTransformation.Inverse;
				}
				return this._inverseGlobalTransformation;
			}
		}

		/// <summary>
		/// Accumulates onto the existing local transformation with Append. It goes through the
		/// setter, so caches are cleared and notifications are raised.
		/// </summary>
		public void Transform (ITransformation<V, double> transformation)
		{
			if (this.Transformation == null)
			{
				this.Transformation = transformation;
			}
			else
			{
				this.Transformation = this.Transformation.Append (transformation);
			}
		}

		#region ISceneNode<V>
		/// <summary>
		/// 	The layer membership.
		/// </summary>
		public ISceneNodeLayer Layer
		{
			get { return this._layer; }
			set
			{
				this.SetValue (nameof (this.Layer), this._layer != value, value, ref this._layer, true);
			}
		}

		public bool HasChildren => this._children.Count > 0;

		/// <summary>
		/// 	Access to the children.
		/// </summary>
		public INotifyChangeList<ISceneNode<V>> Children => this._children;

		IEnumerable<ISceneNode<V>> IChildren<ISceneNode<V>>.Children => this.Children;

		/// <summary>
		/// 	Returns a list of change properties.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				return base.AvailableProperties.Concat (new IProperty[]
				{
					LayerProperty, TransformationProperty, IsEnabledProperty
				});
			}
		}
		#endregion

		/// <summary>
		/// Resets the four boxes to the sentinel and drops this node's global-transformation cache.
		/// Unlike ClearGlobalTransformation, it does not recurse into the children.
		/// </summary>
		public virtual void InvalidateCachedValues ()
		{
			this._boundingBox = this._visibleBoundingBox =
					this._globalBoundingBox = this._visibleGlobalBoundingBox = BoundingBox<V>.Unset.Instance;
			this._globalTransformation = this._inverseGlobalTransformation = null;
			this._isGlobalTransformationCached = false;
		}

		public ISceneNode<V> Parent => this._parent;

		public void SetParent (ISceneNode<V> value, bool removeFromOldParent)
		{
			ISceneNode<V> lastValue = this._parent;
			if (value == this._parent)
			{
				return;
			}
			// The global cache is cleared before the new parent is stored, so the next read
			// composes along the new chain.
			this.ClearGlobalTransformation ();
			this.SetValue ("Parent", value, ref this._parent, false);
			// The flag lets a caller skip removing the node from the old parent's child list.
			if (lastValue != null & removeFromOldParent)
			{
				lastValue.Children.Remove (this);
			}
			// The structural flags are recomputed against the new parent; their setters cascade
			// the change into the children.
			if (this._parent == null)
			{
				this.IsEnabledInStructure = this.IsEnabled;
				this.IsVisibleInStructure = this.IsVisible;
			}
			else
			{
				this.IsEnabledInStructure = this.IsEnabled && this._parent.IsEnabledInStructure;
				this.IsVisibleInStructure = this.IsVisible && this._parent.IsVisibleInStructure;
			}
			bool notifyNeeded = false;
			// A notification is raised only when the old and new parents' global transformations
			// differ by reference and by Equals. For example, moving between two parents that both
			// have a null global raises nothing.
			ITransformation<V, double> lastTransformation = lastValue == null ? null : lastValue.GlobalTransformation;
			ITransformation<V, double> newTransformation = value == null ? null : value.GlobalTransformation;
			if (lastTransformation != newTransformation)
			{
				notifyNeeded = lastTransformation == null || !lastTransformation.Equals (newTransformation);
			}
			if (notifyNeeded)
			{
				this.NotifyGlobalTransformationChange ();
			}
		}

		public bool IsEnabled
		{
			get { return this._isEnabled; }
			set
			{
				// The changed flag is computed before the call. The lambda stores the value and
				// then re-derives the structural flag, which may cascade down the subtree.
				this.SetValue (nameof (this.IsEnabled), value != this._isEnabled, value, this._isEnabled, v =>
				{
					this._isEnabled = v;
					this.UpdateStructuralEnable ();
				}, false);
			}
		}

		public bool IsVisible
		{
			get { return this._isVisible; }
			set
			{
				this.SetValue (nameof (this.IsVisible), value != this._isVisible, value, this._isVisible, v =>
				{
					this._isVisible = v;
					this.UpdateStructuralVisibility ();
				}, false);
			}
		}

		public bool IsVisibleInStructure
		{
			get { return this._isVisibleInStructure; }
			private set
			{
				// The early return stops redundant events and stops the recursion once a subtree's
				// value no longer changes.
				if (value == this._isVisibleInStructure)
				{
					return;
				}
				this.SetValue (nameof(this.IsVisibleInStructure), value, ref this._isVisibleInStructure, false);
				// Each SceneNode child re-derives its value from its own flag and this node's new
				// value; children of other types are skipped.
				for (int i = 0; i < this.Children.Count; i++)
				{
					SceneNode<V> child = this.Children[i] as SceneNode<V>;
					if (child != null)
					{
						child.UpdateStructuralVisibility ();
					}
				}
			}
		}

		public bool IsEnabledInStructure
		{
			get { return this._isEnabledInStructure; }
			private set
			{
				if (value == this._isEnabledInStructure)
				{
					return;
				}
				this.SetValue (nameof(this.IsEnabledInStructure), value, ref this._isEnabledInStructure, false);
				for (int i = 0; i < this.Children.Count; i++)
				{
					SceneNode<V> child = this.Children[i] as SceneNode<V>;
					if (child != null)
					{
						child.UpdateStructuralEnable ();
					}
				}
			}
		}

		/// <summary>
		/// 	Creates an <see cref="OrientedBoundingBox{V}"/>.
		/// </summary>
		/// <param name="transformation"> The local transformation. </param>
		public virtual OrientedBoundingBox<V> CreateOrientedBoundingBox (ITransformation<V, double> transformation)
		{
			// A leaf delegates to its own oriented box. A node with children converts the
			// axis-aligned box of its enabled, visible subtree, and returns null if that box is
			// empty.
			if (this.Children.Count == 0)
			{
				return this.CreateOrientedBoundingBoxOfThisNode (transformation);
			}
			IBoundingBox<V> boundingBox = this.CreateBoundingBox (true, true, transformation);
			if (boundingBox == null)
			{
				return null;
			}
			return boundingBox.CreateOrientedBoundingBox (null);
		}

		/// <summary>
		/// 	Creates an <see cref="OrientedBoundingBox{V}"/> for this node, not including its children.
		/// </summary>
		/// <param name="transformation"> The local transformation. </param>
		public virtual OrientedBoundingBox<V> CreateOrientedBoundingBoxOfThisNode (ITransformation<V, double> transformation)
		{
			// The base node contributes no oriented box of its own.
			return null;
		}

		public override void Serialize (ISerializationData data)
		{
			base.Serialize (data);
			data.Add (this._layer, "Layer", SerializationType.ReferenceType);
			data.AddArray (this._children, "Children", true, SerializationType.ReferenceType);
			data.Add (this._transformation, "Transformation", SerializationType.ReferenceType);
			// The flags are written only when false. The Activator reads them with a default of
			// true, so an omitted entry restores as true.
			if (!this._isEnabled)
			{
				data.AddValueType (this._isEnabled, "IsEnabled");
			}
			if (!this._isVisible)
			{
				data.AddValueType (this._isVisible, "IsVisible");
			}
		}

		public virtual void OnActivated (IReader reader)
		{
			// FillProperties sets raw fields without events, so the structural flags are
			// re-derived silently here once the node has been read.
			this.UpdateStructuralDataWithoutNotification ();
		}

		public class Activator : SceneItem.Activator
		{
			public override object CreateObject (IDeserializationData data)
			{
				// The default constructor runs Init, so the flags start true and the boxes start
				// as the sentinel before any properties are filled.
				return new SceneNode<V> ();
			}

			public override void FillProperties (IDeserializationData data, object item)
			{
				base.FillProperties (data, item);
				SceneNode<V> node = item as SceneNode<V>;
				// The field is written directly, bypassing the Layer setter and its notifications,
				// and is then registered as a sub-change source.
				node._layer = (ISceneNodeLayer) data.GetPropertyValue ("Layer");
				node.RegisterSubChange (true, node._layer, "Layer");
				ISceneNode<V>[] children = (ISceneNode<V>[]) data.GetPropertyValue ("Children");
				if (children != null)
				{
					foreach (ISceneNode<V> child in children)
					{
						// SceneNode children get their parent field set directly and their global
						// cache cleared without events. Any other node type goes through
						// SetParent, which also detaches it from a previous parent.
						SceneNode<V> child2 = child as SceneNode<V>;
						if (child2 != null)
						{
							child2._parent = node;
							child2.ClearGlobalTransformation ();
						}
						else
						{
							child.SetParent (node, true);
						}
					}
					(node.Children as NotifyChangeList<ISceneNode<V>>).AddRangeWithoutNotifications (children);
				}
				// The transformation field is set directly, so _inverseTransformation and the
				// global caches are not touched here.
				node._transformation = data.GetPropertyValue<ITransformation<V, double>> ("Transformation");
				node._isEnabled = data.GetPropertyValue ("IsEnabled", true);
				node._isVisible = data.GetPropertyValue ("IsVisible", true);
			}
		}

		/// <summary>
		/// Replaces the local transformation without raising property events. It resets this node's
		/// caches and clears the global cache of the whole subtree.
		/// </summary>
		public void SetTransformationFast (ITransformation<V, double> transformation)
		{
			if (this._transformation == transformation)
			{
				return;
			}
			this._transformation = transformation;
			this.InvalidateCachedValues ();
			this.ClearGlobalTransformation ();
		}

		/// <summary>
		/// 	Makes a clone of the object the derived class
		/// 	has to implement this function and return a correct clone.
		/// </summary>
		/// <returns> The clone </returns>
		protected override object DoClone (object context)
		{
			// The base clone is adjusted so the copy is detached from the parent and owns its own
			// transformation and child list.
			SceneNode<V> clone = base.DoClone (context) as SceneNode<V>;
			clone._parent = null;
			if (this.HasTransformation)
			{
				// The transformation is cloned deeply, and so is a cached inverse if one exists.
				// As a result, editing the clone's transformation never affects the source.
				clone._transformation = this._transformation.Clone () as ITransformation<V, double>;
				if (this._inverseTransformation != null)
				{
					clone._inverseTransformation = this._inverseTransformation.Clone () as ITransformation<V, double>;
				}
			}
			// The global caches are reset because the detached clone has a different chain of
			// ancestors.
			clone._isGlobalTransformationCached = false;
			clone._globalTransformation = null;
			clone._inverseGlobalTransformation = null;
			// A fresh list owned by the clone replaces the list in the base copy, with capacity
			// preset to the source's child count.
			clone._children = new ParentChildrenList<ISceneNode<V>> (clone, this._children.Count);
			SceneNodeCloningContext cloningContext = (context as SceneNodeCloningContext);
			if (this._children.Count > 0)
			{
				if (cloningContext != null)
				{
					// Children are cloned with a context one level deeper. Example: a context at
					// level 0 on a node with children gives level 1 to the children and to this
					// node's later check.
					cloningContext = new SceneNodeCloningContext (cloningContext.CloneGeometry,
							cloningContext.CloneMaterial, cloningContext.Level + 1);
				}
				// Children are added with notifications suppressed, so building the clone raises
				// no per-child change events.
				using (clone._children.SuppressChangeNotifications ())
				{
					foreach (ISceneNode<V> child in this.Children)
					{
						clone._children.Add (child.Clone (cloningContext) as ISceneNode<V>);
					}
				}
			}
			clone.RegisterSubChange (true, clone._children, nameof (clone.Children));
			clone.RegisterSubChange (true, clone.Layer, nameof (clone.Layer));
			// The structural flags are re-derived when no cloning context is given, or when the
			// possibly incremented level equals 1.
			if (!(context is SceneNodeCloningContext) ||
					cloningContext.Level == 1)
			{
				clone.UpdateStructuralDataWithoutNotification ();
			}
			return clone;
		}

		/// <summary>
		/// 	Recieves messages when an cloning operation is done.
		/// </summary>
		/// <param name="clone">The clone.</param>
		/// <param name="context">The context object that was given to the <see cref="Clone"/> functions.</param>
		protected override void AfterDoClone (object clone, object context)
		{
			// The clone's caches are invalidated once cloning has finished.
			base.AfterDoClone (clone, context);
			(clone as ISceneNode<V>).InvalidateCachedValues ();
		}

		protected override void DoOnPropertyChanged (System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.DoOnPropertyChanged (e);
			// Every property change resets this node's cached boxes and global transformation, so
			// later reads rebuild them.
			this.InvalidateCachedValues ();
		}

		/// <summary>
		/// 	Clears the caches for the global transformation of this node and its children.
		/// </summary>
		protected virtual void ClearGlobalTransformation ()
		{
			// Only the validity flag and the inverse are reset. The stale _globalTransformation
			// value stays in the field but is ignored until it is recomputed.
			if (this._isGlobalTransformationCached)
			{
				this._inverseGlobalTransformation = null;
				this._isGlobalTransformationCached = false;
			}
			// Recursion runs even when this node had no cached value, so every SceneNode
			// descendant is cleared.
			for (int i = 0; i < this.Children.Count; i++)
			{
				SceneNode<V> child = this.Children[i] as SceneNode<V>;
				if (child != null)
				{
					child.ClearGlobalTransformation ();
				}
			}
		}

		/// <summary>
		/// 	Add the current node to its cloned parent.
		/// </summary>
		protected virtual void AddToClonedParent (ISceneNode<V> parent)
		{
			// Adds this node to the parent's child list.
			parent.Children.Add (this);
		}

		protected void NotifyGlobalTransformationChange ()
		{
			// Nothing propagates while notifications are suppressed, not even to the children.
			if (this.SuppressingChangeNotifications)
			{
				return;
			}
			this.DoOnPropertyChanged ("GlobalTransformation", null, null);
			// A single static event-args instance is shared by every raise of
			// "GlobalTransformation".
			this.OnPropertyChanged (_globalTransformationChangedArgs);
			for (int i = 0; i < this.Children.Count; i++)
			{
				(this.Children[i] as SceneNode<V>)?.NotifyGlobalTransformationChange ();
			}
		}

		/// <summary>
		/// Forwards sub-change messages to the base class unchanged.
		/// </summary>
		protected override void OnSubChanged (object sender, EventArgs e, object data)
		{
			base.OnSubChanged (sender, e, data);
		}

		private void UpdateStructuralEnable ()
		{
			// Example: IsEnabled is true but the parent's structural flag is false, so the result
			// is false. Assigning it cascades through the private setter.
			this.IsEnabledInStructure = this.IsEnabled && (this.Parent == null || this.Parent.IsEnabledInStructure);
		}

		private void UpdateStructuralVisibility ()
		{
			this.IsVisibleInStructure = this.IsVisible && (this.Parent == null || this.Parent.IsVisibleInStructure);
		}

		/// <summary>
		/// Same derivation as the two methods above, but the fields are written directly and no
		/// events fire. The recursion into children happens only when one of the two values
		/// changed.
		/// </summary>
		private void UpdateStructuralDataWithoutNotification ()
		{
			bool changedAny = false;
			ISceneNode<V> parent = this.Parent;
			bool isEnabledInStructure = this.IsEnabled && (parent == null || parent.IsEnabledInStructure);
			if (this._isEnabledInStructure != isEnabledInStructure)
			{
				this._isEnabledInStructure = isEnabledInStructure;
				changedAny = true;
			}
			bool isVisibleInStructure = this.IsVisible && (parent == null || parent.IsVisibleInStructure);
			if (this._isVisibleInStructure != isVisibleInStructure)
			{
				this._isVisibleInStructure = isVisibleInStructure;
				changedAny = true;
			}
			if (changedAny)
			{
				for (int i = 0; i < this.Children.Count; i++)
				{
					SceneNode<V> child = this.Children[i] as SceneNode<V>;
					if (child != null)
					{
						child.UpdateStructuralDataWithoutNotification ();
					}
				}
			}
		}

		private void Init ()
		{
			// Shared by every constructor: all boxes start stale and both the own and derived
			// flags start as true.
			this._boundingBox = this._visibleBoundingBox =
					this._globalBoundingBox = this._visibleGlobalBoundingBox = BoundingBox<V>.Unset.Instance;
			this._isEnabledInStructure = this._isEnabled = true;
			this._isVisibleInStructure = this._isVisible = true;
		}
	}

	/// <summary>
	/// Immutable cloning options. Level counts depth, and DoClone passes a copy with Level + 1 to
	/// the children.
	/// </summary>
	public class SceneNodeCloningContext
	{
		public SceneNodeCloningContext (bool cloneGeometry, bool cloneMaterial, int level = 0)
		{
			this.CloneGeometry = cloneGeometry;
			this.CloneMaterial = cloneMaterial;
			this.Level = level;
		}

		public bool CloneGeometry { get; }
		public bool CloneMaterial { get; }
		public int Level { get; }
	}
}
