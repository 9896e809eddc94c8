/*
 * Pairs a spline with the scalar value it stands for in a spline set, plus an optional tag used
 * for display. Items compare and sort by value. The change notices from the setters let
 * SplineSetItems reorder when a value changes.
 */
namespace LorsaRa.Math.Functions.Interpolations
{
	using LorsaRa.Common;
	using LorsaRa.Common.Events;
	using LorsaRa.Common.XML;
	using System;

	public class SplineSetItem : NotifyPropertyChange, IComparable<SplineSetItem>, ISerializable
	{
		private SplineInterpolation _spline;
		private double _value;
		private object _tag;

		/// <summary>
		/// Unlike the Spline setter, the constructor neither checks nor prepares the spline.
		/// </summary>
		public SplineSetItem(SplineInterpolation spline, double value, object tag = null)
		{
			this._spline = spline;
			this._value = value;
			this._tag = tag;
		}

		public SplineInterpolation Spline
		{
			get
			{
				return this._spline;
			}

			set
			{
				if(value == null)
				{
					throw new ArgumentNullException(nameof(this.Spline));
				}

				if(this._spline == value)
				{
					return;
				}

				// A new spline is prepared before it is stored.
				value.Prepare();
				this._spline = value;
				this.OnPropertyChanged(nameof(this.Spline));
			}
		}

		public double Value
		{
			get
			{
				return this._value;
			}

			set
			{
				if(this._value == value)
				{
					return;
				}

				this._value = value;
				this.OnPropertyChanged(nameof(this.Value));
			}
		}

		public object Tag
		{
			get
			{
				return this._tag;
			}

			set
			{
				if(this._tag == value)
				{
					return;
				}

				this._tag = value;
				this.OnPropertyChanged(nameof(this.Tag));
			}
		}

		public override string ToString()
		{
			string result;

			// A tag with a name shows as that name, with its description on a second line when
			// present; otherwise the value is shown.
			if (this.Tag is INameDescription)
			{
				INameDescription nameDescription = this.Tag as INameDescription;
				result = nameDescription.Name;

				if (nameDescription.Description != null)
				{
					result += "\n" + nameDescription.Description;
				}
			}
			else
			{
				result = this.Value.ToString();
			}

			return result;
		}

		#region IComparable<SplineSetItem> members

		public int CompareTo(SplineSetItem other)
		{
			if (other == null)
			{
				// Null sorts before every item.
				return 1;
			}

			return this.Value.CompareTo(other.Value);
		}

		#endregion

		#region ISerializable members

		public void Serialize(ISerializationData data)
		{
			data.AddReferenceType(this._spline, nameof(this.Spline));
			data.Add(this._tag, nameof(this.Tag));
			data.AddValueType(this._value, nameof(this.Value));
		}

		#endregion

		protected override object DoClone(object context)
		{
			SplineSetItem result = base.DoClone(context) as SplineSetItem;
			// Tag and spline are cloned rather than shared with the original.
			result._tag = this.Tag.CloneOrDefault();
			result._spline = this._spline?.Clone() as SplineInterpolation;
			return result;
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties
			{
				get
				{
					return false;
				}
			}

			public object CreateObject(IDeserializationData data)
			{
				// Built in one step from all three stored properties; filling an existing item is
				// not supported, as CanFillProperties reports.
				return new SplineSetItem((SplineInterpolation)data.GetPropertyValue(nameof(Spline)), (double)data.GetPropertyValue(nameof(Value)), data.GetPropertyValue(nameof(Tag)));
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				throw new NotSupportedException();
			}
		}
	}
}
