using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
	/// <summary>
	/// Factory for creation of spline set function.
	/// </summary>
	[Serializable]
	public class SplineSetGraphItemFactory : SplineInterpolationGraphItemFactory
	{
		// ----- fields -----

		private double _defaultValue;

		// ----- constructors -----

		/// <summary>
		/// Suitable for graphs of spline sets with axes.
		/// </summary>
		public SplineSetGraphItemFactory(SplineInterpolationGraphItemFactory splineFactory, double defaultValue) : 
			base(splineFactory.Name, splineFactory.Spline, 
			new GraphItemSplineSetInterpolationEditor(splineFactory.Editor)) 
		{
			_defaultValue = defaultValue;
		}

		// ----- methods -----

		/// <summary>
		/// Create graph function based on spline created from reference graph function.
		/// </summary>
		public override GraphItemFunction Create(GraphItemFunction graphFunction)
		{
			// The base call clones graphFunction, so new_one.Info may be the same SplineSetItem
			// instance as graphFunction.Info.
			GraphItemFunction new_one = base.Create(graphFunction);

			SplineSetItem item = graphFunction.Info as SplineSetItem;
			if (item == null)
			{
				// Functions without spline set info get a new item holding the default value and a
				// null third argument.
				item = new SplineSetItem(new_one.Function as SplineInterpolation, _defaultValue, null);
				new_one.Info = item;
			}
			else
				item.Spline = new_one.Function as SplineInterpolation;

			return new_one;
		}

		protected override GraphItemFunction CreateGraphFunction(SplineInterpolation spline)
		{
			GraphItemFunction gi = base.CreateGraphFunction(spline);
			gi.Info = new SplineSetItem(gi.Function as SplineInterpolation, _defaultValue, null);
			return gi;
		}
	}
}
