using System;
using System.Windows;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
	/// <summary>
	/// Factory for creation of spline functions based on spline base.
	/// </summary>
	[Serializable]
	public class SplineInterpolationGraphItemFactory
	{
		// ----- fields -----

		private string _name;
		private SplineInterpolation _spline;
		private FrameworkElement _editor;

		// ----- constructors -----

		public SplineInterpolationGraphItemFactory(string name, SplineInterpolation spline, FrameworkElement editor)
		{
			// An empty name also throws ArgumentNullException, not ArgumentException.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			else if (spline == null)
				throw new ArgumentNullException("spline");

			_name = name;
			_spline = spline;
			_editor = editor;
		}

		// ----- properties -----

		public string Name { get { return _name; } }

		public SplineInterpolation Spline { get { return _spline; } }

		public FrameworkElement Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		// ----- methods -----

		/// <summary>
		/// Create graph function based on spline created from reference points.
		/// </summary>
		public virtual GraphItemFunction Create(GraphItemFunction graphFunction)
		{
			if (graphFunction == null)
				throw new ArgumentNullException("graphFunction");
			else if (!(graphFunction.Function is SplineInterpolation))
				throw new ArgumentException("Function must be SplineInterpolation.", "graphFunction");

			GraphItemFunction newGraphFunction = graphFunction.Clone() as GraphItemFunction;
			// Keeps the clone's other settings but rebuilds the function as this factory's spline
			// type through the source spline's points.
			newGraphFunction.Function = Spline.Create(null, (graphFunction.Function as SplineInterpolation).Points);

			return newGraphFunction;
		}

		/// <summary>
		/// Create graph function based on spline created from reference points.
		/// </summary>
		public virtual GraphItemFunction Create(Points points)
		{
			return this.CreateGraphFunction(Spline.Create(null, points));
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Method returns true if specified function is based on base of this factory.
		/// </summary>
		public virtual bool IsFromThisFactory(GraphItemFunction graphFunction)
		{
			// Exact runtime type match: a subclass of this factory's spline type is not treated as
			// coming from this factory.
			return (graphFunction != null) && (graphFunction.Function != null) &&
				(graphFunction.Function.GetType() == Spline.GetType());
		}

		protected virtual GraphItemFunction CreateGraphFunction(SplineInterpolation spline)
		{
			return new GraphItemFunction(spline);
		}
	}
}
