/*
 * Extends ICloneable with a Clone overload that receives a context object.
 */
using System;

namespace LorsaRa.Common
{
	public interface ICloneableWithContext : ICloneable
	{
		Object Clone(Object contex);
	}
}
