using LorsaRa.Common.Containments;

namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Square Root of number.
	/// </summary>
	public abstract class SquareRoot<T> : Function1<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. SquareRootDouble for double, when SquareRoot&lt;T&gt; is first
		/// used.
		/// </summary>
		private static SquareRoot<T> _instance = FunctionInstanceFactory<SquareRoot<T>>.Create();

		/// <summary>
		/// Gets or protected sets SquareRoot instance.
		/// </summary>
		public static SquareRoot<T> Instance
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
		/// Returns square root of parameter.
		/// </summary>
		public static T Get(params T[] parameters)
		{
			return Instance.Evaluate(parameters);
		}
		#endregion

		#region Function<T,V>
		protected override IContainment<T> CreateDomain1()
		{
			// Lower bound of the domain set to default(T), zero for numeric types, excluding
			// negative inputs.
			var d = base.CreateDomain1() as Interval<T>;
			d.FromValue = default(T);
			return d;
		}
		#endregion
	}
}
