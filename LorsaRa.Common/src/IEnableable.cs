/*
 * Read-only enabled flag; IEnableableWritable adds the setter.
 */
using System;

namespace LorsaRa.Common
{
	public interface IEnableable
	{
		Boolean IsEnabled { get; }
	}
}
