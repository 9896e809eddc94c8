/*
 * Exposes a read-only sequence of dependents, covariant in T.
 */
using System.Collections.Generic;

namespace LorsaRa.Common
{
	public interface IDependents<out T>
	{
		IEnumerable<T> Dependents { get; }
	}
}
