namespace LorsaRa.Math.Functions
{
	/// <summary>
	/// Returns the sine of the specified angle.
	/// </summary>
	public abstract class Sin<T> : Function1<T, T>
	{
		#region Static
		/// <summary>
		/// Resolved by name, e.g. SinDouble for double, when Sin&lt;T&gt; is first used.
		/// </summary>
		private static Sin<T> _instance = FunctionInstanceFactory<Sin<T>>.Create();

		/// <summary>
		/// Gets or protected sets Sin instance.
		/// </summary>
		public static Sin<T> Instance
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
		/// Returns sin of parameter.
		/// </summary>
		public static T Get(T parameter)
		{
			return Instance.Evaluate(parameter);
		}
		#endregion
	}
}
