/*
 * Serializes objects to XML in two phases: Serialize and AddResourceValue gather inline values,
 * top-level references and deduplicated resources into memory, and Write later emits them as one
 * Content document with Metadata, Resources and Data sections. Reference-type items are stored
 * once in a table of IResourceItem buckets keyed by hash code, and each stored item gets a
 * sequential index that references point to. Equality inside a bucket is decided by
 * CompareResources through the EqualityComparers table. Serializators, per-type XmlWriters and
 * FallbackXmlWriter decide how each value becomes XML, and byte arrays can go to an external
 * BinaryDataStream. Clear resets the gathered state between documents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using LorsaRa.Common.Collections;
using static LorsaRa.Common.Collections.DynamicProperties;
using LorsaRa.Common.IO;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Class for serializing objects to XML.
    /// Class can store internal data for serializable objects (values, references etc.)
    /// </summary>
    public class Writer : IWriter
    {
        /// <summary>
        /// Gets the current version number of class (which represents the data format).
        /// </summary>
        public static readonly int CurrentVersion = 65;

        /// <summary>
        /// Gets the string used in xml document to mark binary data location (index)
        /// (Used when binary data are stored externaly in special part of the package.
        /// See also <see cref="BinaryDataStream"/>.
        /// </summary>
        public const string BinaryDataIndex = "BinaryDataIndex";

        /// <summary>
        /// Class (can be used as key) for storing data of single resource
        /// (identified by unique index).
        /// </summary>
        public class SingleResourceItem : IResourceItem
        {
            #region Public Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Writer.SingleResourceItem"/> class.
            /// </summary>
            public SingleResourceItem(object item, int index)
            {
                // Item is either the raw resource or the ISerializationData wrapper made for it;
                // Find unwraps the wrapper before comparing.
                Item = item;
                Index = index;
            }

            #endregion Public Constructors

            #region Properties

            /// <summary>
            /// Gets the value of item (which is identified by this class)
            /// </summary>
            public object Item { get; private set; }

            /// <summary>
            /// Gets the index of resource.
            /// </summary>
            /// <value>The index.</value>
            public int Index { get; private set; }

            #endregion Properties

            #region Implementations of IResourceItem

            /// <summary>
            /// Adds item with the same hash code.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="index">The index.</param>
            public IResourceItem Add(object item, int index)
            {
                // Returns a new bucket instead of changing this one, so the caller must store the
                // result back under the hash key, as Writer does with _resources[hash] =
                // resourceItem.Add(...).
                return new MultiResourceItem(Item, Index, item, index);
            }

            #endregion Implementations of IResourceItem

            #region Overrides of Object

            public override int GetHashCode()
            {
                // Uses the stored item's hash code; Equals is not overridden, and Writer's
                // dictionary is keyed by an int, not by this object.
                return Item.GetHashCode();
            }

            #endregion Overrides of Object

            #region Implementation of IResourceItem

            /// <summary>
            /// Finds the index of resource given by value or serialization data.
            /// </summary>
            /// <param name="item">The value or the serialization data.</param>
            /// <param name="comparison">The method for items comparison.</param>
            public int Find(object item, EqualityComparison<object> comparison)
            {
                object writingItem;

                // A stored wrapper is compared by the object it wraps, so a lookup with the raw
                // object can match a resource registered through a serializator.
                if (Item is ISerializationData)
                    writingItem = (Item as ISerializationData).SerializedItem;
                else
                    writingItem = Item;

                // The stored item is passed first and the query second; CompareResources picks its
                // comparer from the first argument's runtime type.
                if (comparison(writingItem, item))
                    return Index;
                // -1 means nothing in this bucket matched, and the caller then adds the item to
                // the bucket under a new index.
                return -1;
            }

            /// <summary>
            /// Finalizes serialization of metadata - writes data to xml.
            /// </summary>
            public void WriteXml(IWriter writer, XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement("Resource");
                // Uses writer.Culture, which Writer returns as the invariant culture, so the Id
                // has the same digits on every machine.
                xmlWriter.WriteAttributeString("Id", Index.ToString(writer.Culture));
                // A null property name means the resource's Value element gets no PropertyName
                // attribute.
                writer.SerializePropertyValue(Item, xmlWriter, null);

                xmlWriter.WriteEndElement();
            }

            #endregion Implementation of IResourceItem
        }

        /// <summary>
        /// Class (can be used as key) for storing data of multiple resources
        /// with the same hash code (but these resources can serialize themselves).
        /// </summary>
        public class MultiResourceItem : IResourceItem
        {
            #region Private Fields

            /// <summary>
            /// Each tuple pairs a stored item, raw or wrapped, with its resource index, kept in
            /// insertion order; Find returns the first match.
            /// </summary>
            private List<Tuple<object, int>> _items;

            #endregion Private Fields

            #region Public Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Writer.MultiResourceItem"/> class.
            /// </summary>
            public MultiResourceItem(object firstItem, int firstItemIndex, object secondItem, int secondItemIndex)
            {
                // SingleResourceItem.Add creates this bucket when a second item with the same hash
                // arrives, so it starts with exactly two entries.
                _items = new List<Tuple<object, int>>(2);
                _items.Add(new Tuple<object, int>(firstItem, firstItemIndex));
                _items.Add(new Tuple<object, int>(secondItem, secondItemIndex));
            }

            #endregion Public Constructors

            #region Properties

            /// <summary>
            /// Returns list of all distinct multi items. (Despite the same hash code
            /// these items can be different.)
            /// </summary>
            public List<Tuple<object, int>> Items
            {
                get { return _items; }
            }

            #endregion Properties

            #region Implementations of IResourceItem

            /// <summary>
            /// Adds item with the same hash code.
            /// </summary>
            public IResourceItem Add(object item, int index)
            {
                // Appends in place and returns this, so the caller storing the result back under
                // the key changes nothing.
                _items.Add(new Tuple<object, int>(item, index));
                return this;
            }

            #endregion Implementations of IResourceItem

            #region Overrides of Object

            public override int GetHashCode()
            {
                // Tuple's hash combines the first item and its index, so it is not the bucket's
                // dictionary key; Writer looks buckets up by that key only.
                return _items[0].GetHashCode();
            }

            #endregion Overrides of Object

            #region Implementation of IResourceItem

            /// <summary>
            /// Finds the index of resource given by value or serialization data.
            /// </summary>
            public int Find(object item, EqualityComparison<object> comparison)
            {
                foreach (var multiItem in Items)
                {
                    object writingItem;
                    if (multiItem.Item1 is ISerializationData)
                        writingItem = (multiItem.Item1 as ISerializationData).SerializedItem;
                    else
                        writingItem = multiItem.Item1;

                    if (comparison(writingItem, item))
                        return multiItem.Item2;
                }

                return -1;
            }

            /// <summary>
            /// Finalizes serialization of metadata - writes data to xml.
            /// </summary>
            public void WriteXml(IWriter writer, XmlWriter xmlWriter)
            {
                // One Resource element per item, each with its own Id, so a bucket writes the same
                // shape as several SingleResourceItems.
                foreach (var data in _items)
                {
                    xmlWriter.WriteStartElement("Resource");
                    xmlWriter.WriteAttributeString("Id", data.Item2.ToString(writer.Culture));
                    writer.SerializePropertyValue(data.Item1, xmlWriter, null);
                    xmlWriter.WriteEndElement();
                }
            }

            #endregion Implementation of IResourceItem
        }

        /// <summary>
        /// Interface for resource metadata.
        /// </summary>
        public interface IResourceItem
        {
            /// <summary>
            /// Adds the specified item.
            /// </summary>
            IResourceItem Add(object item, int index);

            /// <summary>
            /// Finds the index of resource given by value or serialization data.
            /// </summary>
            int Find(object item, EqualityComparison<object> comparison);

            /// <summary>
            /// Finalizes serialization of metadata - writes data to xml.
            /// </summary>
            void WriteXml(IWriter writer, XmlWriter xmlWriter);
        }

        #region Private Fields

        /// <summary>
        /// Scratch buffer reused by WriteBinaryData for the 4-byte length written before each
        /// external block.
        /// </summary>
        private readonly byte[] _countBytes = new byte[4];
        private IXmlWriter _fallbackXmlWriter;
        /// <summary>
        /// Next resource index to assign; indices go 0, 1, 2 and are reset only by Clear, and this
        /// value is also the Count on the Resources element.
        /// </summary>
        private int _currentResourceIndex;
        /// <summary>
        /// Next BinaryDataIndex for a block written to BinaryDataStream; it counts blocks, not
        /// bytes.
        /// </summary>
        private int _currentExternalBinaryDataIndex;
        /// <summary>
        /// Buckets keyed by hash code; items with equal hashes but unequal values share one
        /// MultiResourceItem.
        /// </summary>
        private Dictionary<int, IResourceItem> _resources;
        /// <summary>
        /// Top-level inline values, written under Data before the references.
        /// </summary>
        private List<object> _dataValues;
        /// <summary>
        /// Top-level references to resource indices, written under Data after the inline values.
        /// </summary>
        private List<ResourceReference> _dataReferences;
        private Dictionary<Type, IXmlWriter> _xmlWriters;
        private Dictionary<Type, ISerializator> _serializators;

        #endregion Private Fields

        #region initialization

        /// <summary>
        /// Sets up empty collections, built-in XML writers for dictionary and list elements, and
        /// value comparers so strings, URIs and similar types are deduplicated by value.
        /// </summary>
        public Writer()
        {
            _resources = new Dictionary<int, IResourceItem>();
            _dataValues = new List<object>();
            _dataReferences = new List<ResourceReference>();
            _serializators = new Dictionary<Type, ISerializator>();
            _xmlWriters = new Dictionary<Type, IXmlWriter>();

            // some internal collections
            _xmlWriters.Add(typeof(DictionaryElement),
                new DelegateXmlWriter<DictionaryElement>((item, writer, xmlWriter) =>
                {
                    // XmlWriter needs attributes before child content, so the index attributes
                    // come before the Value and Key elements; negative indices mean no resource
                    // and are left out.
                    if (item.ValueResourceIndex >= 0)
                        xmlWriter.WriteAttributeString("ValueResourceIndex", item.ValueResourceIndex.ToString(writer.Culture));
                    if (item.KeyResourceIndex >= 0)
                        xmlWriter.WriteAttributeString("KeyResourceIndex", item.KeyResourceIndex.ToString(writer.Culture));
                    if (item.Value != null)
                        writer.SerializePropertyValue(item.Value, xmlWriter, "Value");
                    if (item.Key != null)
                        writer.SerializePropertyValue(item.Key, xmlWriter, "Key");
                }));

            _xmlWriters.Add(typeof(ListElement), new DelegateXmlWriter<ListElement>((item, data, xmlWriter) =>
            {
                // Besides non-negative indices, the ListElement.NullListElementIndex value is also
                // written, so such an entry keeps its ValueResourceIndex attribute.
                if (item.ValueResourceIndex >= 0 || item.ValueResourceIndex == ListElement.NullListElementIndex)
                    xmlWriter.WriteAttributeString("ValueResourceIndex", item.ValueResourceIndex.ToString(data.Culture));
                if (item.Value != null)
                    data.SerializePropertyValue(item.Value, xmlWriter, "Value");
            }));

            // prepare basic comparison methods
            EqualityComparers = new Dictionary<Type, EqualityComparison<object>>();
            // Comparers are keyed by exact runtime type; types with no entry compare equal in
            // CompareResources only when both sides are the same reference.
            EqualityComparers[typeof(string)] = (a, b) => string.Equals(a as string, b as string);
            EqualityComparers[typeof(ResourceValue<string>)] = (a, b) => ((ResourceValue<string>)a).Equals(b);
            EqualityComparers[typeof(InvariantValue<string>)] = (a, b) => ((InvariantValue<string>)a).Equals(b);
            EqualityComparers[typeof(MultiCulture<string>)] = (a, b) => ((MultiCulture<string>)a).Equals(b);
            // Collections match element by element with string.Equals, which compares strings
            // ordinally.
            EqualityComparers[typeof(PropertyNameCollection)] = (a, b) => LorsaRa.Common.Collections.Helper.AreEqual(a as PropertyNameCollection, b as PropertyNameCollection,
                (a2, b2) => string.Equals(a2, b2), true);

            EqualityComparers[typeof(UriContainer)] = (a, b) =>
            {
                // A UriContainer whose Value is null matches nothing, not even another null-valued
                // container, so each such container becomes its own resource.
                var aValue = (a as UriContainer).Value;
                return aValue != null && aValue.Equals((b as UriContainer).Value);
            };
            EqualityComparers[typeof(Uri)] = (a, b) => a.Equals(b);
        }

        #endregion initialization

        #region Public Properties

        /// <summary>
        /// Callers can add entries so that more types are deduplicated by value instead of by
        /// reference.
        /// </summary>
        public Dictionary<Type, EqualityComparison<object>> EqualityComparers { get; private set; }

        public IDictionary<Type, ISerializator> Serializators
        {
            get { return _serializators; }
        }

        public IDictionary<Type, IXmlWriter> XmlWriters
        {
            get { return _xmlWriters; }
        }

        public IXmlWriter FallbackXmlWriter
        {
            get { return _fallbackXmlWriter; }
            set { _fallbackXmlWriter = value; }
        }

        /// <summary>
        /// Always the invariant culture, so numbers written with it look the same whatever the
        /// thread culture is.
        /// </summary>
        public CultureInfo Culture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        /// <summary>
        /// When true, SerializeDataItem calls PrepareSerialization on each wrapper just before
        /// writing it.
        /// </summary>
        public bool CanReshufleListElements { get; set; }

        public Dictionary<int, IResourceItem> Resources
        {
            get { return _resources; }
        }

        public List<object> DataValues
        {
            get { return _dataValues; }
        }

        public List<ResourceReference> DataReferences
        {
            get
            {
                return _dataReferences;
            }
        }

        /// <summary>
        /// When set, WriteBinaryData moves arrays longer than 8 bytes here instead of inlining
        /// base64; XMLOpcDocumentFactory copies it into a package part after a save.
        /// </summary>
        public Stream BinaryDataStream { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Serializes resource values to xml.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            DoWrite(writer);
        }

        /// <summary>
        /// Adds resource value and returns appropriate index. (If the resource is unknown it is added
        /// as a new one).
        /// </summary>
        public int AddResourceValue(object resource)
        {
            // Null is not stored; -1 is the same no-index value that FindResourceIndex returns.
            if (resource == null)
                return -1;

            IResourceItem resourceItem;
            // resourceItem is the hash bucket, null when no entry has this hash, and resourceIndex
            // is the matching entry's index or -1.
            var resourceIndex = FindResourceIndex(resource, out resourceItem);

            if (resourceItem != null)
            {
                // The bucket exists but holds no equal item, which is a hash collision, so the new
                // resource joins the bucket.
                if (resourceIndex < 0)
                {
                    // Captured before the post-increment below, so the caller gets the index the
                    // resource is stored under.
                    resourceIndex = _currentResourceIndex;

                    var type = resource.GetType();
                    var serializator = default(ISerializator);

                    if (Serializators.TryGetValue(type, out serializator))
                    {
                        // write resource data by serializator
                        var serializable = resource;
                        var serializationData = CreateSerializationData(serializable, false, type);
                        // Registered before Serialize runs, so resources added during nested
                        // serialization get higher indices than this one.
                        _resources[resource.GetHashCode()] = resourceItem.Add(serializationData, _currentResourceIndex++);
                        serializator.Serialize(serializable, serializationData);
                    }
                    else if (resource is ISerializable)
                    {
                        var serializable = resource as ISerializable;
                        var serializationData = CreateSerializationData(serializable, false, type);
                        _resources[resource.GetHashCode()] = resourceItem.Add(serializationData, _currentResourceIndex++);
                        serializable.Serialize(serializationData);
                    }
                    else
                    {
                        // store the resource
                        _resources[resource.GetHashCode()] = resourceItem.Add(resource, _currentResourceIndex++);
                    }
                }
            }
            else
            {
                // No bucket has this hash yet, so the resource starts a new SingleResourceItem.
                resourceIndex = _currentResourceIndex;

                var type = resource.GetType();
                var serializator = default(ISerializator);

                // A registered ISerializator wins over the type's own ISerializable; types with
                // neither are stored raw and later written through XmlWriters or
                // FallbackXmlWriter.
                if (Serializators.TryGetValue(type, out serializator))
                {
                    // write resource data by serializator
                    var serializable = resource;
                    var serializationData = CreateSerializationData(serializable, false, type);
                    _resources.Add(serializationData.GetHashCode(), new SingleResourceItem(serializationData, _currentResourceIndex++));
                    serializator.Serialize(serializable, serializationData);
                }
                else if (resource is ISerializable)
                {
                    var serializable = resource as ISerializable;
                    var serializationData = CreateSerializationData(serializable, false, type);
                    _resources.Add(serializationData.GetHashCode(), new SingleResourceItem(serializationData, _currentResourceIndex++));
                    serializable.Serialize(serializationData);
                }
                else
                {
                    // store the resource
                    _resources.Add(resource.GetHashCode(), new SingleResourceItem(resource, _currentResourceIndex++));
                }
            }

            // Example with an empty Serializators table: adding "a", "b", "a" returns 0, 1, 0,
            // because the third call finds the first string through the string comparer.
            return resourceIndex; // only first id is returned
        }

        /// <summary>
        /// Saves value to data streams.
        /// </summary>
        public void Serialize<T>(T item, SerializationType serializationType = SerializationType.Unknown)
        {
            // Unknown lets Helper.GetSerializationType decide from the item itself; callers can
            // pass the type to skip that step.
            if (serializationType == SerializationType.Unknown)
            {
                serializationType = Helper.GetSerializationType(item);
            }

            // Reference types are deduplicated into _resources and recorded as a
            // ResourceReference, while anything else is stored inline in _dataValues.
            if (serializationType == SerializationType.ReferenceType)
            {
                IResourceItem resourceItem;
                var resourceIndex = FindResourceIndex(item, out resourceItem);
                // Already registered by an earlier Serialize or AddResourceValue call, so only
                // another reference to the same index is added.
                if (resourceIndex >= 0)
                {
                    // use resource registered previously
                    _dataReferences.Add(new ResourceReference(resourceIndex));
                    return;
                }

                var type = item.GetType();

                var serializationData = CreateSerializationData(item, false, type);
                // The index is reserved and the entry registered before the item's content is
                // serialized, so nested resources written by the serializator get higher indices.
                resourceIndex = _currentResourceIndex++;

                if (resourceItem == null)
                    _resources.Add(serializationData.GetHashCode(), new SingleResourceItem(serializationData, resourceIndex));
                else
                    _resources[serializationData.GetHashCode()] = resourceItem.Add(serializationData, resourceIndex);

                var serializator = default(ISerializator);

                // Order of lookup: a registered serializator, then ISerializable, then the
                // built-in list, array and dictionary serializators.
                if (Serializators.TryGetValue(type, out serializator))
                {
                    serializator.Serialize(item, serializationData);
                }
                else
                {
                    // Types that are not ISerializable are matched by name below: List<int> has a
                    // FullName starting with System.Collections.Generic.List`1, and int[] has the
                    // FullName System.Int32[].
                    if (item is ISerializable)
                    {
                        (item as ISerializable).Serialize(serializationData);
                    }
                    else
                    {
                        // add serializators for lists and arrays
                        if (type.FullName.StartsWith("System.Collections.Generic.List`1") || type.FullName.EndsWith("[]"))
                            serializator = Serializators[type] = new ArraySerializator();
                        else
                        {
                            // Dictionary<TKey, TValue> is matched the same way, by the FullName
                            // prefix System.Collections.Generic.Dictionary`2.
                            if (type.FullName.StartsWith("System.Collections.Generic.Dictionary`2"))
                                serializator = Serializators[type] = new DictionarySerializator();
                        }

                        // A serializator made above is cached in Serializators, so later items of
                        // that type take the first lookup; any other type ends in the exception.
                        if (serializator != null)
                            serializator.Serialize(item, serializationData);
                        else
                            throw new InvalidOperationException(string.Format("Unable to serialize item. Item type: {0}.", type.FullName));
                    }
                }

                // Added only after the content is serialized, so the exception path above adds no
                // reference.
                _dataReferences.Add(new ResourceReference(resourceIndex));
            }
            else
            {
                // Non-reference items go through SerializationData.EnsureSerializable with this
                // writer, and the result is written later under Data.
                _dataValues.Add(SerializationData.EnsureSerializable(item, this));
            }
        }

        /// <summary>
        /// Saves value to xml stream.
        /// </summary>
        public void SerializePropertyValue(object item, XmlWriter writer, string propertyName)
        {
            // Null writes nothing, so a null property is absent from the XML instead of marked.
            if (item == null)
            {
                return;
            }

            if (item is ISerializationData)
            {
                // Wrappers carry their own type name and counts and are written by
                // SerializeDataItem.
                SerializeDataItem(item as SerializationData, writer, propertyName);
            }
            else
            {
                writer.WriteStartElement("Value");

                if (!string.IsNullOrEmpty(propertyName))
                    writer.WriteAttributeString("PropertyName", propertyName);

                var type = item.GetType();
                // Type.ToString() gives the full type name, for example System.Int32 for an int.
                var typeString = type.ToString();
                writer.WriteAttributeString("Type", typeString);

                var xmlWriter = default(IXmlWriter);

                // Writers are looked up by exact runtime type; an enum with no writer gets one
                // from Helper.AddEnumXmlWriter.
                if (!XmlWriters.TryGetValue(type, out xmlWriter))
                {
                    if (type.IsEnum)
                    {
                        xmlWriter = Helper.AddEnumXmlWriter(this, type);
                    }
                }

                // A per-type writer comes first, then FallbackXmlWriter; with neither,
                // InvalidOperationException is thrown.
                if (xmlWriter != null)
                {
                    xmlWriter.WriteXML(item, this, writer);
                }
                else if (FallbackXmlWriter != null)
                {
                    FallbackXmlWriter.WriteXML(item, this, writer);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Cant serialize item : {0}.", typeString));
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Clears class data (resources, values etc.)
        /// </summary>
        public void Clear()
        {
            // Resets gathered data and both index counters; Serializators, XmlWriters,
            // EqualityComparers and the BinaryDataStream content are kept, and
            // ClearBinaryDataStreamContent empties the stream separately.
            _resources.Clear();
            _dataValues.Clear();
            _dataReferences.Clear();
            _currentResourceIndex = 0;
            _currentExternalBinaryDataIndex = 0;
        }

        public void ClearBinaryDataStreamContent()
        {
            if (BinaryDataStream != null)
            {
                // Rewinds before truncating, so the next block is written at offset 0.
                BinaryDataStream.Seek(0, SeekOrigin.Begin);
                BinaryDataStream.SetLength(0);
            }
        }

        /// <summary>
        /// Finds the index of resource given by value or serialization data.
        /// </summary>
        public int FindResourceIndex(object resource)
        {
            IResourceItem resourceItem;
            var resourceIndex = FindResourceIndex(resource, out resourceItem);
            // No bucket, or no equal item in it, gives -1.
            if (resourceItem != null && resourceIndex >= 0)
            {
                return resourceIndex;
            }
            else
            {
                return -1;
            }
        }

        public void WriteBinaryData(byte[] data, XmlWriter xmlWriter, bool addCountAttribute)
        {
            // Only arrays longer than 8 bytes go to the stream: an 8-byte array is inlined as
            // base64, while a 9-byte one is written externally.
            if (BinaryDataStream != null && data.Length > 8)
            {
                // Each external block is its length taken from data.Length as 4 bytes, followed by
                // the bytes themselves.
                FastBitConverter.GetBytes(data.Length, _countBytes, 0);
                BinaryDataStream.Write(_countBytes, 0, _countBytes.Length);
                BinaryDataStream.Write(data, 0, data.Length);
                // The XML keeps only the block's sequence number: the first external block is 0,
                // the next is 1, and so on until Clear.
                xmlWriter.WriteAttributeString(BinaryDataIndex, _currentExternalBinaryDataIndex.ToString(Culture));
                ++_currentExternalBinaryDataIndex;
            }
            else
            {
                // Count is written only when the caller asks for it; external blocks never get it,
                // since their length is in the prefix.
                if (addCountAttribute)
                {
                    xmlWriter.WriteAttributeString("Count", data.Length.ToString(Culture));
                }
                xmlWriter.WriteBase64(data, 0, data.Length);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void DoWrite(XmlTextWriter writer)
        {
            ValidationHelper.ValidateNonNullArgument(writer, "writer");

            // Indented output with one Content root holding Metadata with the version, then
            // Resources, then Data, in that order.
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("Content");

            //write version
            writer.WriteStartElement("Metadata");
            WriteVersion(writer);
            writer.WriteEndElement();

            //write resources
            WriteResources(writer);

            //write values
            WriteData(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Creates wrapper over item which will be serialized.
        /// This wrapper allows serializator to write additional metadata.
        /// </summary>
        /// <param name="addToList">true = adds to the list of serialized items</param>
        private ISerializationData CreateSerializationData(object item, bool addToList, Type itemType = null)
        {
            // Every call in this class passes addToList as false, so wrappers are stored through
            // _resources, not _dataValues.
            var serializationData = new SerializationData(this, item, itemType);
            if (addToList)
                _dataValues.Add(serializationData);
            return serializationData;
        }

        private void SerializeDataItem(ISerializationData serializationData, XmlWriter writer, string propertyName)
        {
            if (CanReshufleListElements)
                serializationData.PrepareSerialization();

            writer.WriteStartElement("Value");
            writer.WriteAttributeString("Type", serializationData.ItemTypeName);
            // Count attributes are left out when zero, so a wrapper with no content gets none.
            if (serializationData.DataCount > 0)
                writer.WriteAttributeString("DataCount", serializationData.DataCount.ToString());
            if (serializationData.ResourceCount > 0)
                writer.WriteAttributeString("ResourceCount", serializationData.ResourceCount.ToString());
            if (!string.IsNullOrEmpty(propertyName))
                writer.WriteAttributeString("PropertyName", propertyName);

            // These extra attributes must also come before the child elements written below,
            // because XmlWriter accepts attributes only before content.
            if (serializationData.HasAttributes)
            {
                foreach (var item in serializationData.Attributes)
                    writer.WriteAttributeString(item.Key, item.Value);
            }

            // resource references first
            foreach (var resourceReference in serializationData.ResourceData)
                SerializeDataReference(resourceReference, writer);

            // than values
            foreach (var data in serializationData.Data)
                SerializePropertyValue(data.Item2, writer, data.Item1);

            writer.WriteEndElement();
        }

        private void SerializeDataReference(ResourceReference resourceReference, XmlWriter writer)
        {
            writer.WriteStartElement("ResourceReference");
            // A reference carries only the index; the resource's content is written once under
            // Resources.
            writer.WriteAttributeString("Id", resourceReference.ResourceIndex.ToString(Culture));
            if (!string.IsNullOrEmpty(resourceReference.PropertyName))
                writer.WriteAttributeString("PropertyName", resourceReference.PropertyName);
            writer.WriteEndElement();
        }

        private int FindResourceIndex(object item, out IResourceItem resourceItem)
        {
            // Wrappers are unwrapped so the lookup uses the same object that Find compares
            // against.
            if (item is ISerializationData)
                item = (item as ISerializationData).SerializedItem;

            // The hash code picks the bucket, and the bucket's Find then checks real equality with
            // CompareResources.
            if (_resources.TryGetValue(item.GetHashCode(), out resourceItem))
                return resourceItem.Find(item, CompareResources);

            return -1;
        }

        private void WriteVersion(XmlWriter writer)
        {
            writer.WriteStartElement("Version");
            // CurrentVersion, 65 here, marks the data format of the document.
            writer.WriteValue(CurrentVersion);
            writer.WriteEndElement();
        }

        private void WriteResources(XmlWriter writer)
        {
            writer.WriteStartElement("Resources");
            // Count is _currentResourceIndex, the number of indices handed out since the last
            // Clear.
            writer.WriteAttributeString("Count", _currentResourceIndex.ToString(Culture));

            // Dictionary order is not index order, so each Resource element carries its own Id.
            foreach (var item in _resources.Values)
                item.WriteXml(this, writer);

            writer.WriteEndElement();
        }

        private void WriteData(XmlWriter writer)
        {
            // Count covers both the inline values and the top-level references.
            var dataLength = _dataValues.Count + _dataReferences.Count;

            writer.WriteStartElement("Data");
            writer.WriteAttributeString("Count", dataLength.ToString(Culture));

            foreach (var item in _dataValues)
            {
                if (item is ISerializationData)
                    SerializeDataItem(item as ISerializationData, writer, null);
                else
                    SerializePropertyValue(item, writer, null);
            }

            // References follow all inline values whatever the call order was: serializing a list
            // and then an int writes the int first.
            foreach (var dataReference in _dataReferences)
                SerializeDataReference(dataReference, writer);

            writer.WriteEndElement();
        }

        private bool CompareResources(object first, object second)
        {
            // Reference-equal items, two nulls included, match without any comparer.
            if (first == second)
                return true;

            // Rejects a null first item, or a pair where exactly one side is null.
            if (first == null || first == null ^ second == null)
                return false;

            var type = first.GetType();
            // The second item must be an instance of the first item's runtime type, so a string
            // never matches a Uri.
            if (!type.IsInstanceOfType(second))
                return false;

            var comparison = default(EqualityComparison<object>);

            // Types with no comparer match only by reference, which was checked above.
            if (EqualityComparers.TryGetValue(type, out comparison))
                return comparison(first, second);

            return false;
        }

        #endregion Private Methods
    }
}
