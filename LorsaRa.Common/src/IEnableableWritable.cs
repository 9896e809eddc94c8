/*
 * Redeclares IsEnabled with a setter, hiding the read-only base property.
 */
using System;

namespace LorsaRa.Common
{
	public interface IEnableableWritable : IEnableable
	{
		new Boolean IsEnabled { get; set; }
	}
}
