/*
 * Reacts to change events of a connection; also serializable and an ICompatibilizer of ports.
 */
using System;
using LorsaRa.Common.Compatibility;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
	public interface IConnectionReactor : ICompatibilizer<IConnectionPort>, ISerializable
	{
		bool ProcessChange(IConnection connection, EventArgs e);
	}
}
