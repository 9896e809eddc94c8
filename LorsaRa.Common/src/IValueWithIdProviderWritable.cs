/*
 * Adds SetValue to the value-and-id provider contract.
 */
namespace LorsaRa.Common
{
	public interface IValueWithIdProviderWritable<V, I> : IValueWithIdProvider<V, I>
	{
		void SetValue(V value);
	}
}
