/*
 * Abstract base for brushes that holds an opacity and a depth-test flag, both set at construction
 * and exposed read-only. Serialize writes them under "Opacity" and "EnableDepthTest". The nested
 * Activator works in two steps: a subclass's CreateObject returns a bare instance, then
 * FillProperties writes the private fields directly. Subclasses extend both Serialize and
 * FillProperties by calling the base first.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Materials
{

	public abstract class Brush : IBrush, ISerializable, IHaveAvailableProperties
	{
		public static readonly IProperty OpacityProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Brush>("Opacity", false, false, new ResourceValue<string>("Opacity"));

		private double _opacity;
		private bool _enableDepthTest;

		/// <summary>
		/// Defaults are fully opaque and depth test on.
		/// </summary>
		public Brush()
		{
			_opacity = 1;
			_enableDepthTest = true;
		}

		public Brush(double opacity, bool enableDepthTest)
		{
			// The range is inclusive, so 0 and 1 are accepted and 1.5 throws; the parameterless
			// constructor skips this check.
			if (opacity < 0 || opacity > 1)
				throw new ArgumentException($"Invalid opacity value: {opacity}.");
			_opacity = opacity;
			_enableDepthTest = enableDepthTest;
		}

		public double Opacity => _opacity;
		public bool EnableDepthTest => _enableDepthTest;

		public virtual IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return OpacityProperty;
			}
		}

		public virtual void Serialize(ISerializationData data)
		{
			data.AddValueType(Opacity, "Opacity");
			data.AddValueType(EnableDepthTest, "EnableDepthTest");
		}

		public abstract class Activator : IObjectActivator
		{
			public abstract object CreateObject(IDeserializationData data);

			public bool CanFillProperties { get => true; }

			/// <summary>
			/// "Opacity" is cast with no default, while "EnableDepthTest" falls back to true when
			/// it is absent.
			/// </summary>
			public virtual void FillProperties(IDeserializationData data, object item)
			{
				(item as Brush)._opacity = (double)data.GetPropertyValue("Opacity");
				(item as Brush)._enableDepthTest = data.GetPropertyValue<bool>("EnableDepthTest", true);
			}
		}
	}
}
