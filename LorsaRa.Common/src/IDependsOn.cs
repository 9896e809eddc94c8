/*
 * Exposes a read-only sequence of what this depends on, covariant in T.
 */
using System.Collections.Generic;

namespace LorsaRa.Common
{
	public interface IDependsOn<out T>
	{
		IEnumerable<T> DependsOn { get; }
	}
}
