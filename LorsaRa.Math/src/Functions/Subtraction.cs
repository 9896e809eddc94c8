using LorsaRa.Common.Containments;
using LorsaRa.Math;

namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Subtraction of type T.
	/// </summary>
	public abstract class Subtraction<T> : Function<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. SubtractionDouble for double.
		/// </summary>
		private static Subtraction<T> _instance = FunctionInstanceFactory<Subtraction<T>>.Create();
		/// <summary>
		/// Exactly two parameters; the second is subtracted from the first.
		/// </summary>
		private static Interval<int> _interval = new Interval<int>(2);

		/// <summary>
		/// Gets or protected sets Subtraction instance.
		/// </summary>
		public static Subtraction<T> Instance
		{
			get
			{
				return _instance;
			}

			protected set
			{
				_instance = value;
			}
		}

		/// <summary>
		/// Returns subtraction of parameters.
		/// </summary>
		/// <param name="parameters">parameters</param>
		/// <returns>Difference.</returns>
		public static T Get(params T[] parameters)
		{
			return Instance.Evaluate(parameters);
		}
		#endregion

		#region Public properties
		public override IInterval<int> ValidParameterCount
		{
			get
			{
				return _interval;
			}
		}
		#endregion
	}
}
