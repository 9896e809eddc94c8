using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Current selection state, which is separate from IsSelectable.
	/// </summary>
	public interface ISelected
	{
		/// <summary>
		/// Gets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
		/// </value>
		Boolean IsSelected { get; }
	}
}
