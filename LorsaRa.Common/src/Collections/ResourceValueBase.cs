/*
 * Represents one named resource whose value differs by culture, read from a ResourceManager that
 * subclasses supply. Every lookup goes through the protected GetValue. The indexers, the Current,
 * CurrentUI and Invariant properties, and enumeration are all views over it. Only the name is
 * serialized. The nested Activator rebuilds instances from that name and caches them, so one
 * activator returns the same object for the same name. Equality needs both the same name and an
 * equal resource manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Globalization;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    public abstract class ResourceValueBase<T> : IMultiCulture<T>, IIndexerWithDefaultValue<CultureInfo,T>, IValue<T>, IEnumerable<KeyValuePair<CultureInfo, T>>, ISerializable
    {
        private string _name;
        public ResourceValueBase(string name)
        {
            Name = name;
        }

        #region ISerializable

        public void Serialize(ISerializationData data)
        {
            data.AddReferenceType<string>(_name, "Name");
        }
        public object Clone() { return MemberwiseClone(); }
        #endregion

        #region IMultiCulture<T>

        /// <summary>
        /// The culture list comes from CultureSelector, not from the resource files, so Contains,
        /// IsEmpty and enumeration follow that list.
        /// </summary>
        public CultureInfo[] Cultures { get { return CultureSelector.Instance.UsableCultures; } }

        public T CurrentUI { get { return this[CultureInfo.CurrentUICulture, default(T)]; } }
        public T Current { get { return this[CultureInfo.CurrentCulture, default(T)]; } }
        public T Invariant { get { return this[CultureInfo.InvariantCulture, default(T)]; } }

        #region IIndexerWithDefaultValue<CultureInfo,T> Members
        public bool IsEmpty { get { return !Cultures.Any(); } }

        /// <summary>
        /// A culture with no stored resource gives the caller's defaultValue.
        /// </summary>
        public T this[CultureInfo culture, T defaultValue]
        {
            get
            {
                T result;
                GetValue(culture, defaultValue, false, out result);
                return result;
            }
        }
        /// <summary>
        /// The lookup runs with default(T), and the caller's object default is returned only when
        /// the resource is missing. A stored value, even one equal to default(T), is therefore
        /// never replaced.
        /// </summary>
        object IIndexerWithDefaultValue<CultureInfo>.this[CultureInfo culture, object defaultValue]
        {
            get
            {
                T value;
                if (GetValue(culture, default(T), false, out value))
                    return value;
                return defaultValue;
            }
        }
        #endregion

        #region IIndexer<CultureInfo,T> Members

        /// <summary>
        /// A missing resource gives default(T) here.
        /// </summary>
        public T this[CultureInfo culture]
        {
            get
            {
                T value;
                GetValue(culture, default(T), true, out value);
                return value;
            }
        }
        object IIndexer<CultureInfo>.this[CultureInfo culture] { get { return this[culture]; } }

        public bool Contains(CultureInfo culture)
        { return Helper.Contains(Cultures, culture, (EqualityComparison<CultureInfo>)null); }

        #endregion

        #region IValue<T> Members

        public string Name
        {
            get { return _name; }
            protected set {
                ValidationHelper.ValidateNonNullArgument(value, "name");
                _name = value;
            }
        }

        public T Value { get { return Current; } }

        #endregion

        /// <summary>
        /// For a reference type T, a missing or null current-culture value gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (Current != null)
                return Current.ToString();
            return string.Empty;
        }

        public IEnumerator<KeyValuePair<CultureInfo, T>> GetEnumerator()
        {
            // Each usable culture is paired with its value, or with default(T) where that culture
            // has no resource.
            foreach (var c in Cultures)
                yield return Helper.ToKeyValuePair(c, this[c]);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion

        protected abstract ResourceManager ResourceManager { get; }

        /// <summary>
        /// Returns the current-culture value, or defaultValue when none is found.
        /// </summary>
        public T GetValue(T defaultValue) { return this[CultureInfo.CurrentCulture, defaultValue]; }

        public abstract class Activator : IObjectActivator
        {
            private Dictionary<string, ResourceValueBase<T>> _cache = new Dictionary<string, ResourceValueBase<T>>();

            protected abstract ResourceValueBase<T> DoCreateObject(string name);
            #region IObjectActivator Members

            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                var name = (string)data.GetPropertyValue("Name");
                ResourceValueBase<T> vr = null;
                // The cache is keyed by name, so deserializing the same name twice through this
                // activator returns one shared instance.
                if (!_cache.TryGetValue(name, out vr))
                {
                    vr = DoCreateObject(name);
                    _cache[name] = vr;
                }
                return vr;
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                // The whole object is built from the name in CreateObject, and CanFillProperties
                // reports false.
                throw new NotSupportedException();
            }

            #endregion
        }
        /// <summary>
        /// Equal instances always share a name, so hashing the name alone agrees with Equals.
        /// </summary>
        public override int GetHashCode() { return _name.GetHashCode(); }
        public override bool Equals(object obj)
        {
            if (!(obj is ResourceValueBase<T>))
                return false;
            var rv = obj as ResourceValueBase<T>;
            // Two values with the same name but from unequal resource managers are not equal.
            return ResourceManager.Equals(rv.ResourceManager)
                && string.Equals(_name, rv._name);
        }
        protected bool GetValue(CultureInfo culture, T defaultValue, bool throwExceptionIfNotFound, out T value)
        {
            // The cast throws InvalidCastException when the stored resource is not a T. A missing
            // resource gives defaultValue and false.
            var obj = ResourceManager.GetObject(Name, culture);
            // For example, with "fr-FR" and no French entry or fallback, obj is null, so value
            // becomes defaultValue and false is returned. A stored object that is not a T makes
            // the cast throw.
            value = (obj == null) ? defaultValue : (T)obj;
            return obj != null;
        }
    }
}
