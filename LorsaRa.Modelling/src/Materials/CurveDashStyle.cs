/*
 * Dash pattern for curves, made of an offset plus an array of lengths. Equals matches the offset
 * and every dash element in order. The hash is the truncated sum of the dashes, which equal
 * patterns always share. Serialize writes "Offset" and "Dashes", and the Activator reads them back
 * with defaults 0 and null.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Modelling.Materials
{
	public class CurveDashStyle : ISerializable, IEquatable<CurveDashStyle>
	{
		private double[] _dashes;
		private double _offset;

		private CurveDashStyle() { }

		public CurveDashStyle(double offset, params double[] dashes)
		{
			// A null array becomes an empty one, so Equals and DashesSum can read Length and
			// iterate without a null check.
			if (dashes == null)
				dashes = Array.Empty<double>();
			_dashes = dashes;
			_offset = offset;
		}

		public double[] Dashes => _dashes;
		public double Offset => _offset;

		public override int GetHashCode()
		{
			return DashesSum();
		}

		public override bool Equals(object obj)
		{
			// A reference match returns true before any field is compared.
			if (this == obj)
				return true;

			return Equals(obj as CurveDashStyle);
		}

		public bool Equals(CurveDashStyle other)
		{
			if (other == null)
				return false;
			if (_offset != other._offset)
				return false;
			if (_dashes.Length != other._dashes.Length)
				return false;
			for (int i = 0; i < Dashes.Length; i++)
				if (_dashes[i] != other._dashes[i])
					return false;

			return true;
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => true;

			public object CreateObject(IDeserializationData data)
			{
				return new CurveDashStyle();
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				(item as CurveDashStyle)._offset = data.GetPropertyValue<double>("Offset", 0);
				(item as CurveDashStyle)._dashes = data.GetPropertyValue<double[]>("Dashes", null);
			}
		}

		public void Serialize(ISerializationData data)
		{
			data.AddValueType<double>(Offset, "Offset");
			data.AddArray<double>(Dashes, "Dashes");
		}

		public int DashesSum()
		{
			var res = 0.0;
			foreach (var item in _dashes)
			{
				res += item;
			}
			// The cast truncates: dashes 1.5 and 1.2 sum to 2.7, which gives a hash of 2.
			return (int)res;
		}

		public bool IsSolid()
		{
			// Counts as solid only when the offset is zero and there are no dashes, as with
			// CurveDashStyles.Solid.
			return _offset == 0.0 && _dashes.IsNullOrEmpty();
		}
	}
}
