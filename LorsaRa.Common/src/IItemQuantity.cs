namespace LorsaRa.Common
{
	/// <summary>
	/// Represents a <b>Item</b> and <b>Quantity</b> definition over two defined Interfaces
    /// <para>The Quantity is from type: <see cref="LorsaRa.Common.IQuantity{T}"/></para>
	/// </summary>
	public interface IItemQuantity<I, Q> : IQuantity<Q>
	{
		/// <summary>
		/// The item that the quantity refers to.
		/// </summary>
		I Item { get; }
	}
}
