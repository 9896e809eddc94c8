using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
	/// <summary>
	/// Serializable, cloneable holder of a <see cref="Uri"/>.
	/// </summary>
	public interface IUri : IValue<Uri>, ICloneable, ISerializable
	{
	}
}
