/*
 * Writable data source: a write availability flag plus Store and Remove of untyped items.
 */
using System;

namespace LorsaRa.Common
{
	public interface IDataSourceWritable : IDataSource
	{
		Boolean IsAvailableForWriting { get; }

		void Store(Object item);
		void Remove(Object item);
	}
}
