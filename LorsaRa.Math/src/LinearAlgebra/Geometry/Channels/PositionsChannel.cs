/*
 * Defines a channel named "Positions" whose data is the channel list itself. Cloning wraps the
 * given access, cast to a channel list, in a new channel. The activator rebuilds the channel from
 * the deserialized "Data" property.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
	public class PositionsChannel<V> : GeometryChannel<string, V, V>
		where V : struct, IVector<V, double>
	{
		public PositionsChannel(ChannelList<V, string> channelList) :
			base("Positions", channelList)
		{ }

		#region Cloning

		public override void AddClone(IChannelAccess<string> channelAccess)
		{ 
			// The cast throws if the access is not a ChannelList of the same vector type.
			channelAccess.Add(new PositionsChannel<V>((ChannelList<V, string>)channelAccess));
		}

		#endregion

		#region Serialization

		public new class Activator : GeometryChannel<string, V, V>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{ 
				return new PositionsChannel<V>((ChannelList<V, string>)data.GetPropertyValue("Data"));
			}
		}
		#endregion
	}
}
