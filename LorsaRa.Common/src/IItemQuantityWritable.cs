namespace LorsaRa.Common
{
	/// <summary>
	/// Represents a <b>Writable Item</b> and <b>Writable Quantity</b> definition over two defined Interfaces
    /// <para>The Quantity is from type: <see cref="LorsaRa.Common.IQuantity{T}"/></para>
	/// </summary>
	public interface IItemQuantityWritable<I, Q> : IItemQuantity<I, Q>, IQuantityWritable<Q>
	{
		/// <summary>
		/// Hides the read-only Item with a settable one, alongside the writable quantity.
		/// </summary>
		new I Item { get; set; }
	}
}
