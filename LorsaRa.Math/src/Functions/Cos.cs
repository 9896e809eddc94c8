namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Returns the cosine of the specified angle.
	/// </summary>
	public abstract class Cos<T> : Function1<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. CosDouble for double, when Cos&lt;T&gt; is first used.
		/// </summary>
		private static Cos<T> _instance = FunctionInstanceFactory<Cos<T>>.Create();

		/// <summary>
		/// Gets or protected assign Cos instance.
		/// </summary>
		public static Cos<T> Instance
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
		/// Returns cosine of parameter.
		/// </summary>
		public static T Get(T parameter)
		{
			return Instance.Evaluate(parameter);
		}
		#endregion
	}
}
