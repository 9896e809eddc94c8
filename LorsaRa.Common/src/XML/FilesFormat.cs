/*
 * Rebuilds objects from an XML document made of a Metadata section (format version), a Resources
 * table and a Data list. Read clears all state, then streams the document once: it checks the
 * version, runs the registered initializers, and stores resources as unactivated deserialization
 * data and top-level data as activated objects or resource ids. Deserialize then turns the stored
 * data into objects and returns data values first, then resolved references. Objects are built by
 * activators, and primitive or enum values by XML parsers; both are found by type name and cached
 * per read. After all objects exist, each IDeserializable gets OnActivated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Collections;
using LorsaRa.Common.Collections;
using System.Reflection.Emit;

namespace LorsaRa.Common.XML
{
	/// <summary>
	/// The main class which deserializes an object
	/// </summary>
	/// <example>Sample code that deserializes an existing xml file and deserializes any data inside.
	/// <code>
	/// XmlTextReader xmlReader = new XmlTextReader("MyXMLFile.xml");
	/// if (xmlReader != null)
	/// {
	///     Reader reader = new Reader();
	///     reader.Read(xmlReader);
	///     var clasesInside = reader.Deserialize();
	/// }
	/// </code>
	/// </example>
	public class Reader : IReader
	{
		#region Nested types

		/// <summary>
		/// Carries the DynamicProperties owner, the property name and the value that could not be
		/// assigned, so a handler can inspect or retry the assignment.
		/// </summary>
		public class DynamicPropertydeserializationException : DeserializationException
		{
			public DynamicPropertydeserializationException(DynamicProperties owner, string propertyName, object value)
				: base("Can't find property named: " + propertyName + ".")
			{
				this.Owner = owner;
				this.PropertyName = propertyName;
				this.Value = value;
			}

			public DynamicProperties Owner { get; private set; }
			public string PropertyName { get; private set; }
			public object Value { get; private set; }

		}

		#endregion Nested types

		public Reader()
		{
			_dataValues = new List<object>();
			_dataReferences = new List<int>();
			_xmlParsers = new Dictionary<string, IXmlParser>();
			_activators = new Dictionary<string, IObjectActivator>();
            Initializators = new List<Action<IReader>>();
			Exceptions = new List<Exception>();
		}
		/// <summary>
		/// Numbers are always read with the invariant culture, whatever the current thread culture
		/// is.
		/// </summary>
		public CultureInfo Culture { get { return CultureInfo.InvariantCulture; } }
		public Dictionary<string, IXmlParser> XmlParsers { get { return _xmlParsers; } }
		public Dictionary<string, IObjectActivator> Activators { get { return _activators; } }
		/// <summary>
		/// Set from the Metadata Version element during Read; it picks which migrations run on the
		/// activator and parser tables.
		/// </summary>
		public int Version { get; private set; }
		/// <summary>
		/// Zero or less turns the check off; otherwise a document with a lower version is cleared
		/// and nothing is read after its Version element.
		/// </summary>
		public int MinimalSupportedVersion { get; set; }
		public List<byte[]> BinaryData { get; set; }
		public List<Exception> Exceptions { get; private set; }

		/// <summary>
	    /// Returns a value from a resource.
	    /// </summary>
	    /// <param name="id">resource id</param>
	    /// <param name="value">the referenced object</param>
	    /// <returns>Returns true if the object was created successfully, otherwise false.</returns>
	    /// <remarks>This function tries to create object if it was not created already and if deserialization of the object failed it logs <see cref="ApplicationLog"/> the exception and returns false.</remarks>
		public bool GetResourceValue(int id, out object value)
		{
			// Resources are kept unactivated until first asked for, so any resource can refer to
			// any other, whatever their order in the file.
			value = _resources[id];
            if (value == _invalidObject)
            {
                value = null;
                return false;
            }
            if (value is IDeserializationData deserializationData)
            {
                try
                {
                    // Activate writes the new object back into the _resources slot before filling
                    // its properties, so later lookups of this id return the same instance and are
                    // not activated again.
                    value = Activate(deserializationData, _resources, id);
                }
                catch (Exception e)
                {
                    ApplicationLog.Instance.AddException(e);
                    value = null;
                    Exceptions.Add(e);
                    return false;
                }
            }
			return true;
		}
		/// <summary>
		/// Initializators and ItemActivated handlers are kept, but activators and parsers
		/// registered by hand are dropped, so they must be added again through an initializer.
		/// </summary>
		public void Clear()
		{
			_resources = null;
			_dataValues.Clear();
			_dataReferences.Clear();
			_deserializedItems.Clear();
			_activators.Clear();
			_xmlParsers.Clear();
			Exceptions.Clear();
		}
        public void Read(XmlTextReader reader)
        {
            Clear();
            DoRead(reader);
        }
		public object[] Deserialize()
		{
			// Sized for every entry; references that fail to resolve are skipped and leave null
			// slots at the end of the array.
			var result = new object[_dataValues.Count + _dataReferences.Count];

			//Activate deserialization data
			int index = 0;
			for (int cntData = 0; cntData < _dataValues.Count; cntData++)
			{
				if (_dataValues[cntData] is IDeserializationData)
				{
					// The activated object replaces its data in _dataValues.
					result[index++] = Activate(_dataValues[cntData] as IDeserializationData, _dataValues, cntData);
				}
				else result[index++] = _dataValues[cntData];
			}

			//Get data values
			foreach (var dataRef in _dataReferences)
			{
				Object value;
				if (GetResourceValue(dataRef, out value))
				{
					result[index++] = value;
				}
			}

			//Let deserialized items know that they are deserialized
			foreach (var item in _deserializedItems)
			{
				try
				{
					item.OnActivated(this);
				}
				catch (Exception e)
				{
					Exceptions.Add(e);
					ApplicationLog.Instance.AddException(e);
				}
			}
			// Cleared so a second call does not notify the same items again.
			_deserializedItems.Clear();
			return result;
		}
		public bool DeserializeXmlValue(XmlReader reader, bool activate, out object value)
		{
			// Called both on the Value element and on Resource elements, which is why the reader
			// is first moved to the Value element before its attributes are read.
			Helper.ReadUntilElement(reader, "Value");

			String type = reader.GetAttribute("Type");

			value = null;
			// A Value with no Type attribute stands for null and counts as success.
			if (String.IsNullOrEmpty(type)) return true;

			IXmlParser xmlParser;
			// A type with no registered parser and no count attributes is tried as an enum; the
			// new EnumXMLParser is cached under the type name for later values of that type.
			if (!XmlParsers.TryGetValue(type, out xmlParser) && reader.GetAttribute("DataCount") == null && reader.GetAttribute("ResourceCount") == null && reader.GetAttribute("Count") == null)
			{
				var enumType = GetType(type);
				if (enumType != null && enumType.IsEnum)
				{
					XmlParsers[type] = xmlParser = new EnumXMLParser(enumType);
				}
			}

			if (xmlParser != null)
			{
				try
				{
					value = xmlParser.ParseXml(this, reader);
					OnActivated(value);
				}
				catch (Exception e)
				{
					Exceptions.Add(e);
					ApplicationLog.Instance.AddException(e);
					value = null;
					// On failure the exception is recorded and false is returned, so callers skip
					// this value instead of ending the whole read.
					return false;
				}
			}
			else
			{
				try
				{
					var deserializationData = ParseDeserializationData(reader, type);
					// When activate is false (resources), the raw data is returned and activated
					// later by GetResourceValue.
					if (activate) value = Activate(deserializationData);
					else value = deserializationData;
				}
				catch (Exception e)
				{
					Exceptions.Add(e);
					ApplicationLog.Instance.AddException(e);
					value = null;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Collects a composite value: its counts from attributes, then each child
		/// ResourceReference as a resource link and each child Value as a property value or a list
		/// or dictionary element.
		/// </summary>
		private IDeserializationData ParseDeserializationData(XmlReader xmlReader, string typeName)
		{
			int dataCount = 0;
            int resourceCount = 0;
            var attributeValue = xmlReader.GetAttribute("DataCount");
            if (attributeValue != null) dataCount = Int32.Parse(attributeValue);
            attributeValue = xmlReader.GetAttribute("ResourceCount");
            if (attributeValue != null) resourceCount = Int32.Parse(attributeValue);

            DeserializationData data = new DeserializationData(this, typeName, dataCount, resourceCount);

			attributeValue = xmlReader.GetAttribute("Count");
			if (attributeValue != null) data.CollectionCount = Int32.Parse(attributeValue);

			attributeValue = xmlReader.GetAttribute("ReadOnlyValueAccess");
			if (attributeValue != null) data.IsReadOnlyValueAccess = Boolean.Parse(attributeValue);

			// Only descendants of the current element are read; the loop ends when the reader
			// comes back to this depth, at the closing tag.
			int depth = xmlReader.Depth; // save current depth, because we dont wont to leave current element

			while (xmlReader.Read() && depth < xmlReader.Depth)
			{
				var readerNodeType = xmlReader.NodeType;
				if (readerNodeType != XmlNodeType.EndElement && readerNodeType != XmlNodeType.Whitespace && readerNodeType != XmlNodeType.Comment)
				{
					string nodeName = xmlReader.Name;
					if (nodeName == "ResourceReference")
					{
						data.AddResource(Convert.ToInt32(xmlReader.GetAttribute("Id"), Culture), xmlReader.GetAttribute("PropertyName"));
					}
					else if (nodeName == "Value")
					{
						String propertyName = xmlReader.GetAttribute("PropertyName");
						object value;
						// Nested values are activated at once; a nested value that fails is left
						// out and the parent is still built.
						if (DeserializeXmlValue(xmlReader, true, out value))
						{
							if (propertyName == null)
							{
								if (value is DictionaryElement)
								{
									data.AddDictionaryElement(value as DictionaryElement);
								}
								else if (value is ListElement)
								{
									data.AddListElement(value as ListElement);
								}
								else throw new DeserializationException("PropertyName can be null only for DictionaryElement or ListElement.");
							}
							else data.AddValue(value, propertyName);
						}
					}
				}
			}
			// Called once all children are added, before any activator sees the data.
			data.DeserializationCompleted();
			return data;
		}

		/// <summary>
		/// Passing activatedItems and index stores the created object in that list before
		/// FillProperties runs.
		/// </summary>
		private object Activate(IDeserializationData deserializationData, IList<object> activatedItems = null, int index = -1)
		{
			object item;
			var activator = GetActivator(deserializationData.ItemTypeName);
			if (activator != null)
			{
				item = activator.CreateObject(deserializationData);
				if (activatedItems != null) activatedItems[index] = item;
				// Activators with CanFillProperties false must set everything up in CreateObject.
				if (activator.CanFillProperties) activator.FillProperties(deserializationData, item);
			}
			else throw new DeserializationException($"Cant activate item of type : {deserializationData.ItemTypeName}.");
			if (item is IDeserializable deserializable) _deserializedItems.Add(deserializable);
			OnActivated(item);
			return item;
		}
		private IObjectActivator GetActivator(string itemType)
		{
			// Activators are found lazily by the serialized type name and cached for the rest of
			// the read.
			if (!Activators.TryGetValue(itemType, out var activator))
			{
				//we cant find activator -> try to initialize it
				try
				{
					if (itemType.StartsWith("System.Collections.Generic.List`1"))
					{
						// The prefix is 33 characters, so index 34 skips it and the opening
						// bracket; for "System.Collections.Generic.List`1[System.Int32]" (length
						// 47) Substring(34, 12) gives "System.Int32".
						var valueType = GetType(itemType.Substring(34, itemType.Length - 35));
						if (valueType != null)
						{
							Activators[itemType] = activator = new ListActivator(valueType);
						}
					}
					else if (itemType.EndsWith("[]"))
					{
						var elementType = GetType(itemType.Substring(0, itemType.Length - 2));
						if (elementType != null)
						{
							Activators[itemType] = activator = new ArrayActivator(elementType);
						}
					}
					else if (itemType.StartsWith("LorsaRa.Common.Collections.NotifyChangeList`1"))
					{
						// The prefix is 45 characters, so index 46 starts after the opening
						// bracket and the length drops both brackets, as for List`1 above.
						var valueType = GetType(itemType.Substring(46, itemType.Length - 47));
						if (valueType != null)
						{
							Activators[itemType] = activator = new NotifyChangeListActivator(valueType);
						}
					}
					else
					{
						// Any other type must supply its own activator as a nested type named
						// Activator, for example "MyNs.Shape+Activator".
						activator = InitializeActivator(itemType + "+Activator");
						if (activator != null)
						{
							Activators[itemType] = activator;
						}
					}
				}
				catch { }
			}
			return activator;
		}
		private void OnActivated(object item)
		{
			// A single args instance is reused for every notification, so handlers must not keep
			// it; its Item is overwritten on the next call.
			if (ItemActivated != null && !(item is ListElement) && !(item is DictionaryElement))
			{
				_itemActivatedArgs.Item = item;
				ItemActivated(this, _itemActivatedArgs);
			}
		}
		private void DoRead(XmlTextReader reader)
		{
			// Returns quietly on a null reader, leaving the state that Read just cleared.
			if (TypeHelper.IsNull(reader)) return;

			try
			{
				// The reader is disposed here, including on early return or exception, so it
				// cannot be used after Read.
				using (reader)
				{
					while (reader.Read())
					{
						String elementName = reader.Name;
						if (elementName == "Metadata")
						{
							int depth = reader.Depth;
							while (reader.Read() && depth < reader.Depth)
							{
								var readerNodeType = reader.NodeType;
								if (readerNodeType != XmlNodeType.EndElement && readerNodeType != XmlNodeType.Whitespace && readerNodeType != XmlNodeType.Comment)
								{
									elementName = reader.Name;
									if (elementName == "Version")
									{
										// Moves to the text node inside Version to read its
										// number.
										reader.Read();
										Version = Int32.Parse(reader.Value);
										if (MinimalSupportedVersion > 0 && Version < MinimalSupportedVersion)
										{
											Clear();
											return;
										}
										//always clear temp data
										Activators.Clear();
										XmlParsers.Clear();
										//initialize
										foreach (var action in Initializators) action(this);
										//handle deprecated activators
										if (Version < 3) Helper.MirgrateFromVersion2To3(Activators, XmlParsers);
										if (Version < 32) Helper.MigrateToVersion32(Activators);
									}
								}
							}
						}
						else if (elementName == "Resources")
						{
							// With no Count, or a Count of zero, no resource table is created and
							// the Resource elements are not read.
							int count = Convert.ToInt32(reader.GetAttribute("Count"), Culture);
							if (count > 0)
							{
								_resources = new Object[count];
								int depth = reader.Depth;
								while (reader.Read() && depth < reader.Depth)
								{
									var readerNodeType = reader.NodeType;
									if (readerNodeType != XmlNodeType.EndElement && readerNodeType != XmlNodeType.Whitespace && readerNodeType != XmlNodeType.Comment)
									{
										elementName = reader.Name;
										if (elementName == "Resource")
										{
											Object value;
											// The id is taken from the first attribute and used as
											// a direct index, so it must be below Count.
											int id = int.Parse(reader.GetAttribute(0));
											if (DeserializeXmlValue(reader, false, out value))
											{
												_resources[id] = value;
											}
											else
											{
												// A failed resource gets the shared marker so
												// GetResourceValue returns false for it instead of
												// trying again.
												_resources[id] = _invalidObject;
											}
										}
									}
								}
							}
						}
						else if (elementName == "Data")
						{
							// Count only presizes the list; the real entries are the Value
							// elements that deserialize.
							_dataValues.Capacity = Convert.ToInt32(reader.GetAttribute("Count"), Culture);
							int depth = reader.Depth;
							while (reader.Read() && depth < reader.Depth)
							{
								var readerNodeType = reader.NodeType;
								if (readerNodeType != XmlNodeType.EndElement && readerNodeType != XmlNodeType.Whitespace && readerNodeType != XmlNodeType.Comment)
								{
									elementName = reader.Name;
									if (elementName == "Value")
									{
										object value;
										if (DeserializeXmlValue(reader, true, out value))
										{
											_dataValues.Add(value);
										}
									}
									else if (elementName == "ResourceReference")
									{
										var resourceId = Convert.ToInt32(reader.GetAttribute("Id"), Culture);
										// Only the id is stored; it is resolved when Deserialize
										// calls GetResourceValue.
										_dataReferences.Add(resourceId);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// A missing file is ignored; any other error is logged, wipes the partly read
				// state and is thrown again.
				if (!(e is System.IO.FileNotFoundException))
				{
					Exceptions.Add(e);
					ApplicationLog.Instance.AddException(e);
					Clear();
					throw;
				}
			}
		}
		/// <summary>
		/// Finds a type by full name in any loaded assembly. A bracketed part is read as
		/// comma-separated generic arguments resolved one by one, so "Ns.Box`1[System.Int32]"
		/// becomes Ns.Box`1 closed over Int32; empty brackets are left in the name.
		/// </summary>
		private static Type GetType(string typeName)
		{
			Type[] genericArguments = null;
			int argumentStart = typeName.IndexOf("[");
			if (argumentStart > 0)
			{
				int argumentEnd = typeName.IndexOf("]", argumentStart);
				if (argumentEnd > argumentStart + 1)
				{
					genericArguments = typeName.Substring(argumentStart + 1, argumentEnd - argumentStart - 1).Split(',').Select(GetType).ToArray();
					string baseName = typeName.Substring(0, argumentStart);
					// Keeps any text after the closing bracket, such as a trailing array suffix.
					if (argumentEnd < typeName.Length - 1) typeName = baseName + typeName.Substring(argumentEnd + 1);
					else typeName = baseName;
				}
			}

			var assemblies = AppDomain.CurrentDomain?.GetAssemblies();
			if (assemblies == null) return null;
			foreach (var assembly in assemblies)
			{
				try
				{
					var type = assembly.GetType(typeName);
					if (type != null)
					{
						if (genericArguments != null) return type.MakeGenericType(genericArguments);
						return type;
					}
				}
				catch { }
			}
			return null;
		}
		private static IObjectActivator InitializeActivator(string activatorTypeName)
		{
			var activatorType = GetType(activatorTypeName);
			// The activator needs a parameterless constructor.
			if (activatorType != null && typeof(IObjectActivator).IsAssignableFrom(activatorType)) return Activator.CreateInstance(activatorType) as IObjectActivator;
			return null;
		}

        /// <summary>
        /// Raised for every activated or parsed value apart from list and dictionary elements.
        /// </summary>
        public EventHandler<ItemActivatedArgs> ItemActivated;

		public class ItemActivatedArgs : EventArgs
		{
			public ItemActivatedArgs(Object item)
			{
				_item = item;
			}
			public Object Item { get { return _item; } internal set { _item = value; } }
			private Object _item;
		}

		private Object[] _resources;
		private List<Object> _dataValues;
		private List<int> _dataReferences;
		private List<IDeserializable> _deserializedItems = new List<IDeserializable>();

		private Dictionary<string, IXmlParser> _xmlParsers;
		private Dictionary<string, IObjectActivator> _activators;

		private ItemActivatedArgs _itemActivatedArgs = new ItemActivatedArgs(null);

		/// <summary>
		/// Marks resource slots whose XML could not be deserialized, kept apart from a valid null
		/// value.
		/// </summary>
		private static object _invalidObject = new object();

        public class DeserializationException : InvalidOperationException
        {
            public DeserializationException(string message) : base(message)
            {
            }
        }
        public List<Action<IReader>> Initializators { get; private set; }
    }

    /// <summary>
    /// Pairs a resource table index with the property that should get the resolved value.
    /// </summary>
    public struct ResourceReference
    {
        public ResourceReference(int resourceIndex, string propertyName = null)
        {
            _resourceIndex = resourceIndex;
            _propertyName = propertyName;
        }
        public int ResourceIndex { get { return _resourceIndex; } }
        public string PropertyName { get { return _propertyName; } }

        private int _resourceIndex;
        private string _propertyName;
    }
}
