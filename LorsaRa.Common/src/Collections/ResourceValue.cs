/*
 * Names a localized resource and looks up its value per culture on demand, across a static list of
 * ResourceManagers that all instances with the same T share. Lookup tries the registered managers
 * in the order they were added and casts the first non-null object to T. Names in
 * IgnoredResourceKeys then fall back to the name itself, and anything else gives default(T).
 * Equality, hashing and serialization rest on the name alone, and Clone returns the same instance.
 * A separate static map of ResourceSource wrappers exposes a manager's keys as read-only string
 * property descriptors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    public sealed class ResourceValue<T> : IMultiCulture<T>, ISerializable
    {
        public ResourceValue(string name)
        {
            ValidationHelper.ValidateNonNullArgument(name, "name");
            _name = name;
        }

        public CultureInfo[] Cultures {
            get {
                // Cultures, and through it Contains, need CultureSelector to be initialized.
                if (CultureSelector.Instance == null) {
                    throw new InvalidOperationException("CultureSelector has to be initialized.");
                }
                return CultureSelector.Instance.UsableCultures;
            }
        }
        public T CurrentUI {
            get { return this[CultureInfo.CurrentUICulture]; }
        }
        public T Current {
            get { return this[CultureInfo.CurrentCulture]; }
        }
        public T Invariant {
            get { return this[CultureInfo.InvariantCulture]; }
        }
        /// <summary>
        /// An instance always reports a value, even when no resource matches its name.
        /// </summary>
        public bool IsEmpty {
            get { return false; }
        }
        public T this[CultureInfo culture, T defaultValue]
        {
            get {
                T value;
                // defaultValue is returned only when no manager holds the name and the name is not
                // ignored.
                if (GetValue(_name, culture, out value)) {
                    return value;
                }
                return defaultValue;
            }
        }
        object IIndexerWithDefaultValue<CultureInfo>.this[CultureInfo culture, object defaultValue]
        {
            get {
                T value;
                if (GetValue(_name, culture, out value)) {
                    return value;
                }
                return defaultValue;
            }
        }
        public T this[CultureInfo culture] {
            get {
                T value;
                // With no default given, a missing name yields default(T), which is null for
                // reference types.
                GetValue(_name, culture, out value);
                return value;
            }
        }
        object IIndexer<CultureInfo>.this[CultureInfo culture] {
            get { return this[culture]; }
        }
        public string Name {
            get { return _name; }
        }
        public T Value {
            // Value resolves through CurrentCulture, not CurrentUICulture.
            get { return Current; }
        }

        /// <summary>
        /// Static members of a generic class exist once per closed type, so
        /// ResourceValue&lt;string&gt; and ResourceValue&lt;int&gt; keep separate sets, lists and
        /// ignored keys. Value lookup reads only the manager list and IgnoredResourceKeys, not this
        /// map.
        /// </summary>
        public static Dictionary<string, ResourceSource> ResourceSets { get; private set; }
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static HashSet<string> IgnoredResourceKeys { get; private set; }

        static ResourceValue() {
            _resources = new List<ResourceManager>();
            ResourceSets = new Dictionary<string, ResourceSource>();
            IgnoredResourceKeys = new HashSet<string>();
        }
        public static void AddResourceSet(string key, ResourceManager resourceManager) {
            ValidationHelper.ValidateNonNullArgument(key, "key");
            ValidationHelper.ValidateNonNullArgument(resourceManager, "resourceManager");
            // Adding under an existing key replaces the earlier source.
            ResourceSets[key] = new ResourceSource(resourceManager);
        }

        public bool Contains(CultureInfo culture) {
            return Helper.Contains(Cultures, culture, null);
        }
        public override string ToString() {
            var val = Current;
            // A missing value prints as an empty string, not null.
            if(val != null) { return val.ToString(); }
            return string.Empty;
        }
        public T GetValue(T defaultValue) {
            return this[CultureInfo.CurrentCulture, defaultValue];
        }
        public void Serialize(ISerializationData data) {
            data.AddReferenceType(_name, "Name");
        }

        #region IObjectActivator
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties {
                get { return false; }
            }
            public object CreateObject(IDeserializationData data) {
                // Only Name is stored, so deserialization always builds a ResourceValue<string>,
                // whatever T was serialized.
                return new ResourceValue<string>((string)data.GetPropertyValue("Name"));
            }
            public void FillProperties(IDeserializationData data, object item) {
                throw new NotImplementedException();
            }
        }
        #endregion

        /// <summary>
        /// The only state is the name, which is set once in the constructor, so the instance itself
        /// serves as its clone.
        /// </summary>
        public object Clone() { return this; }
        public override int GetHashCode() { return _name.GetHashCode(); }
        public override bool Equals(object obj)
        {
            // A ResourceValue with a different T is never equal, even if it has the same name.
            if (!(obj is ResourceValue<T>)) {
                return false;
            }
            return string.Equals(_name, (obj as ResourceValue<T>)._name);
        }

        public static void AddResourceSet(ResourceManager resourceManager) {
            ValidationHelper.ValidateNonNullArgument(resourceManager, "resourceManager");
            // A manager that is already registered is not added again, so each one is searched
            // once.
            if (!_resources.Contains(resourceManager)) {
                _resources.Add(resourceManager);
            }
        }
        public static void ClearResources() {
            _resources.Clear();
        }
        public static void ClearResourceSets() {
            ResourceSets.Clear();
        }

        public static T GetValue(string name) {
            T val;
            GetValue(name, CultureInfo.CurrentCulture, out val);
            return val;
        }
        private static bool GetValue(string name, CultureInfo culture, out T value)
        {
            // Search into resources.
            foreach (var resource in _resources) {
                // The first manager that returns a non-null object wins; the cast throws
                // InvalidCastException if that object is not a T.
                var obj = resource.GetObject(name, culture);
                if (obj != null) {
                    value = (T)obj;
                    return true;
                }
            }
            if (IgnoredResourceKeys.Contains(name)) {
                // An ignored key returns its own name; the cast succeeds only when T can hold a
                // string, such as string or object.
                value = (T)(object)name;
                return true;
            }
            // Value not found
            value = default(T);
            return false;
        }

        /// <summary>
        /// Exposes each key of a resource manager as a read-only string property through
        /// ICustomTypeDescriptor; of the descriptor methods, only GetProperties() returns a result.
        /// </summary>
        public class ResourceSource : ICustomTypeDescriptor
        {
            public ResourceSource(ResourceManager resourceManager) {
                _resourceManager = resourceManager;
            }

            public AttributeCollection GetAttributes() {
                throw new NotImplementedException();
            }
            public string GetClassName() {
                throw new NotImplementedException();
            }
            public string GetComponentName() {
                throw new NotImplementedException();
            }
            public TypeConverter GetConverter() {
                throw new NotImplementedException();
            }
            public EventDescriptor GetDefaultEvent() {
                throw new NotImplementedException();
            }
            public PropertyDescriptor GetDefaultProperty() {
                throw new NotImplementedException();
            }
            public object GetEditor(Type editorBaseType) {
                throw new NotImplementedException();
            }
            public EventDescriptorCollection GetEvents() {
                throw new NotImplementedException();
            }
            public EventDescriptorCollection GetEvents(Attribute[] attributes) {
                throw new NotImplementedException();
            }
            public PropertyDescriptorCollection GetProperties() {
                // The descriptors are built on the first call from the current culture's resource
                // set, falling back to parent cultures, and are then cached. A later culture
                // change does not rebuild them, and a null set gives an empty collection.
                if (_descriptors == null) {
                    var resSet = _resourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true);
                    var descriptors = new List<PropertyDescriptor>();
                    if (resSet != null) {
                        foreach(DictionaryEntry entry in resSet) {
                            descriptors.Add(new Descriptor(entry.Key as string));
                        }
                    }
                    _descriptors = new PropertyDescriptorCollection(descriptors.ToArray());
                }
                return _descriptors;
            }
            public PropertyDescriptorCollection GetProperties(Attribute[] attributes) {
                throw new NotImplementedException();
            }
            public object GetPropertyOwner(PropertyDescriptor pd) {
                throw new NotImplementedException();
            }

            public ResourceManager ResourceManager {
                get { return _resourceManager; }
            }

            private class Descriptor : PropertyDescriptor
            {
                public Descriptor(string name) : base(name, null) {
                    _name = name;
                }

                public override Type ComponentType {
                    get { return _componentType; }
                }
                public override bool IsReadOnly {
                    get { return true; }
                }
                public override Type PropertyType {
                    get { return _propertyType; }
                }

                public override bool CanResetValue(object component) {
                    return false;
                }
                public override object GetValue(object component) {
                    // No culture is passed, so GetString reads with the thread's current UI
                    // culture; the component must be a ResourceSource.
                    return (component as ResourceSource)._resourceManager.GetString(_name);
                }
                public override void ResetValue(object component) {
                    throw new NotSupportedException();
                }
                public override void SetValue(object component, object value) {
                    throw new NotSupportedException();
                }
                public override bool ShouldSerializeValue(object component) {
                    return false;
                }

                private string _name;

                /// <summary>
                /// Every descriptor shares these values: each property is a string owned by a
                /// ResourceSource.
                /// </summary>
                private static Type
                    _propertyType = typeof(string),
                    _componentType = typeof(ResourceSource);
            }

            private ResourceManager _resourceManager;
            private PropertyDescriptorCollection _descriptors;
        }

        /// <summary>
        /// Managers searched by value lookup, in registration order.
        /// </summary>
        private static List<ResourceManager> _resources;
        private string _name;
    }
}
