using System;

using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A singular condition for an item of type T that defines the True/False (and Unknown) state
	/// is the conditin is satisfied when checking an item.
	/// </summary>
	/// <typeparam name="T">The type of the item that gets checked with this condition.</typeparam>
	public abstract class Condition<T> : NotifyPropertyChange, ICondition<T>
	{
		/// <summary>
		/// Null when built with the parameterless constructor until the activator fills it.
		/// </summary>
		private string _name;
		/// <summary>
		/// Determines if the condition is satisfied with the given item.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>True is the condition is satisfied, false if not.</returns>
		public abstract bool IsSatisfied(T item);

		/// <summary>
		/// Determines if this condition is always satisfied.
		/// </summary>
		/// <returns>True if yes, false if not or unknown.</returns>
		public abstract bool IsAlwaysSatisfied();

		#region constructors
		/// <summary>
		/// A parameterles constructor for serialization.
		/// </summary>
		protected Condition()
		{
		}

		/// <summary>
		/// Main condition constructor.
		/// </summary>
		/// <param name="name">The name of the condition.</param>
		protected Condition(string name)
		{
			_name = name;
		}
		#endregion

		/// <summary>
		/// Gets and setes the name.
		/// </summary>
		public string Name
		{
			get => _name;
			set => SetValue(nameof(Name), value != _name, value, ref _name, false);
		}

		/// <summary>
		/// Clears all the recorded values for this condition.
		/// </summary>
		public virtual void Clear()
		{
		}

		/// <summary>
		/// This is here for legacy conditions, to provide binary compatibility.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>True if the object is satisfied.</returns>
		bool ICondition.IsSatisfied(object item)
		{
			// Items of the wrong type, and null items, count as not satisfied instead of throwing.
			if (!(item is T))
			{
				return false;
			}
			return IsSatisfied((T)item);
		}

		/// <summary>
		/// Converts the name to string.
		/// </summary>
		/// <returns>The string of the name.</returns>
		public override string ToString()
		{
			// May return null when no name was set.
			return Name;
		}

		/// <summary>
		/// Writes the object contents to the XML.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public virtual void Serialize(ISerializationData data)
		{
			data.AddReferenceType(_name, "Name");
		}

		#region nested types
		/// <summary>
		/// Activator for making new deserialized instances of derived types of <see cref="Condition{T}"/>.
		/// </summary>
		public abstract class Activator : IObjectActivator
		{
			/// <summary>
			/// The object is created first and then FillProperties sets the name, so derived
			/// activators must call the base fill.
			/// </summary>
			public abstract object CreateObject(IDeserializationData data);

			public bool CanFillProperties
			{
				get { return true; }
			}

			/// <summary>
			/// Writes the field directly, so no change notification is raised during restore.
			/// </summary>
			public virtual void FillProperties(IDeserializationData data, object item)
			{
				(item as Condition<T>)._name = (string)data.GetPropertyValue(nameof(Name));
			}
		}
		#endregion
	}
}
