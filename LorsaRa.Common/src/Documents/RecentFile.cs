/*
 * Holds a uri, a pin flag that can change later, and a last access time fixed at construction.
 * Serialize writes all three, and the nested Activator rebuilds the entry with a single
 * constructor call, so no properties are filled afterwards.
 */
using System;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Documents
{
    /// <summary>
    /// A recently used document. Pinned files sort first, then the most recently used.
    /// Two entries with the same uri are equal.
    /// </summary>
    public class RecentFile : NotifyPropertyChange, IComparable<RecentFile>, ISerializable
    {
        private IUri _uri;
        private bool _isPinned;
        private DateTime _lastAccess;

        public RecentFile(IUri uri) : this(uri, false, DateTime.Now) { }

        public RecentFile(IUri uri, bool isPinned, DateTime lastAccess)
        {
            // A null uri throws here, so Equals, GetHashCode and ToString can read _uri without a
            // check, although its Value may still be null.
            ValidationHelper.ValidateNonNullArgument(uri, nameof(uri));
            _uri = uri;
            _isPinned = isPinned;
            _lastAccess = lastAccess;
        }

        public IUri Uri { get { return _uri; } }

        public bool IsPinned
        {
            get { return _isPinned; }
            set { SetValue(nameof(IsPinned), _isPinned != value, value, ref _isPinned); }
        }

        public DateTime LastAccess { get { return _lastAccess; } }

        public int CompareTo(RecentFile other)
        {
            // A null other sorts after this entry.
            if (other == null)
                return -1;
            if (_isPinned != other._isPinned)
                return _isPinned ? -1 : 1;
            // The arguments are reversed so later times come first: this at 10:00 against other at
            // 11:00 gives a positive result, placing this after other.
            return other._lastAccess.CompareTo(_lastAccess);
        }

        public override bool Equals(object obj)
        {
            var other = obj as RecentFile;
            // Pin state and access time are ignored, so the same uri pinned and unpinned counts as
            // one entry.
            return other != null && Equals(_uri.Value, other._uri.Value);
        }

        public override int GetHashCode()
        {
            return _uri.Value == null ? 0 : _uri.Value.GetHashCode();
        }

        public override string ToString()
        {
            return _uri.ToString();
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_uri, nameof(Uri), SerializationType.ReferenceType);
            data.AddValueType(_isPinned, nameof(IsPinned));
            // Stored as ticks; a missing value reads back as tick 0.
            data.AddValueType(_lastAccess.Ticks, nameof(LastAccess));
        }

        public class Activator : IObjectActivator
        {
            /// <summary>
            /// False because CreateObject already sets every field, and FillProperties is not
            /// supported.
            /// </summary>
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new RecentFile(
                    data.GetPropertyValue<IUri>(nameof(Uri)),
                    data.GetPropertyValue<bool>(nameof(IsPinned), false),
                    new DateTime(data.GetPropertyValue<long>(nameof(LastAccess), 0)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
    }
}
