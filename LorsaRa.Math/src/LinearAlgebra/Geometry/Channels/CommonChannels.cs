/*
 * Per-vector-type registry of channel declarations, looked up by name. Because this is a generic
 * static class, CommonChannels<Vector2> and CommonChannels<Vector3> keep separate lists, so
 * "Positions" can be registered once for each.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    internal static class CommonChannels<V> where V : struct, IVector<V, double>
    {
        private static IList<IChannelDeclaration<V>> _channelDeclarations = null;

        internal static void RegisterChannelDeclaration(IChannelDeclaration<V> channelDeclaration)
        {
            // The list is created on the first registration, so any lookup made before that
            // returns null.
            if (_channelDeclarations == null)
            {
                _channelDeclarations = new List<IChannelDeclaration<V>>();
            }
            // Linear scan; a name must be unique within one V, or registration throws.
            for (int i = 0; i < _channelDeclarations.Count; i++)
            {
                if (_channelDeclarations[i].Name == channelDeclaration.Name)
                {
                    throw new InvalidOperationException("Channel with this name is already registered.");
                }
            }
            _channelDeclarations.Add(channelDeclaration);
        }

        internal static IChannelDeclaration<V> GetChannelDeclaration(string name)
        {
            if (_channelDeclarations == null)
            {
                return null;
            }
            for (int i = 0; i < _channelDeclarations.Count; i++)
            {
                // Names are compared with ordinal string equality; the first match is returned, or
                // null when none matches.
                if (_channelDeclarations[i].Name == name)
                {
                    return _channelDeclarations[i];
                }
            }
            return null;
        }
    }
}
