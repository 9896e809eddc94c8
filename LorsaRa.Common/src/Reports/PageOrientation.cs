namespace LorsaRa.Common.Reports
{
	/// <summary>
	///	Page orientation
	/// </summary>
	public enum PageOrientation
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown,
		/// <summary>
		///	Landscape orientation
		/// </summary>
		Landscape,
		/// <summary>
		///	Portrait orientation
		/// </summary>
		Portrait,
		/// <summary>
		///	Reverse landscape orientation.
		/// </summary>
		ReverseLandscape,
		/// <summary>
		///	Reverse portrait orientation.
		/// </summary>
		ReversePortrait
	}
}
