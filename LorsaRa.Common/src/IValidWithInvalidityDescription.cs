namespace LorsaRa.Common
{
	/// <summary>
	/// Adds a text saying why IsValid is false.
	/// </summary>
	public interface IValidWithInvalidityDescription : IValid
	{
		/// <summary>
		/// Gets a value indicating why this instance is invalid.
		/// </summary>
		/// <value>
		/// The description why this instance is invalid.
		/// </value>
		string InvalidityDescription { get; }
	}
}
