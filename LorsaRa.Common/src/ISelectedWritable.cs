using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Hides the read-only IsSelected with a settable one.
	/// </summary>
	public interface ISelectedWritable : ISelected
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
		/// </value>
		new Boolean IsSelected { get; set; }
	}
}
