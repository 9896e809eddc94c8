/*
 * Generic clone contract whose typed Clone hides the untyped ICloneable.Clone.
 */
using System;

namespace LorsaRa.Common
{
	public interface ICloneable<T> : ICloneable
	{
		new T Clone();
	}
}
