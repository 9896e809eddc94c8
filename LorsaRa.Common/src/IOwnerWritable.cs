namespace LorsaRa.Common
{
	/// <summary>
	/// Hides the read-only Owner with a settable one.
	/// </summary>
	public interface IOwnerWritable<T> : IOwner<T>
	{
		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		new T Owner { get; set; }
	}
}
