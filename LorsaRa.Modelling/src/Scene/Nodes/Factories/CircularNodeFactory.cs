/*
 * Builds a scene node's children by cloning a template onto concentric rings. Each ring holds one
 * clone per angle step, and the rings start at InnerPadding and are spaced WidthStep apart.
 * Changing a layout property regenerates the children, while changing ItemRotation only re-rotates
 * the existing ones. Regeneration runs GenerateChildren, UpdateChildrenTransformations and
 * RemoveInvalidChildren in that order. PrepareRegeneration runs first and caches the old children,
 * and AfterRegeneration copies their enabled and visible flags onto the new ones by index.
 * Subclasses supply CreateTransformation, which turns an angle and a radius into a placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using PropertyDefinitions = LorsaRa.Common.PropertyDefinitions;
using SI = LorsaRa.Common.Qualities.SI;

namespace LorsaRa.Modelling.Scene.Nodes.Factories
{
	public abstract class CircularNodeFactory<V> : SceneNodeFactory<V>
		where V : struct, IVector<V, Double>
	{
		#region Static Constructors

		/// <summary>
		/// Registers the five editable properties with their display resources. WidthCount gets its
		/// own group; WidthStep, InnerPadding and AngleStep share the step group and carry SI
		/// qualities (meters or radians); ItemRotation goes in the general factory group.
		/// </summary>
		static CircularNodeFactory()
		{
			IProperty property;

			var countGroup = new ResourceValue<String>("Group_GridNodeFactoryCountProperties");
			var widthStepGroup = new ResourceValue<String>("Group_GridNodeFactoryStepProperties");
			var group = new ResourceValue<String>("Group_GridNodeFactoryProperties");

			property = WidthCountProperty =
				PropertyDefinitions.Helper.PropertyOf<CircularNodeFactory<V>>(nameof(WidthCount), true, false,
				                                                              new ResourceValue<String>(
					                                                              "CircularNodeFactory_WidthCount"), null);

			Metadata.Group.SetValue(property.Metadata, countGroup);

			property = WidthStepProperty =
				PropertyDefinitions.Helper.PropertyOf<CircularNodeFactory<V>>(nameof(WidthStep), true, false,
				                                                              new ResourceValue<String>(
					                                                              "CircularNodeFactory_WidthStep"), null);

			Metadata.Group.SetValue(property.Metadata, widthStepGroup);
			Metadata.Quality[property.Metadata] = SI.Base.Meter;

			property = InnerPaddingProperty =
				PropertyDefinitions.Helper.PropertyOf<CircularNodeFactory<V>>(nameof(InnerPadding), true, false,
				                                                              new ResourceValue<String>("InnerPadding"), null);

			Metadata.Group.SetValue(property.Metadata, widthStepGroup);
			Metadata.Quality[property.Metadata] = SI.Base.Meter;

			property = AngleStepProperty =
				PropertyDefinitions.Helper.PropertyOf<CircularNodeFactory<V>>(nameof(AngleStep), true, false,
				                                                              new ResourceValue<String>(
					                                                              "CircularNodeFactory_AngleStep"), null);

			Metadata.Group.SetValue(property.Metadata, widthStepGroup);
			Metadata.Quality[property.Metadata] = SI.Derived.Radian;

			property = ItemRotationProperty =
				PropertyDefinitions.Helper.PropertyOf<CircularNodeFactory<V>>(nameof(ItemRotation), true, false,
				                                                              new ResourceValue<String>("Rotation"), null);

			Metadata.Group.SetValue(property.Metadata, group);
		}

		#endregion

		#region Public Static Fields

		public static readonly IProperty ItemRotationProperty;
		public static readonly IProperty WidthCountProperty;
		public static readonly IProperty WidthStepProperty;
		public static readonly IProperty AngleStepProperty;
		public static readonly IProperty InnerPaddingProperty;

		#endregion

		#region Private fields

		ITransformation<V, Double> _itemRotation;
		Int32 _widthCount;
		Double _innerPadding;
		Double _widthStep;
		Double _angleStep;

		#endregion

		#region Constructors

		/// <summary>
		/// The defaults give two rings one unit apart, starting half a unit from the centre, with
		/// an item every 15 degrees. AngleStep is kept in radians.
		/// </summary>
		protected CircularNodeFactory()
		{
			_widthCount = 2;
			_widthStep = 1.0;
			_innerPadding = 0.5;
			_angleStep = AngleHelper.DegreeToRadian(15);
		}

		#endregion

		#region Public Properties

		public Int32 WidthCount
		{
			get => _widthCount;
			set
			{
				// Zero rings are allowed; with WidthCount zero the layout loops add and place
				// nothing.
				ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterEquals, nameof(WidthCount));
				SetValue(nameof(WidthCount), value != _widthCount, value, ref _widthCount);
			}
		}

		public Double WidthStep
		{
			get => _widthStep;
			set
			{
				// Ring spacing must be strictly positive.
				ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.Greater, nameof(WidthStep));
				SetValue(nameof(WidthStep), value != _widthStep, value, ref _widthStep);
			}
		}

		public Double InnerPadding
		{
			get => _innerPadding;
			set => SetValue(nameof(InnerPadding), _innerPadding != value, value, ref _innerPadding, true);
		}

		public Double AngleStep
		{
			get => _angleStep;
			set
			{
				// Must be positive because the ring layout divides 2π by it.
				ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.Greater, nameof(AngleStep));
				SetValue(nameof(AngleStep), value != _angleStep, value, ref _angleStep);
			}
		}

		public ITransformation<V, Double> ItemRotation
		{
			get => _itemRotation;
			set => SetValue(nameof(ItemRotation), value, ref _itemRotation);
		}

		#endregion
		
		#region IPropertySource Implementation

		/// <summary>
		/// Appends this factory's five properties to those of the base.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties
			=> base.AvailableProperties.Concat(WidthCountProperty, WidthStepProperty, InnerPaddingProperty,
			                                          AngleStepProperty, ItemRotationProperty);

		#endregion

		#region ISerializable Implementation

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(WidthCount, nameof(WidthCount));
			data.AddValueType(WidthStep, nameof(WidthStep));
			data.AddValueType(AngleStep, nameof(AngleStep));
			data.AddValueType(InnerPadding, nameof(InnerPadding));
			data.Add(_itemRotation, nameof(ItemRotation), SerializationType.ReferenceType);
		}

		#endregion

		#region Public Methods

		public abstract ITransformation<V, Double> CreateTransformation(Double angle, Double radius);

		#endregion

		#region Explode

		/// <summary>
		/// Dissolves the factory by moving its children under the factory's parent as ordinary
		/// nodes and then removing the factory itself. Without a parent nothing happens.
		/// </summary>
		public void Explode()
		{
			var parent = Parent;

			if (parent == null)
				return;

			// Iterates over a copy so the loop does not depend on Children staying unchanged while
			// nodes are moved.
			foreach (var sceneNode in Children.ToArray())
			{
				// The transformation is recomputed with respect to the parent before re-attaching.
				// The generated flag is then cleared on the node and its descendants.
				sceneNode.Transformation = Helper.Transformation(sceneNode, Parent);
				Helper.SetIsGeneratedRecursively(sceneNode, false);
				parent.Children.Add(sceneNode);
			}

			parent.Children.Remove(this);
		}

		/// <summary>
		/// When true, AfterRegeneration skips copying IsEnabled and IsVisible from the previous
		/// children.
		/// </summary>
		public Boolean ForgetPropertiesOnRegeneration { get; set; }

		#endregion

		#region Protected members

		/// <summary>
		/// Snapshots the current children before the base regeneration runs so AfterRegeneration
		/// can transfer their flags.
		/// </summary>
		protected override Boolean PrepareRegeneration()
		{
			_childrenCache.Clear();
			_childrenCache.AddRange(Children);

			return base.PrepareRegeneration();
		}

		protected override void DoOnPropertyChanged(String propertyName, Object newValue = null, Object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// Layout properties change the number or position of items, so the whole set is
			// regenerated. ItemRotation only changes orientation, so the existing children are
			// adjusted in place.
			if (propertyName == nameof(WidthCount) || propertyName == nameof(WidthStep) || propertyName == nameof(AngleStep) ||
			    propertyName == nameof(InnerPadding))
				Regenerate();
			else if (propertyName == nameof(ItemRotation))
				RotateItems(oldValue as ITransformation<V, Double>, newValue as ITransformation<V, Double>);
		}

		/// <summary>
		/// The order matters because transformations are assigned by index to the children
		/// GenerateChildren has just added. RemoveInvalidChildren is empty here and lets subclasses
		/// prune afterwards.
		/// </summary>
		protected override void DoRegenerate()
		{
			GenerateChildren();
			UpdateChildrenTransformations();
			RemoveInvalidChildren();
		}

		protected virtual void RemoveInvalidChildren()
		{
		}

		protected virtual void GenerateChildren()
		{
			var capacity = 0;

			// Each ring holds ceil(2π / AngleStep) items. With non-zero padding every ring is
			// full; with zero padding the innermost ring has radius zero and collapses to one
			// centre item. For example, 24 items per ring and WidthCount 2 give 48 children with
			// padding, or 1*24+1 = 25 without. This count must agree with the loop in
			// UpdateChildrenTransformations.
			if (InnerPadding != 0.0)
			{
				capacity = WidthCount * (Int32) System.Math.Ceiling(2.0 * System.Math.PI / AngleStep);
			}
			else
			{
				capacity = (WidthCount - 1) * (Int32) System.Math.Ceiling(2.0 * System.Math.PI / AngleStep) + 1;
			}

			var context = new SceneNodeCloningContext(false, false);

			Children.TryEnsureCapacity(capacity);

			for (var i = 0; i < capacity; i++)
				Children.Add(CloneTemplate(context));
		}

		/// <summary>
		/// Walks rings outward from radius InnerPadding, adding WidthStep per ring, and consumes
		/// children in order through ichild. For example, padding 0.5, step 1 and WidthCount 2
		/// place rings at radii 0.5 and 1.5.
		/// </summary>
		protected virtual void UpdateChildrenTransformations()
		{
			var iradius = InnerPadding;
			var iangle = 0.0;
			var ichild = 0;
			var itemAngleCount = (Int32) System.Math.Ceiling(2.0 * System.Math.PI / AngleStep);

			for (var i = 0; i < WidthCount; i++)
			{
				iangle = 0.0;

				// Uses the same condition as the zero-padding branch in GenerateChildren, so the
				// centre ring holds only Children[0].
				if (i == 0 && iradius == 0.0)
				{
					Children[0].Transformation = ItemRotation.AppendIfNotNull(CreateTransformation(iangle, iradius));
					ichild++;
				}
				else
				{
					// Angles run 0, AngleStep, … up to (itemAngleCount−1)·AngleStep. Because of
					// the rounding up, the last gap differs from AngleStep when 2π is not a
					// multiple of it.
					for (var j = 0; j < itemAngleCount; j++)
					{
						Children[ichild].Transformation = ItemRotation.AppendIfNotNull(CreateTransformation(iangle, iradius));
						iangle += AngleStep;
						ichild++;
					}
				}

				iradius += _widthStep;
			}
		}

		protected override Object DoClone(Object context)
		{
			var factory = base.DoClone(context) as CircularNodeFactory<V>;

			// Gives the clone its own cache list so the clone and the original do not share cached
			// children during regeneration.
			factory._childrenCache = new List<ISceneNode<V>>();

			return factory;
		}

		#endregion

		#region Private Members

		List<ISceneNode<V>> _childrenCache = new List<ISceneNode<V>>();

		#endregion

		/// <summary>
		/// Flags carry over only when the regenerated child count equals the cached count, pairing
		/// old and new children by index. A count change, for example after altering WidthCount,
		/// drops them. The cache is cleared either way.
		/// </summary>
		protected override void AfterRegeneration()
		{
			base.AfterRegeneration();

			if (!ForgetPropertiesOnRegeneration && _childrenCache.Count == Children.Count)
				for (var i = 0; i < _childrenCache.Count; i++)
				{
					var childFrom = _childrenCache[i];
					var childTo = Children[i];

					childTo.IsEnabled = childFrom.IsEnabled;
					childTo.IsVisible = childFrom.IsVisible;
				}

			_childrenCache.Clear();
		}

		/// <summary>
		/// Re-orients existing children without regenerating them. If there was a previous
		/// rotation, its inverse is applied to each child first, and then the current ItemRotation
		/// is added via AppendIfNotNull. Without a previous rotation, only the current one is
		/// added.
		/// </summary>
		void RotateItems(ITransformation<V, Double> oldRotation, ITransformation<V, Double> newRotation)
		{
			if (oldRotation != null)
			{
				var oldInvert = oldRotation.Inverse;

				foreach (var child in Children)
					child.Transformation = ItemRotation.AppendIfNotNull(oldInvert.Append(child.Transformation));
			}
			else
			{
				foreach (var child in Children)
					child.Transformation = ItemRotation.AppendIfNotNull(child.Transformation);
			}
		}

		#region Nested type: Activator

		public new abstract class Activator : SceneNodeFactory<V>.Activator
		{
			#region ActivatorBase Overrides

			/// <summary>
			/// Restores the serialized values straight into the fields, bypassing the property
			/// setters, so no range validation runs and no Regenerate is triggered. The names must
			/// match those written by Serialize.
			/// </summary>
			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);

				var factory = (item as CircularNodeFactory<V>);

				factory._widthCount = (Int32) data.GetPropertyValue(nameof(WidthCount));
				factory._widthStep = (Double) data.GetPropertyValue(nameof(WidthStep));
				factory._angleStep = (Double) data.GetPropertyValue(nameof(AngleStep));
				factory._innerPadding = (Double) data.GetPropertyValue(nameof(InnerPadding));
				factory._itemRotation = (ITransformation<V, Double>) data.GetPropertyValue(nameof(ItemRotation));
			}

			#endregion
		}

		#endregion
	}
}
