/*
 * Holds the shared settings for factories that place template copies around an ellipse: arc angles
 * and step in radians, width and height in meters, and an optional per-copy rotation. Each setter
 * goes through SetValue, and DoOnPropertyChanged turns a change to any of these settings into a
 * full Regenerate. DoRegenerate itself is left to each dimension's subclass. Serialize writes the
 * same names that the nested Activator reads back into the fields on load.
 */
using System;
using System.Collections.Generic;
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
	/// <summary>
	/// Factory that places template copies along an ellipse arc from StartAngle to EndAngle, every
	/// Step radians, with the size set by Width and Height.
	/// </summary>
	public abstract class EllipseBorderNodeFactory<V> : SceneNodeFactory<V>
		where V : struct, IVector<V, Double>
	{
		#region Static Constructors

		/// <summary>
		/// Runs once for each closed V. It registers the six property descriptors and tags every
		/// one except ItemRotation with a unit: radians for Step and the two angles, meters for
		/// Width and Height.
		/// </summary>
		static EllipseBorderNodeFactory()
		{
			IProperty property;

			property = StepProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(Step), true, false,
				                                                                   new ResourceValue<String>("Step"), null);

			Metadata.Quality[property.Metadata] = SI.Derived.Radian;

			property = StartAngleProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(StartAngle), true, false,
				                                                                   new ResourceValue<String>("StartAngle"), null);

			Metadata.Quality[property.Metadata] = SI.Derived.Radian;

			property = EndAngleProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(EndAngle), true, false,
				                                                                   new ResourceValue<String>("EndAngle"), null);

			Metadata.Quality[property.Metadata] = SI.Derived.Radian;

			property = WidthProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(Width), true, false,
				                                                                   new ResourceValue<String>("Width"), null);

			Metadata.Quality[property.Metadata] = SI.Base.Meter;

			property = HeightProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(Height), true, false,
				                                                                   new ResourceValue<String>("Height"), null);

			Metadata.Quality[property.Metadata] = SI.Base.Meter;

			property = ItemRotationProperty =
				PropertyDefinitions.Helper.PropertyOf<EllipseBorderNodeFactory<V>>(nameof(ItemRotation), true, false,
				                                                                   new ResourceValue<String>("ItemRotation"), null);
		}
		#endregion

		#region Public static fields

		/// <summary>
		/// Assigned in the static constructor. AvailableProperties exposes them in the order width,
		/// height, start, end, step, rotation.
		/// </summary>
		public static IProperty StepProperty;
		public static IProperty StartAngleProperty;
		public static IProperty EndAngleProperty;

		public static IProperty WidthProperty;
		public static IProperty HeightProperty;
		public static IProperty ItemRotationProperty;

		#endregion

		#region Private members

		/// <summary>
		/// Backing fields for the properties below. The Activator writes them directly, skipping
		/// SetValue and the regeneration it leads to.
		/// </summary>
		Double _step;
		Double _startAngle;
		Double _endAngle;
		Double _width;
		Double _height;
		ITransformation<V, Double> _itemRotation;

		#endregion

		#region Constructors

		protected EllipseBorderNodeFactory()
		{
			// Defaults to a full turn, with width and height starting at zero.
			_endAngle = 2.0 * System.Math.PI;
			// DegreeToRadian(10) is about 0.1745 rad, so a full turn holds 36 steps. The 3D
			// subclass stops at the wrap back to the start, giving 36 copies once both sizes are
			// positive.
			_step = AngleHelper.DegreeToRadian(10);
		}

		#endregion

		public Double Step
		{
			get => _step;
			set
			{
				// Zero is accepted here, unlike the angle step of the circular factory, so the
				// subclass that uses Step has to handle a zero step.
				ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterEquals, nameof(Step));
				SetValue(nameof(Step), value != _step, value, ref _step);
			}
		}

		public Double StartAngle
		{
			get => _startAngle;
			// There is no range check, so any angle, negative or beyond a full turn, is stored.
			// The 3D subclass skips generation when StartAngle exceeds EndAngle.
			set => SetValue(nameof(StartAngle), _startAngle != value, value, ref _startAngle, true);
		}

		public Double EndAngle
		{
			get => _endAngle;
			set => SetValue(nameof(EndAngle), _endAngle != value, value, ref _endAngle, true);
		}

		public Double Width
		{
			get => _width;
			set => SetValue(nameof(Width), _width != value, value, ref _width, true);
		}

		public Double Height
		{
			get => _height;
			set => SetValue(nameof(Height), _height != value, value, ref _height, true);
		}

		public ITransformation<V, Double> ItemRotation
		{
			get => _itemRotation;
			set => SetValue(nameof(ItemRotation), value, ref _itemRotation);
		}

		public override IEnumerable<IProperty> AvailableProperties
			=> base.AvailableProperties.Concat(
				WidthProperty, HeightProperty, StartAngleProperty, EndAngleProperty, StepProperty, ItemRotationProperty);

		#region ISerializable Implementation

		/// <summary>
		/// Writes the five doubles as value types and the rotation by reference, under the same
		/// names the Activator reads. Renaming a property changes the stored key, and data written
		/// under the old name no longer loads into it.
		/// </summary>
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(Step, nameof(Step));
			data.AddValueType(StartAngle, nameof(StartAngle));
			data.AddValueType(EndAngle, nameof(EndAngle));
			data.AddValueType(Width, nameof(Width));
			data.AddValueType(Height, nameof(Height));

			data.Add(_itemRotation, nameof(ItemRotation), SerializationType.ReferenceType);
		}

		#endregion

		protected override void DoOnPropertyChanged(
			String propertyName, Object newValue = null, Object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// Unlike the circular factory, a rotation change here rebuilds every child as well.
			if (propertyName == nameof(Step) || propertyName == nameof(StartAngle) || propertyName == nameof(EndAngle) ||
			    propertyName == nameof(Width) || propertyName == nameof(Height) || propertyName == nameof(ItemRotation))
				Regenerate();
		}

		#region Nested type: Activator

		public new abstract class Activator : SceneNodeFactory<V>.Activator
		{
			#region ActivatorBase Overrides

			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);

				// item must be an EllipseBorderNodeFactory<V>. Any other object makes factory
				// null, and the field writes below throw.
				var factory = item as EllipseBorderNodeFactory<V>;

				// Missing values fall back to zero, so a file without EndAngle loads as an empty
				// arc, not as the constructor's full turn. A file without ItemRotation loads with
				// no rotation.
				factory._startAngle = data.GetPropertyValue(nameof(StartAngle), 0.0);
				factory._endAngle = data.GetPropertyValue(nameof(EndAngle), 0.0);
				factory._width = data.GetPropertyValue(nameof(Width), 0.0);
				factory._height = data.GetPropertyValue(nameof(Height), 0.0);
				// Step is loaded without the setter's non-negative check, so a stored negative
				// value reaches the field as it is.
				factory._step = data.GetPropertyValue(nameof(Step), 0.0);
				// This is a direct cast, so a stored object that is not an ITransformation<V,
				// Double> throws InvalidCastException rather than becoming null.
				factory._itemRotation = (ITransformation<V, Double>) data.GetPropertyValue(nameof(ItemRotation));
			}

			#endregion
		}

		#endregion
	}
}
