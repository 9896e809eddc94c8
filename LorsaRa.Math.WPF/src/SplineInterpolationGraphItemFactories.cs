using System;
using System.Windows;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
	/// <summary>
	/// Collection of factories suitable for creating of spline based graphs.
	/// </summary>
	[Serializable]
	public class SplineInterpolationGraphItemFactories : NotifyChangeList<SplineInterpolationGraphItemFactory>
	{
		// ----- constructors -----

		public SplineInterpolationGraphItemFactories()
		{

		}

		// ----- methods -----

		/// <summary>
		/// Get factory of the specified function; null if there is no factors of specified function.
		/// </summary>
		public SplineInterpolationGraphItemFactory GetFactory(GraphItemFunction graphFunction)
		{
			foreach (var factory in this)
			{
				// Returns the first match in list order; a duplicate spline type added later is
				// never returned.
				if (factory.IsFromThisFactory(graphFunction))
					return factory;
			}

			return null;
		}

		/// <summary>
		/// Get factory for creation of graph function with specified number of points;
		/// null if there is no factory of the specified number of points, i.e. there is 
		/// no proper spline it the factories.
		/// </summary>
		public SplineInterpolationGraphItemFactory GetFactory(int pointCount)
		{
			foreach (var factory in this)
			{
				// The first factory whose spline accepts this point count wins, so list order sets
				// priority when valid ranges overlap.
				if (factory.Spline.ValidPointCount.Contains(pointCount))
					return factory;
			}

			return null;
		}

		public bool HasFactory(int pointCount)
		{
			return GetFactory(pointCount) != null;
		}
	}
}
