using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Modelling.Scene.Materials
{

	/// <summary>
	/// The material of a drawable element.
	/// </summary>
	/// <typeparam name="V">The vector type of the points in the geometry.</typeparam>
	public abstract class Material<V> : NotifyPropertyChange, IMaterial<V> where V : struct, IVector<V, double>
	{

		/// <summary>
		/// The class that is used for the deserialization of an object.
		/// </summary>
		public abstract class Activator : IObjectActivator
		{

			/// <summary>
			/// Create a new <see cref="object"/> by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			public abstract object CreateObject(IDeserializationData data);

			/// <summary>
			/// Get if this activator can fill properties (fields after the construction).
			/// </summary>
			public bool CanFillProperties => true;

			/// <summary>
			/// Fill all properties (fields after the construction) by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			/// <param name="item">The item to fill.</param>
			public virtual void FillProperties(IDeserializationData data, object item) { }
		}



		/// <summary>
		/// Get all available properties of this material.
		/// </summary>
		public abstract System.Collections.Generic.IEnumerable<IProperty> AvailableProperties { get; }



		#region ISerializable Support

		/// <summary>
		/// Serializes an object into a <see cref="ISerializationData"/>.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public abstract void Serialize(ISerializationData data);

		#endregion

	}

}
