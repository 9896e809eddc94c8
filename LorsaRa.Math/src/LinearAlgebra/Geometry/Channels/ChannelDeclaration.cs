/*
 * Declares one named data channel for geometry over vector type V: its stored value type, how it
 * binds, which filler supplies its values and how to build the channel itself. Every declaration
 * registers itself by name in CommonChannels<V> when it is constructed. Serialization writes only
 * that name, so the Activator rebuilds a declaration by looking the name up in that registry and
 * never creates a new object.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class ChannelDeclaration<TData, V> : IChannelDeclaration<V>, ISerializable where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Factory that AddToChannelList calls with the declaration's name, the target channel
        /// collection and the requested capacity.
        /// </summary>
        private Func<string, IChannelAccess<string>, int, Channel<string, TData>> _doCreateChannel;
        private string _name;
        private ChannelBind _bindType;
        private IChannelFiller _filler;

        /// <summary>
        /// The default factory ignores the channel collection and wraps a plain List&lt;TData&gt;
        /// presized to the capacity.
        /// </summary>
        public ChannelDeclaration(string name, ChannelBind bindType, IChannelFiller filler)
            : this(name, bindType, filler, (n, channelAccess, capacity) => new Channel<string, TData>(n, new List<TData>(capacity)))
        {
        }

        public ChannelDeclaration(string name, ChannelBind bindType, IChannelFiller filler,
        Func<string, IChannelAccess<string>, int, Channel<string, TData>> creator)
        {
            ValidationHelper.ValidateNonNullArgument(filler, "filler");
            ValidationHelper.ValidateNonNullArgument(creator, "creator");

            _name = name;
            _bindType = bindType;
            _filler = filler;
            _doCreateChannel = creator;

            // Registration comes last, after validation; a second declaration with the same name
            // for the same V makes the registry throw.
            CommonChannels<V>.RegisterChannelDeclaration(this);
        }

        public Type ValueType
        {
            get
            {
                return typeof(TData);
            }
        }

        public ChannelBind BindType
        {
            get
            {
                return _bindType;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public IChannelFiller Filler
        {
            get
            {
                return _filler;
            }
        }

        public void AddBytes(List<byte> bytes)
        {
            // Each name character is cast to a single byte, which keeps only its low eight bits,
            // and the bind type follows; "Normals" thus adds 7 + 1 = 8 bytes.
            Common.Collections.Helper.EnsureCapacity(bytes, _name.Length + 1);
            for (int i = 0; i < _name.Length; i++)
            {
                bytes.Add((byte)_name[i]);
            }
            bytes.Add((byte)_bindType);
        }

        public void AddToChannelList(IChannelAccess<string> channels, int capacity)
        {
            channels.Add(_doCreateChannel(_name, channels, capacity));
        }

        public void Serialize(ISerializationData data)
        {
            data.AddReferenceType<string>(_name, "Name");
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
                string name = data.GetPropertyValue("Name") as string;
                // Only declarations already constructed in this process are found, so the static
                // fields that hold them must be initialized before deserializing.
                IChannelDeclaration<V> channelDeclaration = CommonChannels<V>.GetChannelDeclaration(name);
                if (channelDeclaration == null)
                {
                    throw new Common.XML.Reader.DeserializationException("Failed to deserialize channel declaration: " + name + ".");
                }
                return channelDeclaration;
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotImplementedException();
            }
        }
    }
}
