/*
 * Redeclares Groups as a mutable list, so callers can add or remove groups.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
	public interface IGroupableWritable<T>: IGroupable<T>
	{
    #region Properties

    new IList<T> Groups { get; }

    #endregion
  }
}
