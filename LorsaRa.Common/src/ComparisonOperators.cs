using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Stored as a Byte. The declared order gives the numeric values 0 to 5, so reordering changes
	/// stored or serialised values.
	/// </summary>
	public enum ComparisonOperators : Byte
	{
		/// <summary>
		/// Equal ==
		/// </summary>
		Equal, 

		/// <summary>
		/// Not Equal !=
		/// </summary>
		NotEqual, 

		/// <summary>
		/// Less than &lt;
		/// </summary>
		LessThen, 

		/// <summary>
		/// Less than or equal &lt;=
		/// </summary>
		LessThenOrEqual, 

		/// <summary>
		/// Greater than &gt;
		/// </summary>
		GreaterThan, 
        
		/// <summary>
		/// Greater than or equal &gt;=
		/// </summary>
		GreaterThanOrEqual,

		Less = LessThen,
		LessThanOrEqual = LessThenOrEqual,
		LessEqual = LessThenOrEqual,
		LessThanOrEqualTo = LessThenOrEqual,
		Greater = GreaterThan,
		GT = GreaterThan,
		GreaterOrEqual = GreaterThanOrEqual,
		GreaterEqual = GreaterThanOrEqual,
		GreaterEquals = GreaterThanOrEqual,
		GreaterThanEqual = GreaterThanOrEqual,
		GreaterThanEqualTo = GreaterThanOrEqual,
		GreaterThanOrEqualTo = GreaterThanOrEqual,
		GreaterOrEqualThan = GreaterThanOrEqual,
		GreaterThanAndEquality = GreaterThanOrEqual
	}
}
