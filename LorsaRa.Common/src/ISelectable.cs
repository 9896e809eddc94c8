using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Whether the instance may be selected at all.
	/// </summary>
	public interface ISelectable
	{
		/// <summary>
		/// Gets a value indicating whether this instance is selectable.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is selectable; otherwise, <c>false</c>.
		/// </value>
		Boolean IsSelectable { get; }
	}
}
