/*
 * Redeclares Value with a setter, hiding IValue's read-only property.
 */
namespace LorsaRa.Common
{
	public interface IValueWritable<T> : IValue<T>
	{
		new T Value { get; set; }
	}
}
