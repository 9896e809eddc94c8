/*
 * Exposes a read-only sequence of groups of type T.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
	public interface IGroupable<T>
	{
    #region Properties

    IEnumerable<T> Groups { get; }

    #endregion
  }
}
