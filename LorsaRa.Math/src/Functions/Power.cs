using LorsaRa.Common.Containments;
using LorsaRa.Math;

namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Computes power of number: <typeparamref name="T"/>[0]^<typeparamref name="T"/>[1].
	/// </summary>
	public abstract class Power<T> : Function<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. PowerDouble for double.
		/// </summary>
		private static Power<T> _instance = FunctionInstanceFactory<Power<T>>.Create();
		/// <summary>
		/// Exactly two parameters: base and exponent.
		/// </summary>
		private static Interval<int> _interval = new Interval<int>(2);

		/// <summary>
		/// Gets or protected sets Power instance.
		/// </summary>
		public static Power<T> Instance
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
		/// Returns parameters[0]^parameters[1].
		/// </summary>
		/// <param name="parameters">parameters[0]^parameters[1].</param>
		/// <returns>Power.</returns>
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
