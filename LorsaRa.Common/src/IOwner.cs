namespace LorsaRa.Common
{
	/// <summary>
	/// Read-only owner reference.
	/// </summary>
	public interface IOwner<T>
	{
		/// <summary>
		/// Gets the owner.
		/// </summary>
		T Owner { get; }
	}
}
