/*
 * Holds an X interval, a Y interval and an arbitrary tag, tests 2D points against the two
 * intervals, and exposes the three values as property descriptors. The static constructor builds
 * the descriptors once, and AvailableProperties yields them in the order X, Y, Tag. Serialize
 * writes the fields under the names that the nested Activator reads back. Deserialization and
 * DoClone assign the fields directly, skipping the setters, and then call RegisterSubChange on
 * each value themselves.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LorsaRa.Math.Functions.Interpolations
{
	public class XYRangeBase : NotifyPropertyChange, IHaveAvailableProperties, LorsaRa.Common.XML.ISerializable
	{
		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => true;

			public virtual object CreateObject(IDeserializationData data)
			{
				return new XYRangeBase();
			}

			/// <summary>
			/// Runs after CreateObject has made an empty instance. Values are looked up by the
			/// names Serialize writes, so the two must change together.
			/// </summary>
			public virtual void FillProperties(IDeserializationData data, object item)
			{
				var result = item as XYRangeBase;
				result._tag = data.GetPropertyValue("Tag");
				result._xRange = (IInterval<double>)data.GetPropertyValue("XRange");
				result._yRange = (IInterval<double>)data.GetPropertyValue("YRange");
				result.RegisterSubChange(true, result._tag, "Tag");
				result.RegisterSubChange(true, result._xRange, "XRange");
				result.RegisterSubChange(true, result._yRange, "YRange");
			}
		}

		public static readonly IProperty XRangeProperty;
		public static readonly IProperty YRangeProperty;
		public static readonly IProperty TagProperty;

		/// <summary>
		/// X and Y get display names made from the Containment resource plus a suffix, while Tag
		/// gets none; all three have their read-only flags cleared.
		/// </summary>
		static XYRangeBase()
		{
			IProperty property = Common.PropertyDefinitions.Helper.PropertyOf<XYRangeBase>("XRange", true, false, null);
			XRangeProperty = property;
			Metadata.Name[property.Metadata] = Common.Collections.ResourceValue<string>.GetValue("Containment") + " - X";
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;

			property = Common.PropertyDefinitions.Helper.PropertyOf<XYRangeBase>("YRange", true, false, null);
			YRangeProperty = property;
			Metadata.Name[property.Metadata] = Common.Collections.ResourceValue<string>.GetValue("Containment") + " - Y";
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;

			property = Common.PropertyDefinitions.Helper.PropertyOf<XYRangeBase>("Tag", true, false, null);
			TagProperty = property;
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;
		}

		private IInterval<double> _xRange;

		public IInterval<double> XRange
		{
			get { return _xRange; }
			set
			{
				// A null range is rejected because IsInRange calls both ranges without any check.
				if (value == null)
					throw new ArgumentNullException("XRange");
				SetValue("XRange", value, ref _xRange, true);
			}
		}

		private IInterval<double> _yRange;

		public IInterval<double> YRange
		{
			get { return _yRange; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("YRange");
				SetValue("YRange", value, ref _yRange, true);
			}
		}

		private object _tag;

		public object Tag
		{
			get { return _tag; }
			set
			{
				// Object == compares references, so only the same instance returns early; an equal
				// but distinct value, such as a second boxed 5, still goes to SetValue.
				if (_tag == value)
					return;
				SetValue("Tag", value, ref _tag, true);
			}
		}

		public virtual IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return XRangeProperty;
				yield return YRangeProperty;
				yield return TagProperty;
			}
		}

		/// <summary>
		/// Both bounds checks must pass, with X1 tested against XRange and X2 against YRange.
		/// </summary>
		public bool IsInRange(Math.LinearAlgebra.Vector2 point)
		{
			// Example: with XRange [0,10] and YRange [0,5], the point (3,7) fails on Y. If X1 is
			// already outside XRange, && skips the YRange call.
			return XRange.Contains(point.X1) &&
				YRange.Contains(point.X2);
		}

		public virtual void Serialize(ISerializationData data)
		{
			data.Add(_tag, "Tag", SerializationType.Unknown);
			data.Add(_xRange, "XRange", SerializationType.Unknown);
			data.Add(_yRange, "YRange", SerializationType.Unknown);
		}

		/// <summary>
		/// Only the two intervals are cloned here; Tag is not reassigned, so the copy holds
		/// whatever base.DoClone gave it.
		/// </summary>
		protected override object DoClone(object context)
		{
			var result = base.DoClone(context) as XYRangeBase;
			result._xRange = _xRange.Clone() as IInterval<double>;
			result._yRange = _yRange.Clone() as IInterval<double>;
			result.RegisterSubChange(true, result.XRange, "XRange");
			result.RegisterSubChange(true, result.YRange, "YRange");
			result.RegisterSubChange(true, result.Tag, "Tag");
			return result;
		}
	}
}
