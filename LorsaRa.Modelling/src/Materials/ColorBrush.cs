/*
 * Solid-colour brush that adds a non-null IColor to the base opacity and depth flag. It serializes
 * the colour under "Color" after the base values. Its Activator builds an empty instance, then
 * fills the base fields and the colour. Equality and hashing use the same three values: depth
 * flag, opacity and colour.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Materials
{

	public sealed class ColorBrush : Brush
	{
		public static readonly IProperty ColorProperty =
			LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ColorBrush>("Color", false, false, new ResourceValue<string>("Color"));

		private IColor _color;

		/// <summary>
		/// Called by the nested Activator; _color stays null until FillProperties sets it.
		/// </summary>
		private ColorBrush()
		{
		}

		/// <summary>
		/// Takes the base defaults: opacity 1, depth test on.
		/// </summary>
		public ColorBrush(IColor color)
		{
			ValidationHelper.ValidateNonNullArgument(color, "Color");
			_color = color;
		}

		public ColorBrush(IColor color, double opacity, bool enableDepthTest = true) :
			base(opacity, enableDepthTest)
		{
			ValidationHelper.ValidateNonNullArgument(color, "Color");
			_color = color;
		}

		public IColor Color => _color;

		/// <summary>
		/// Concat puts the base entries first, so the order is OpacityProperty, then ColorProperty.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(new[]
		{
			ColorProperty,
		});

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(_color, "Color", SerializationType.Unknown);
		}

		public class Activator : Brush.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new ColorBrush();
			}

			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);
				(item as ColorBrush)._color = data.GetPropertyValue("Color") as IColor;
			}
		}

		public override int GetHashCode()
		{
			// XOR of the three hashes; brushes that are equal by Equals share all three values and
			// so share a hash.
			return EnableDepthTest.GetHashCode() ^ Opacity.GetHashCode() ^ Color.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var cb = obj as ColorBrush;
			// Opacity is compared with exact double equality, so 0.3 and 0.30000000000000004
			// differ.
			return cb != null && EnableDepthTest == cb.EnableDepthTest && Opacity == cb.Opacity && Color.Equals(cb.Color);
		}
	}
}
