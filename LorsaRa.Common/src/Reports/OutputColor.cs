namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Report color settings
	/// </summary>
	public enum OutputColor
	{
		/// <summary>
		/// Value of a colour setting that has not been set or recognised.
		/// </summary>
		Unknown,
		/// <summary>
		/// Color
		/// </summary>
		Color,
		/// <summary>
		/// Grayscale
		/// </summary>
		Grayscale,
		/// <summary>
		/// Monochrome
		/// </summary>
		Monochrome,
	}
}
