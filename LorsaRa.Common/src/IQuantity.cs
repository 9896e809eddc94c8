/*
 * Read-only quantity of generic type T; IQuantityWritable adds the setter.
 */
namespace LorsaRa.Common
{
	public interface IQuantity<T>
	{
		T Quantity { get; }
	}
}
