/*
 * A Value getter plus a GetValue overload that takes a caller-supplied default value.
 */
namespace LorsaRa.Common
{
	public interface IValue<T>
	{
		T Value { get; }

		T GetValue(T defaultValue);
	}
}
