namespace LorsaRa.Common
{
	/// <summary>
	/// Hides the read-only Id with a settable one.
	/// </summary>
	public interface IIdWritable<T> : IId<T>
	{
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>
		/// The id.
		/// </value>
		new T Id { get; set; }
	}
}
