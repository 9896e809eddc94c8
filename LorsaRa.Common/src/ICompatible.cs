using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Defines an interface for a compatibility check.
	/// </summary>
	public interface ICompatible<O>
	{
		/// <summary>
		/// Tells whether item can be used together with this instance.
		/// </summary>
		Boolean IsCompatible(O item);
	}
}
