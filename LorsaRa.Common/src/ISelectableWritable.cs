using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Hides the read-only IsSelectable with a settable one.
	/// </summary>
	public interface ISelectableWritable : ISelectable
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance is selectable.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is selectable; otherwise, <c>false</c>.
		/// </value>
		new Boolean IsSelectable { get; set; }
	}
}
