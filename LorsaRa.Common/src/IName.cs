namespace LorsaRa.Common
{
	/// <summary>
	/// Read-only name of an instance.
	/// </summary>
	public interface IName
	{
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		string Name { get; }
	}
}
