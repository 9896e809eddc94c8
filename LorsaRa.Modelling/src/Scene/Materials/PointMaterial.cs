using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.Materials
{


	/// <summary>
	/// The material of a drawable point.
	/// </summary>
	/// <typeparam name="V">The type of vector.</typeparam>
	public sealed class PointMaterial<V> : IMaterial<V> where V : struct, IVector<V, double>
	{

		/// <summary>
		/// The class that is used for the deserialization of an object.
		/// </summary>
		public class Activator : IObjectActivator
		{

			/// <summary>
			/// Get if this activator can fill properties (fields after the construction).
			/// </summary>
			public bool CanFillProperties => false;

			/// <summary>
			/// Create a new <see cref="object"/> by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			public object CreateObject(IDeserializationData data) {
				// A missing shape becomes Square, but a missing fill makes the constructor throw.
				return new PointMaterial<V>(
					data.GetPropertyValue<double>("Size"),
					data.GetPropertyValue("Shape", Shapes.Square),
					data.GetPropertyValue("Fill", (IBrush)null));
			}

			/// <summary>
			/// Fill all properties (fields after the construction) by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			/// <param name="item">The item to fill.</param>
			public void FillProperties(IDeserializationData data, object item) {
				throw new NotSupportedException();
			}
		}



		#region PropertyDefinitions

		/// <summary>
		/// Get the property that represents the size.
		/// </summary>
		public static readonly IProperty SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PointMaterial<V>>(
				nameof(Size),
				true, false, new ResourceValue<string>("PointSize"));

		/// <summary>
		/// Get the property that represents the fill.
		/// </summary>
		public static readonly IProperty FillProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PointMaterial<V>>(
				nameof(Fill),
				false, false, new ResourceValue<string>("Fill"));

		/// <summary>
		/// Get the property that represents the shape.
		/// </summary>
		public static readonly IProperty ShapeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PointMaterial<V>>(
				nameof(Shape),
				true, false, new ResourceValue<string>("PointShape"));

		#endregion

		#region PointShape Enumeration

		/// <summary>
		/// All possible point shapes.
		/// </summary>
		public enum Shapes : byte
		{

			/// <summary>
			/// A square point.
			/// </summary>
			Square,

			/// <summary>
			/// A round disc point.
			/// </summary>
			Disc,

			/// <summary>
			/// A round circle point.
			/// </summary>
			Circle,

			/// <summary>
			/// A triangle point.
			/// </summary>
			Triangle

		}

		#endregion



		#region Constructors

		/// <summary>
		/// Create a new point material.
		/// </summary>
		/// <param name="size">The size of the point.</param>
		/// <param name="shape">The shape of the point.</param>
		/// <param name="fill">The fill of the point.</param>
		public PointMaterial(double size, Shapes shape, IBrush fill) {
			// Fill must not be null because Equals and GetHashCode call it without checks.
			fill.ValidateNonNullArgument(nameof(fill));
			Size = size;
			Shape = shape;
			Fill = fill;
		}

		#endregion



		/// <summary>
		/// Get the fill of the point.
		/// </summary>
		public IBrush Fill { get; }

		/// <summary>
		/// Get the shape of the point.
		/// </summary>
		public Shapes Shape { get; }

		/// <summary>
		/// Get the size of the point.
		/// </summary>
		public double Size { get; }

		/// <summary>
		/// Get all available properties of this material.
		/// </summary>
		public IEnumerable<IProperty> AvailableProperties {
			get {
				yield return ShapeProperty;
				yield return FillProperty;
				yield return SizeProperty;
			}
		}



		#region ISerializable Support

		/// <summary>
		/// Serializes an object into a <see cref="ISerializationData"/>.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public void Serialize(ISerializationData data) {
			data.AddValueType(Shape, "Shape");
			data.AddValueType(Size, "Size");
			data.Add(Fill, "Fill");
		}

		#endregion



		/// <summary>
		/// Return this point material, as it is immutable.
		/// </summary>
		public object Clone() {
			// The same instance is shared because all properties are read-only.
			return this;
		}

		/// <summary>
		/// Clone this point material with a new <see cref="Size" />.
		/// </summary>
		/// <param name="size">The size of the drawn point.</param>
		public PointMaterial<V> CloneWithChange(double size) {
			return new PointMaterial<V>(size, Shape, Fill);
		}

		/// <summary>
		/// Clone this point material with a new <see cref="Fill" />.
		/// </summary>
		/// <param name="fill">The fill of the drawn point.</param>
		public PointMaterial<V> CloneWithChange(IBrush fill) {
			return new PointMaterial<V>(Size, Shape, fill);
		}


		/// <summary>
		/// Return a hash code for this point material.
		/// </summary>
		public override int GetHashCode() {
			return Fill.GetHashCode() ^ Shape.GetHashCode() ^ Size.GetHashCode();
		}

		/// <summary>
		/// Check if two point materials are equal.
		/// </summary>
		/// <param name="x">The first object.</param>
		/// <param name="y">The second object.</param>
		public static bool Equals(PointMaterial<V> x, PointMaterial<V> y) {
			// Two nulls are equal; one null and one instance are not.
			if (x != null && y != null) return (x.Shape == y.Shape && x.Size == y.Size && x.Fill.Equals(y.Fill));
			return ((x == null) == (y == null));
		}
	}

}
