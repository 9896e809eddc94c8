/*
 * Pairs an IUri with a String name, both read-only.
 */
using System;

namespace LorsaRa.Common
{
	public interface INamedUri
	{
		IUri Uri { get; }

		String Name { get; }
	}
}
