namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Report stapling settings
	/// </summary>
	public enum Stapling
	{
		Unknown,
		None,
	}
}
