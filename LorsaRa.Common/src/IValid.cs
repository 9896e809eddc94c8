using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Read-only validity flag of an instance.
	/// </summary>
	public interface IValid
	{
		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		Boolean IsValid { get; }
	}
}
