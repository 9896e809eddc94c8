namespace LorsaRa.Common
{
	/// <summary>
	/// Hides the read-only Quantity with a settable one.
	/// </summary>
	public interface IQuantityWritable<T> : IQuantity<T>
	{
		/// <summary>
		/// Gets or sets the quantity.
		/// </summary>
		/// <value>The quantity.</value>
		new T Quantity { get; set; }
	}
}
