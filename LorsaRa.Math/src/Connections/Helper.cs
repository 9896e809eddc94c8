using LorsaRa.Common.Connections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;

namespace LorsaRa.Math.Connections
{
	public static class Helper
	{
		/// <summary>
		/// Reads the port's region from its dynamic properties. The port must implement
		/// IHaveDynamicProperties, otherwise the null cast throws.
		/// </summary>
		public static IRegion Region(this IConnectionPort port)
		{
			return (port as Common.Collections.IHaveDynamicProperties).DP.GetValue(RegionConnectionReactor.RegionProperty, true) as IRegion;
		}

		/// <summary>
		/// Stores the region under the same dynamic property that the reactor compares.
		/// </summary>
		public static void SetRegion(this IConnectionPort port, IRegion region)
		{
			(port as Common.Collections.IHaveDynamicProperties).DP.SetValue(RegionConnectionReactor.RegionProperty, region);
		}
	}
}
