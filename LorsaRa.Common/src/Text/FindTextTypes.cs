namespace LorsaRa.Common.Text
{

	/// <summary>
	/// Possible value of a find text type.
	/// </summary>
	public enum FindTextTypes : byte
	{
		/// <summary>
		/// Search text type, that uses the pattern as it is currently text only.
		/// </summary>
		Plain = 1,

		/// <summary>
		/// Search text type, that note the pattern as a string of characters and wildcards.
		/// </summary>
		WildCards,

		/// <summary>
		/// Search text type, that note the pattern as a regular expression.
		/// </summary>
		RegularExpression,

		Wildcards = WildCards,
		IgnoreCase = Plain
	}
}
