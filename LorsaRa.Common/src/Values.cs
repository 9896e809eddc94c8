/*
 * Mutable holders of two, three or four typed values. Each larger form inherits the smaller one,
 * so a Values<T1, T2, T3> can be used wherever a Values<T1, T2> is expected.
 */
namespace LorsaRa.Common
{
	public class Values<T1, T2>
	{
		#region Properties

		public T1 Value1
		{
			get { return _value1; }
			set { _value1 = value; }
		}

		public T2 Value2
		{
			get { return _value2; }
			set { _value2 = value; }
		}

		#endregion
		#region Members

		/// <summary>
		/// The fields hold default values until they are set.
		/// </summary>
		private T1 _value1;
		private T2 _value2;
		#endregion
	}

	public class Values<T1, T2, T3> : Values<T1, T2>
	{
		#region Properties

		public T3 Value3
		{
			get { return _value3; }
			set { _value3 = value; }
		}

		#endregion

		#region Members

		private T3 _value3;
		#endregion
	}

	public class Values<T1, T2, T3, T4> : Values<T1, T2, T3>
	{
		#region Properties

		public T4 Value4
		{
			get { return _value4; }
			set { _value4 = value; }
		}

		#endregion

		#region Members

		private T4 _value4;

		#endregion
	}
}
