namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Type of paper duplexing
	/// </summary>
	public enum Duplexing
	{
		/// <summary>
		/// Unkown report.
		/// </summary>
		Unknown,
		/// <summary>
		/// One-sided (Simplex) report.
		/// </summary>
		OneSided,
		/// <summary>
		/// two-sided report with pages printed along the portrait orientation of the paper.
		/// </summary>
		TwoSidedShortEdge,
		/// <summary>
		/// Two-sided (Duplex) report with pages printed along the landscape orientation of the paper.
		/// </summary>
		TwoSidedLongEdge,
	}
}
