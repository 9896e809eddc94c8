/*
 * Declares GetBytes, which returns a Byte array from the implementer.
 */
using System;

namespace LorsaRa.Common
{
	public interface IGetBytes
	{
		Byte[] GetBytes();
	}
}
