/*
 * Decides whether an input and an output connection port can be joined by comparing the regions
 * stored on them. GetAreCompatible reads each port's RegionProperty value and calls AreCompatible.
 * AreCompatible accepts two rectangles or two ellipses with matching half sizes in either
 * orientation, or two null regions. Serialize writes nothing, and the nested Activator builds the
 * reactor without reading any data.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System;

namespace LorsaRa.Math.Connections
{
	public class RegionConnectionReactor : ConnectionReactor
	{
		/// <summary>
		/// FillProperties throws NotSupportedException, and CanFillProperties reports false
		/// alongside it.
		/// </summary>
		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => false;

			public object CreateObject(IDeserializationData data)
			{
				return new RegionConnectionReactor();
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				throw new NotSupportedException();
			}
		}

		public static readonly DynamicProperty RegionProperty = DynamicProperty.Register<IRegion>
			("Region", null, true, null, true);

		public override void Serialize(ISerializationData data)
		{
		}

		/// <summary>
		/// With testOrientation set, width must match width and height must match height; without
		/// it, a swapped pair also counts. For example, half sizes 2×1 and 1×2 give false with
		/// testOrientation and true without it.
		/// </summary>
		public static bool AreCompatible(IRegion ia, IRegion oa, bool testOrientation, double tolerance)
		{
			if (testOrientation)
			{
				if (ia is Rectangle && oa is Rectangle)
				{
					var iap = ((ia as Rectangle)).HalfSize;
					var oap = ((oa as Rectangle)).HalfSize;
					return iap.Width.Equal(oap.Width, tolerance) && iap.Height.Equal(oap.Height, tolerance);
				}
				else if (ia is Ellipse && oa is Ellipse)
				{
					var iap = (ia as Ellipse).HalfSize;
					var oap = (oa as Ellipse).HalfSize;
					return iap.Width.Equal(oap.Width, tolerance) && iap.Height.Equal(oap.Height, tolerance);
				}
			}
			else
			{
				if (ia is Rectangle && oa is Rectangle)
				{
					var iap = ((ia as Rectangle)).HalfSize;
					var oap = ((oa as Rectangle)).HalfSize;
					return iap.Width.Equal(oap.Width, tolerance) && iap.Height.Equal(oap.Height, tolerance) ||
						iap.Height.Equal(oap.Width, tolerance) && iap.Width.Equal(oap.Height, tolerance);
				}
				else if (ia is Ellipse && oa is Ellipse)
				{
					var iap = (ia as Ellipse).HalfSize;
					var oap = (oa as Ellipse).HalfSize;
					return iap.Width.Equal(oap.Width, tolerance) && iap.Height.Equal(oap.Height, tolerance) ||
						iap.Height.Equal(oap.Width, tolerance) && iap.Width.Equal(oap.Height, tolerance);
				}
			}
			// Reached for mixed shapes, other region kinds or nulls, where only two null regions
			// pass.
			if (ia == null && oa == null)
				return true;
			return false;
		}
		protected override bool GetAreCompatible(IConnectionPort input, IConnectionPort output)
		{
			var ir = input.DP[RegionProperty] as IRegion;
			var or = output.DP[RegionProperty] as IRegion;
			return AreCompatible(ir, or, false, 1E-12);
		}
	}
}
