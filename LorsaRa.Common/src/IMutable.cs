/*
 * Declares SetFrom, taking any object and returning a nullable Boolean.
 */
using System;

namespace LorsaRa.Common
{
	public interface IMutable
	{
		System.Nullable<Boolean> SetFrom(object value);
	}
}
