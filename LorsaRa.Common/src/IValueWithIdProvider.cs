/*
 * Maps values to ids and back; GetValue reports success through a Boolean.
 */
using System;

namespace LorsaRa.Common
{
	public interface IValueWithIdProvider<V, I>
	{
		I GetValueId(V value);

		Boolean GetValue(I id, out V value, Boolean throwException);
	}
}
