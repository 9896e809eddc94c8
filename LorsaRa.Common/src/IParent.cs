namespace LorsaRa.Common
{
	/// <summary>
	/// Read-only parent reference.
	/// </summary>
	public interface IParent<T>
	{
		/// <summary>
		/// Gets the parent.
		/// </summary>
		T Parent { get; }
	}
}
