using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.Materials
{

	/// <summary>
	/// The material of a drawable curve.
	/// </summary>
	/// <typeparam name="V">The type of vector.</typeparam>
	public class CurveMaterial<V> : IMaterial<V> where V : struct, IVector<V, double>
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
			public virtual object CreateObject(IDeserializationData data) {
				// Fill and mesh parameters default to null, and the constructor throws on null, so
				// a saved material must contain both; a missing style stays null and counts as
				// solid.
				return new CurveMaterial<V>(
					data.GetPropertyValue<double>("Thickness"),
					data.GetPropertyValue("Fill", (IBrush)null), 
					data.GetPropertyValue("Style", (CurveDashStyle)null), 
					data.GetPropertyValue("MeshParameters", (ICurveMeshParameters<V>)null));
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
		/// Get the property that represents the thickness.
		/// </summary>
		public static readonly IProperty ThicknessProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>(
				nameof(Thickness),
				true, false, new ResourceValue<string>("CurveThickness"));

		/// <summary>
		/// Get the property that represents the fill.
		/// </summary>
		public static readonly IProperty FillProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>(
				nameof(Fill),
				true, false, new ResourceValue<string>("Fill"));

		/// <summary>
		/// Get the property that represents the style.
		/// </summary>
		public static readonly IProperty StyleProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>(
				nameof(Style),
				true, false, new ResourceValue<string>("Property_DashStyle_DisplayName"));

		#endregion

		/// <summary>
		/// The default of 1 only applies to the private constructor; the public one always
		/// overwrites it.
		/// </summary>
		private double _thickness = 1d;
		private IBrush _fill;
		private ICurveMeshParameters<V> _meshParameters;
		private CurveDashStyle _style;



		#region Constructors

		/// <summary>
		/// Create a new 2D curve material.
		/// </summary>
		/// <param name="thickness">The thickness of the drawn curve.</param>
		/// <param name="fill">The fill of the drawn curve.</param>
		/// <param name="meshParameters">The mesh parameters of the drawn curve.</param>
		/// <param name="style">The dash style.</param>
		public CurveMaterial(double thickness, IBrush fill, CurveDashStyle style, ICurveMeshParameters<V> meshParameters) {
			// Fill and mesh parameters are required because Equals and GetHashCode use them
			// without null checks; a null style is allowed.
			fill.ValidateNonNullArgument(nameof(fill));
			meshParameters.ValidateNonNullArgument(nameof(meshParameters));
			_thickness = thickness;
			_fill = fill;
			_style = style;
			_meshParameters = meshParameters;
		}

		protected CurveMaterial() { }

		#endregion



		/// <summary>
		/// Get the thickness of the drawn curve.
		/// </summary>
		public double Thickness => _thickness;

		/// <summary>
		/// Get the fill of the drawn curve.
		/// </summary>
		public IBrush Fill => _fill;

		/// <summary>
		/// Get the style of the curve.
		/// </summary>
		public CurveDashStyle Style => _style;

		/// <summary>
		/// Gets the mesh parameters of the drawn curve.
		/// </summary>
		public ICurveMeshParameters<V> MeshParameters => _meshParameters;

		/// <summary>
		/// Get all available properties of this material.
		/// </summary>
		public IEnumerable<IProperty> AvailableProperties {
			get {
				yield return ThicknessProperty;
				yield return FillProperty;
				yield return StyleProperty;
			}
		}



		#region ISerializable Support

		/// <summary>
		/// Serializes an object into a <see cref="ISerializationData"/>.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public void Serialize(ISerializationData data) {
			data.AddValueType(_thickness, nameof(Thickness));
			data.Add(_fill, nameof(Fill));
			// Style is the only member written as a reference type, since it may be null.
			data.AddReferenceType(_style, nameof(Style));
			data.Add(_meshParameters, nameof(MeshParameters));
		}

		#endregion
		
		/// <summary>
		/// Clone this curve material with a new <see cref="Fill" />.
		/// </summary>
		/// <param name="fill">The fill of the drawn curve.</param>
		public CurveMaterial<V> CloneWithChange(IBrush fill) {
			// Passing null fill makes the constructor throw here, unlike the overloads below which
			// keep the current fill.
			return new CurveMaterial<V>(Thickness, fill, Style, MeshParameters);
		}

		/// <summary>
		/// Clone this curve material with the specified change.
		/// </summary>
		/// <param name="thickness">The thickness of the drawn curve. Skip with a negative value.</param>
		/// <param name="fill">The fill of the drawn curve.</param>
		public CurveMaterial<V> CloneWithChange(double thickness, IBrush fill = null) {
			// A negative thickness keeps the current one, so zero is a valid new thickness.
			if (thickness < 0) thickness = Thickness;
			return new CurveMaterial<V>(thickness, fill ?? Fill, Style, MeshParameters);
		}

		/// <summary>
		/// Clone this curve material with the specified change.
		/// </summary>
		/// <param name="style">The style of the curve.</param>
		/// <param name="thickness">The thickness of the drawn curve. Skip with a negative value.</param>
		/// <param name="fill">The fill of the drawn curve.</param>
		public CurveMaterial<V> CloneWithChange(CurveDashStyle style, double thickness = -1d, IBrush fill = null) {
			if (thickness < 0d) thickness = Thickness;
			return new CurveMaterial<V>(thickness, fill ?? Fill, style, MeshParameters);
		}


		/// <summary>
		/// Return a hash code for this curve material.
		/// </summary>
		public override int GetHashCode() {
			// + binds tighter than ^, so the style is added to the thickness hash before the XOR.
			if(_style != null) { return _fill.GetHashCode() ^ _meshParameters.GetHashCode() ^ _thickness.GetHashCode() + _style.GetHashCode(); }
			return _fill.GetHashCode() ^ _meshParameters.GetHashCode() ^ _thickness.GetHashCode();
		}

		/// <summary>
		/// Check if two curve materials are equal.
		/// </summary>
		/// <param name="x">The first object.</param>
		/// <param name="y">The second object.</param>
		public static bool Equals(CurveMaterial<V> x, CurveMaterial<V> y) {
			if (ReferenceEquals(x, y)) return true;
			if (x == null || y == null) return false;
			if (x.Thickness != y.Thickness) return false;
			if (!x.Fill.Equals(y.Fill)) return false;
			// A null style and the solid style compare equal.
			if (!(x.Style ?? CurveDashStyles.Solid).Equals(y.Style ?? CurveDashStyles.Solid)) return false;
			if (!x.MeshParameters.Equals(y.MeshParameters)) return false;
			return true;
		}

		/// <summary>
		/// Return this curve material, as it is immutable.
		/// </summary>
		public object Clone() {
			return this;
		}
	}

}
