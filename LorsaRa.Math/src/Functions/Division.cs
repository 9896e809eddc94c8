using LorsaRa.Common.Containments;
using LorsaRa.Math;

namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Division of number.
	/// </summary>
	public abstract class Division<T> : Function<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. DivisionDouble for double.
		/// </summary>
		private static Division<T> _instance = FunctionInstanceFactory<Division<T>>.Create();
		/// <summary>
		/// Exactly two parameters: dividend and divisor.
		/// </summary>
		private static Interval<int> _interval = new Interval<int>(2);

		/// <summary>
		/// Gets or protected sets Division instance.
		/// </summary>
		public static Division<T> Instance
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
		/// Returns parameters[0]/parameters[1].
		/// </summary>
		/// <param name="parameters">parameters[0]/parameters[1].</param>
		/// <returns>Division.</returns>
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
