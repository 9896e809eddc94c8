/*
 * Writes a dictionary into serialization data as a Count attribute, a ReadOnlyValueAccess flag and
 * one DictionaryElement per entry. Both public Serialize overloads follow the same steps. They
 * record the attributes, settle how keys and values are stored, then walk the keys and let SetKey
 * and SetValue fill each element before it is added. A key or value is stored either inline as a
 * serializable value or as an index returned by the writer's resource list. When the kind is still
 * Unknown, it is chosen for each entry from the object itself.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Collections.Concurrent;

#endregion //Using Directives

namespace LorsaRa.Common.XML
{
    public class DictionarySerializator
        : ISerializator
    {

        #region Methods

        public DictionarySerializator()
        {
        }

        public virtual void Serialize(object item, ISerializationData data)
        {
            // A non-dictionary item becomes null through the as cast, and nothing is written. Both
            // kinds start as Unknown so they are worked out below.
            Serialize(item as IDictionary, data, true, SerializationType.Unknown, SerializationType.Unknown);
        }


        public static void Serialize(IDictionary dictionary, ISerializationData data, bool readOnlyValueAccess, SerializationType keySerializationType, SerializationType valueSerializationType)
        {
            if (dictionary == null)
                return;

            int dictionaryCount = dictionary.Count;

            // Count is formatted with the writer's culture and is written even for an empty
            // dictionary, in which case no elements follow.
            data.Attributes["Count"] = dictionaryCount.ToString(data.Writer.Culture);
            data.Attributes["ReadOnlyValueAccess"] = readOnlyValueAccess.ToString();

            if (dictionaryCount > 0)
            {
                Type[] args = null;

                // Only kinds not passed in are inferred. For Dictionary<string, int> the generic
                // arguments are [string, int], so args[0] gives the key kind and args[1] the value
                // kind; a non-generic Hashtable has none, which leaves both kinds Unknown.
                if (keySerializationType == SerializationType.Unknown)
                {
                    //Wurde das nicht gesetzt, dann nehme ich es aus dem generische Argument
                    args = dictionary.GetType().GetGenericArguments();

                    if (args.Length > 0)
                        keySerializationType = Helper.GetTypeSerializationType(args[0]);
                }

                if (valueSerializationType == SerializationType.Unknown)
                {
                    // args is fetched only once and reused when the key branch has already read
                    // it.
                    if (args == null)
                        args = dictionary.GetType().GetGenericArguments();

                    if (args.Length > 1)
                        valueSerializationType = Helper.GetTypeSerializationType(args[1]);
                }

                foreach (var key in dictionary.Keys)
                {
                    DictionaryElement element = new DictionaryElement();
                    SetKey(element, key, data, keySerializationType);
                    SetValue(element, dictionary[key], data, valueSerializationType);

                    data.AddDictionaryElement(element);
                }
            }


        }
        public static void Serialize<K, V>(IDictionary<K, V> dictionary, ISerializationData data, bool readOnlyValueAccess, SerializationType keySerializationType, SerializationType valueSerializationType)
        {
            if (dictionary == null)
                return;

            int dictionaryCount = dictionary.Count;

            data.Attributes["Count"] = dictionaryCount.ToString(data.Writer.Culture);
            data.Attributes["ReadOnlyValueAccess"] = readOnlyValueAccess.ToString();

            if (dictionaryCount > 0)
            {
                // In the generic overload the kinds come from K and V through Helper rather than
                // from reflection; default(K) is null for reference types.
                if (keySerializationType == SerializationType.Unknown)
                    keySerializationType = Helper.GetSerializationType<K>(default(K));

                if (valueSerializationType == SerializationType.Unknown)
                    valueSerializationType = Helper.GetSerializationType<V>(default(V));

                foreach (var key in dictionary.Keys)
                {
                    DictionaryElement element = new DictionaryElement();
                    SetKey(element, key, data, keySerializationType);
                    SetValue(element, dictionary[key], data, valueSerializationType);

                    data.AddDictionaryElement(element);
                }
            }
        }


        private static void SetKey(DictionaryElement element, object key, ISerializationData data, SerializationType serializationType)
        {
            if (serializationType == SerializationType.ReferenceType)
            {
                // The element keeps only the index returned by the writer's resource list, not the
                // key itself.
                element.KeyResourceIndex = data.Writer.AddResourceValue(key);
            }
            else if (serializationType == SerializationType.Value)
            {
                element.Key = SerializationData.EnsureSerializable(key, data.Writer);
                // -1 marks the key as stored inline rather than as a resource.
                element.KeyResourceIndex = -1;
            }
            else
            {
                // Any other kind is resolved from the key's runtime object, and the call repeats
                // with that kind.
                SetKey(element, key, data, Helper.GetSerializationType<object>(key));
            }
        }
        private static void SetValue(DictionaryElement element, object value, ISerializationData data, SerializationType serializationType)
        {
            if (serializationType == SerializationType.ReferenceType)
            {
                element.ValueResourceIndex = data.Writer.AddResourceValue(value);
            }
            else if (serializationType == SerializationType.Value)
            {
                element.Value = SerializationData.EnsureSerializable(value, data.Writer);
                element.ValueResourceIndex = -1;
            }
            else
            {
                // This is the same fallback as in SetKey, decided separately for each value.
                SetValue(element, value, data, Helper.GetSerializationType<object>(value));
            }
        }



        #endregion Methods
    }
}
