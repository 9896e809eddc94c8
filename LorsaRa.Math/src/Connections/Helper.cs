/*
 * Extension methods that read and write a connection port's region in its DP store under
 * RegionConnectionReactor.RegionProperty, the same key the reactor reads when matching ports.
 */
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
		/// Reads the port's region from its dynamic properties.
		/// </summary>
		public static IRegion Region(this IConnectionPort port)
		{
			return port.DP.GetValue(RegionConnectionReactor.RegionProperty, true) as IRegion;
		}

		public static void SetRegion(this IConnectionPort port, IRegion region)
		{
			port.DP.SetValue(RegionConnectionReactor.RegionProperty, region);
		}
	}
}
