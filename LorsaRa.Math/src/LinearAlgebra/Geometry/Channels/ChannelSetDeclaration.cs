/*
 * Holds a non-empty array of channel declarations and answers membership queries by name, bind
 * type and value type. Equality ignores order: two sets are equal when they have the same length
 * and every name in one is found in the other, and the hash code is just the length, so equal sets
 * hash alike. GetBytes concatenates each declaration's bytes in array order. Serialization writes
 * the array of references, and the Activator reads it back, filtering null entries when the reader
 * version is 65 or lower.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class ChannelSetDeclaration<V> : IEnumerable<IChannelDeclaration<V>>, ISerializable where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Never empty: the constructors reject null or empty input, and Remove refuses to drop the
        /// last entry.
        /// </summary>
        private IChannelDeclaration<V>[] _channelSet;

        public ChannelSetDeclaration(IChannelDeclaration<V> channelDeclaration)
        {
            ValidationHelper.ValidateNonNullArgument(channelDeclaration, "channelDeclaration");
            _channelSet = new IChannelDeclaration<V>[] { channelDeclaration };
        }

        public ChannelSetDeclaration(IChannelDeclaration<V> first, IChannelDeclaration<V> second)
        {
            ValidationHelper.ValidateNonNullArgument(first, "first");
            ValidationHelper.ValidateNonNullArgument(second, "second");
            _channelSet = new IChannelDeclaration<V>[] { first, second };
        }

        public ChannelSetDeclaration(IChannelDeclaration<V>[] channelDeclarations)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(channelDeclarations, "channelDeclarations");
            // The caller's array is stored as given; Remove later replaces the field with a new
            // array and does not edit this one.
            _channelSet = channelDeclarations;
        }

        public bool Remove(string channelName)
        {
            // This check runs before the search, so a one-entry set throws even when the name is
            // not in it.
            if (_channelSet.Length == 1)
            {
                throw new InvalidOperationException("Can't remove last channel from channel set. Channel set can't be empty.");
            }

            for (int i = 0; i < _channelSet.Length; i++)
            {
                // Only the first entry with a matching name is removed, and copying the parts
                // before and after index i keeps the remaining order. Example: removing "B" from
                // [A, B, C] gives [A, C].
                if (_channelSet[i].Name == channelName)
                {
                    IChannelDeclaration<V>[] newChannelSet = new IChannelDeclaration<V>[_channelSet.Length - 1];
                    int index = 0;
                    for (int j = 0; j < i; j++)
                    {
                        newChannelSet[index++] = _channelSet[j];
                    }
                    for (int j = i + 1; j < _channelSet.Length; j++)
                    {
                        newChannelSet[index++] = _channelSet[j];
                    }
                    _channelSet = newChannelSet;
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Using the length alone agrees with Equals, which returns false whenever the lengths
            // differ.
            return _channelSet.Length;
        }

        public override bool Equals(object obj)
        {
            ChannelSetDeclaration<V> toComp = obj as ChannelSetDeclaration<V>;
            if (toComp == null)
            {
                return false;
            }
            if (_channelSet.Length != toComp._channelSet.Length)
            {
                return false;
            }

            foreach (IChannelDeclaration<V> channel in _channelSet)
            {
                // Matching is by name only; bind types and value types are not compared.
                if (!toComp.Contains(channel.Name))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Contains(string channelName)
        {
            for (int i = 0; i < _channelSet.Length; i++)
            {
                if (_channelSet[i].Name == channelName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(string channelName, ChannelBind bindType)
        {
            for (int i = 0; i < _channelSet.Length; i++)
            {
                if (_channelSet[i].BindType == bindType && _channelSet[i].Name == channelName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(string channelName, ChannelBind bindType, Type valueType)
        {
            for (int i = 0; i < _channelSet.Length; i++)
            {
                if (_channelSet[i].BindType == bindType && _channelSet[i].Name == channelName && _channelSet[i].ValueType == valueType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when some entry has the given bind type under a different name, for example another
        /// vertex-bound channel besides "Positions".
        /// </summary>
        public bool ContainsTypeExceptName(string channelName, ChannelBind bindType)
        {
            for (int i = 0; i < _channelSet.Length; i++)
            {
                if (_channelSet[i].BindType == bindType && _channelSet[i].Name != channelName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(ChannelBind bindType)
        {
            for (int i = 0; i < _channelSet.Length; i++)
            {
                if (_channelSet[i].BindType == bindType)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<IChannelDeclaration<V>> GetEnumerator()
        {
            foreach (IChannelDeclaration<V> channel in _channelSet)
            {
                yield return channel;
            }
        }

        /// <summary>
        /// The non-generic path enumerates the array directly; both paths yield the same entries in
        /// the same order.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _channelSet.GetEnumerator();
        }

        public void GetBytes(List<byte> bytes)
        {
            // Output follows array order, so two sets holding the same declarations in a different
            // order give different bytes even though Equals treats them as equal.
            foreach (IChannelDeclaration<V> channel in _channelSet)
            {
                channel.AddBytes(bytes);
            }
        }

        public void Serialize(ISerializationData data)
        {
            data.AddArray<IChannelDeclaration<V>>(_channelSet, "_channelSet", true, SerializationType.ReferenceType);
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get
                {
                    return false;
                }
            }

            public object CreateObject(IDeserializationData data)
            {
                IChannelDeclaration<V>[] channels = data.GetPropertyValue<IChannelDeclaration<V>[]>("_channelSet", null);
                if (data.Reader.Version <= 65 && Array.IndexOf(channels, null) >= 0)
                {
                    // When every entry is null, the result is a one-entry set holding the Position
                    // declaration: the Vector3 one if V is Vector3, otherwise the Vector2 one.
                    if (channels.Count(i => i == null) == channels.Length)
                    {
                        if (typeof(V) == typeof(Vector3))
                        {
                            return new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position);
                        }
                        else
                        {
                            return new ChannelSetDeclaration<Vector2>(CommonChannelsD2.Position);
                        }
                    }
                    else
                    {
                        // Otherwise the null entries are dropped, and the remaining declarations
                        // keep their order.
                        channels = channels.Where(ch => ch != null).ToArray();
                    }
                }

                return new ChannelSetDeclaration<V>(channels);
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotImplementedException();
            }
        }
    }
}
