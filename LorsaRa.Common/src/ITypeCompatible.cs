/*
 * Lists the types an object works with and rates a given type's compatibility as a
 * TypeCompatibilities value.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common
{
	public interface ITypeCompatible
	{
    #region Properties

    IEnumerable<Type> CompatibleTypes { get; }

    #endregion

    #region Methods

    TypeCompatibilities IsCompatible(Type type);

    #endregion
  }
}
