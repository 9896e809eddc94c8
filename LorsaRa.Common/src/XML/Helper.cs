using LorsaRa.Common.Collections;
using static LorsaRa.Common.Collections.DynamicProperty;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Static class helper for XML to/from object processing.
    /// </summary>
    public static class Helper
    {
        public const string MetadataText = "Metadata";
        public const string VersionText = "Version";
        public const string ContentText = "Content";
        public const string ResourcesText = "Resources";
        public const string ResourceText = "Resource";
        public const string CountText = "Count";
        public const string ResourceCountText = "ResourceCount";
        public const string DataCountText = "DataCount";
        public const string ReadOnlyValueAccessText = "ReadOnlyValueAccess";
        public const string IdText = "Id";
        public const string ValueText = "Value";
        public const string KeyText = "Key";
        public const string TypeText = "Type";
        public const string DataText = "Data";
        public const string ResourceReferenceText = "ResourceReference";
        public const string PropertyNameText = "PropertyName";
        public const string ValueResourceIndexText = "ValueResourceIndex";
        public const string KeyIndexText = "KeyIndex";
        public const string KeyResourceIndexText = "KeyResourceIndex";

        #region Xml Serialization\Deserialization

        #region Serializations
        #region System
        /// <summary>
        /// CultureInfo serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateCultureInfoSerializator()
        {
            return new DelegateXmlWriter<CultureInfo>((item, writer, xmlWriter) =>
            {
                xmlWriter.WriteStartElement("CultureInfo");
                // Only the LCID is stored, and it is paired with the CultureInfo parser that
                // rebuilds the culture from this one number.
                xmlWriter.WriteAttributeString("LCID", item.LCID.ToString());
                xmlWriter.WriteEndElement();
            });
        }

        /// <summary>
        /// DateTime serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateDateTimeSerializator()
        {
            return new DelegateXmlWriter<DateTime>((item, writer, xmlWriter) =>
            {
                xmlWriter.WriteStartElement("DateTime");
                // Ticks are written as a whole number. This keeps the value exact, while the Kind
                // of the DateTime is not written.
                xmlWriter.WriteAttributeString("Ticks", item.Ticks.ToString());
                xmlWriter.WriteEndElement();
            });
        }

        /// <summary>
        /// Guid serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateGuidSerializator()
        {
            // The Guid is written as text in the default "D" format, which Guid.Parse reads back.
            return new DelegateXmlWriter<Guid>((item, writer, xmlWriter) => xmlWriter.WriteValue(item.ToString(null, writer.Culture)));
        }

        /// <summary>
        /// string serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateStringSerializator()
        {
            return new DelegateXmlWriter<string>((item, writer, xmlWriter) =>
            {
                // null and empty are written as attributes rather than as text, because no text
                // content cannot tell null from "". The deserializer checks these attributes
                // before reading the text.
                if (item == null)
                {
                    xmlWriter.WriteAttributeString("IsNull", true.ToString());
                }
                else if (item.Length == 0)
                {
                    xmlWriter.WriteAttributeString("IsEmpty", true.ToString());
                }
                else
                {
                    xmlWriter.WriteValue(item);
                }
            });
        }

        /// <summary>
        /// bool serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateBoolSerializator()
        {
            return new DelegateXmlWriter<bool>((item, writer, xmlWriter) => xmlWriter.WriteValue(item.ToString(writer.Culture)));
        }

        /// <summary>
        /// int serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateIntSerializator()
        {
            return new BinaryIntWriter();
        }

        /// <summary>
        /// uint serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateUIntSerializator()
        {
            return new BinaryUIntWriter();
        }

        /// <summary>
        /// long serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateLongSerializator()
        {
            return new BinaryLongWriter();
        }

        /// <summary>
        /// short serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateShortSerializator()
        {
            return new BinaryShortWriter();
        }

        /// <summary>
        /// byte serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateByteSerializator()
        {
            return new DelegateXmlWriter<byte>((item, xmlWriter, writer) => writer.WriteValue(item.ToString(xmlWriter.Culture)));
        }

        /// <summary>
        /// decimal serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateDecimalSerializator()
        {
            return new DelegateXmlWriter<decimal>((item, writer, xmlWriter) => xmlWriter.WriteValue(item.ToString(writer.Culture)));
        }

        /// <summary>
        /// double serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateDoubleSerializator()
        {
            return new BinaryDoubleWriter();
        }

        /// <summary>
        /// float serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateFloatSerializator()
        {
            return new BinaryFloatWriter();
        }

        /// <summary>
        /// Uri serializer
        /// </summary>
        /// <returns>Serializer</returns>
        public static IXmlWriter CreateUriSerializator()
        {
            return new DelegateXmlWriter<Uri>((item, writer, xmlWriter) =>
            {
                xmlWriter.WriteStartElement("Uri");

                // The kind is recorded so that a relative address can be read back. Creating a Uri
                // from relative text without UriKind.Relative would throw.
                xmlWriter.WriteAttributeString("UriKind", item.IsAbsoluteUri ? UriKind.Absolute.ToString() : UriKind.Relative.ToString());
                // OriginalString is written, not the normalized form, so the text reads back
                // exactly as it was given.
                xmlWriter.WriteValue(item.OriginalString);
                xmlWriter.WriteEndElement();

            });
        }

        /// <summary>
        /// Create Version serializator
        /// </summary>
        /// <returns>Serializator</returns>
        public static IXmlWriter CreateVersionSerializator()
        {
            return new DelegateXmlWriter<Version>((version, writer, xmlWriter) =>
            {
                xmlWriter.WriteStartElement(VersionText);
                xmlWriter.WriteAttributeString("Major", version.Major.ToString());
                xmlWriter.WriteAttributeString("Minor", version.Minor.ToString());
                xmlWriter.WriteAttributeString("Build", version.Build.ToString());
                xmlWriter.WriteAttributeString("Revision", version.Revision.ToString());
                xmlWriter.WriteEndElement();
            });
        }

        /// <summary>
        /// Creates tuple serializator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        public static void AddTupleSerializator<T1>(this IWriter writer)
        {
            // The writer registry is keyed by the closed generic Type, while activators are keyed
            // by its ToString() name. Both sides must be registered for a tuple to round-trip.
            writer.Serializators[typeof(Tuple<T1>)] = new TupleSerializator<T1>();
        }

        /// <summary>
        /// Creates tuple serializator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        public static void AddTupleSerializator<T1, T2>(this IWriter writer)
        {
            writer.Serializators[typeof(Tuple<T1, T2>)] = new TupleSerializator<T1, T2>();
        }

        /// <summary>
        /// Creates tuple serializator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <typeparam name="T3">The type of the 3.</typeparam>
        public static void AddTupleSerializator<T1, T2, T3>(this IWriter writer)
        {
            writer.Serializators[typeof(Tuple<T1, T2, T3>)] = new TupleSerializator<T1, T2, T3>();
        }

        /// <summary>
        /// Creates tuple serializator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <typeparam name="T3">The type of the 3.</typeparam>
        /// <typeparam name="T4">The type of the 4.</typeparam>
        public static void AddTupleSerializator<T1, T2, T3, T4>(this IWriter writer)
        {
            writer.Serializators[typeof(Tuple<T1, T2, T3, T4>)] = new TupleSerializator<T1, T2, T3, T4>();
        }

        /// <summary>
        /// Creates the array serializator.
        /// </summary>
        /// <typeparam name="T">array elements type</typeparam>
        /// <param name="writer">IWriter to add serializer.</param>
        public static void AddArraySerializator<T>(this IWriter writer)
        {
            // Arrays, lists and OrderedList all share the untyped ArraySerializator, and the
            // element type is recovered on read by the registered activator.
            writer.Serializators[typeof(T[])] = new ArraySerializator();
        }

        /// <summary>
        /// Adds the list serializator.
        /// </summary>
        /// <typeparam name="T">List elements type</typeparam>
        /// <param name="writer">IWriter to add serializer.</param>
        public static void AddListSerializator<T>(this IWriter writer)
        {
            writer.Serializators[typeof(List<T>)] = new ArraySerializator();
        }

        /// <summary>
        /// Adds the binary list serializator.
        /// </summary>
        /// <typeparam name="T">List elements type</typeparam>
        /// <param name="writer">IWriter to add serializer.</param>
        /// <param name="getBytes">The get bytes.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryListSerializator<T>(this IWriter writer, Action<T, byte[], int> getBytes, int stride) where T : struct
        {
            writer.Serializators[typeof(List<T>)] = new BinaryArraySerializator<T>(getBytes, stride);
        }

        /// <summary>
        /// Adds the binary array serializator.
        /// </summary>
        /// <typeparam name="T">Array elements type</typeparam>
        /// <param name="writer">IWriter to add serializer.</param>
        /// <param name="getBytes">The get bytes.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryArraySerializator<T>(this IWriter writer, Action<T, byte[], int> getBytes, int stride) where T : struct
        {
            writer.Serializators[typeof(T[])] = new BinaryArraySerializator<T>(getBytes, stride);
        }

        /// <summary>
        /// Adds the binary double array serializator.
        /// </summary>
        /// <param name="writer">IWriter instance</param>
        public static void AddBinaryDoubleListSerializator(this IWriter writer)
        {
            writer.Serializators[typeof(List<double>)] = new BinaryArraySerializator<double>((value, buffer, offset) => FastBitConverter.GetBytes(value, buffer, offset), 8);
        }

        /// <summary>
        /// Adds the binary integer array serializator.
        /// </summary>
        /// <param name="writer">IWriter instance</param>
        public static void AddBinaryIntListSerializator(this IWriter writer)
        {
            // Each int takes 4 bytes. This pairs with AddBinaryIntListActivator, which reads with
            // BitConverter.ToInt32.
            writer.Serializators[typeof(List<int>)] = new BinaryArraySerializator<int>((value, buffer, offset) => FastBitConverter.GetBytes(value, buffer, offset), 4);
        }

        /// <summary>
        /// Add NotifyChangeList serializer
        /// </summary>
        /// <typeparam name="T">NotifyChangeList element type</typeparam>
        /// <param name="writer">IWriter instance</param>
        public static void AddNotifyChangeListSerializator<T>(this IWriter writer)
        {
            writer.Serializators[typeof(NotifyChangeList<T>)] = new NotifyChangeList<T>.Serializator();
        }

        /// <summary>
        /// Add binary NotifyChangeList serializator
        /// </summary>
        /// <param name="writer">IWriter instance</param>
        /// <param name="getBytes">The get bytes.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryNotifyChangeListSerializator<T>(this IWriter writer, Action<T, byte[], int> getBytes, int stride)
        {
            writer.Serializators[typeof(NotifyChangeList<T>)] = new NotifyChangeList<T>.BinarySerializator(getBytes, stride);
        }

        /// <summary>
        /// Add NotifyChangeListWithCurrent serializer
        /// </summary>
        /// <typeparam name="T">NotifyChangeListWithCurrent element type</typeparam>
        /// <param name="writer">IWriter instance</param>
        public static void AddNotifyChangeListWithCurrentSerializator<T>(this IWriter writer)
        {
            writer.Serializators[typeof(NotifyChangeListWithCurrent<T>)] = new NotifyChangeListWithCurrent<T>.Serializator();
        }

        /// <summary>
        /// Add OrderedList serializer
        /// </summary>
        /// <typeparam name="T">OrderedList element type</typeparam>
        /// <param name="writer">IWriter instance</param>
        public static void AddOrderedListSerializator<T>(this IWriter writer) where T : IComparable<T>, System.ComponentModel.INotifyPropertyChanged
        {
            writer.Serializators[typeof(OrderedList<T>)] = new ArraySerializator();
        }

        /// <summary>
        /// Add binary OrderedList serializer
        /// </summary>
        /// <typeparam name="T">OrderedList element type</typeparam>
        /// <param name="writer">IWriter to add serializer.</param>
        /// <param name="getBytes">The get bytes.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryOrderedListSerializator<T>(this IWriter writer, Action<T, byte[], int> getBytes, int stride) where T : IComparable<T>, System.ComponentModel.INotifyPropertyChanged
        {
            // OrderedList reuses the NotifyChangeList binary serializator, which matches the
            // binary activator registered for OrderedList.
            writer.Serializators[typeof(OrderedList<T>)] = new NotifyChangeList<T>.BinarySerializator(getBytes, stride);
        }

        /// <summary>
        /// Add ChannelList serializer
        /// </summary>
        /// <typeparam name="T">ChannelList element type</typeparam>
        /// <typeparam name="TId">ChannelList id type</typeparam>
        /// <param name="writer">IWriter instance</param>
        public static void AddChannelListSerializator<T, TId>(this IWriter writer) where TId : IEquatable<TId>
        {
            writer.Serializators[typeof(ChannelList<T, TId>)] = new ChannelList<T, TId>.Serializator();
        }

        public static void AddBinnaryChannelListSerializator<T, TId>(this IWriter writer, Action<T, byte[], int> getBytes, int stride) where TId : IEquatable<TId>
        {
            writer.Serializators[typeof(ChannelList<T, TId>)] = new ChannelList<T, TId>.BinnarySerializator(getBytes, stride);
        }

        public static void AddBinnaryUnalignedChannelListSerializator<T, TId>(this IWriter writer, Func<T, int> getBytesCount, Action<T, byte[], int> addBytes) where TId : IEquatable<TId>
        {
            writer.Serializators[typeof(ChannelList<T, TId>)] = new ChannelList<T, TId>.BinaryUnalignedSerializator(getBytesCount, addBytes);
        }

        /// <summary>
        /// Add serializator for dictionary
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value.</typeparam>
        /// <param name="writer">The writer.</param>
        public static void AddDictionarySerializator<K, V>(this IWriter writer)
        {
            // A later registration for the same type replaces this one, because the indexer
            // overwrites the entry.
            writer.Serializators[typeof(Dictionary<K, V>)] = new DictionarySerializator();
        }
        #endregion System

        #region Common
        #region Collections
        /// <summary>
        /// Adds the serializator for KeyValuePair class.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="writer">The writer.</param>
        public static void AddKeyValuePairSerializator<TKey, TValue>(this IWriter writer)
        {
            writer.Serializators[typeof(KeyValuePair<TKey, TValue>)] = new KeyValuePairSerializator<TKey, TValue>();
        }
        #endregion Collections
        #endregion Common
        #endregion Serializations

        #region Deserializations
        #region System

        /// <summary>
        /// CultureInfo deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateCultureInfoDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // Nodes are scanned until the CultureInfo element is found. Reaching an end
                // element or the end of the input throws InvalidOperationException, so a missing
                // element is an error and not a default culture.
                while (xmlReader.NodeType != XmlNodeType.EndElement)
                {
                    if (xmlReader.Name == "CultureInfo")
                    {
                        // The culture is rebuilt from the LCID only, so any other settings of the
                        // original culture are not restored.
                        return new CultureInfo(Convert.ToInt32(xmlReader.GetAttribute("LCID")));
                    }

                    if (!xmlReader.Read())
                    {
                        break;
                    }
                }

                throw new InvalidOperationException();
            });
        }

        /// <summary>
        /// DateTime deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateDateTimeDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // The scan works the same way as the CultureInfo parser: the value comes from the
                // Ticks attribute, and no DateTime element means an exception.
                while (xmlReader.NodeType != XmlNodeType.EndElement)
                {
                    if (xmlReader.Name == "DateTime")
                    {
                        // Only the ticks are restored, so DateTimeKind is not round-tripped. The
                        // result always has Kind Unspecified.
                        return new DateTime(Convert.ToInt64(xmlReader.GetAttribute("Ticks")));
                    }

                    if (!xmlReader.Read())
                    {
                        break;
                    }
                }

                throw new InvalidOperationException();
            });
        }

        /// <summary>
        /// Guid deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateGuidDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // The reader is moved onto the text node before the value is parsed. Empty content
                // throws in Guid.Parse.
                xmlReader.Read();
                return Guid.Parse(xmlReader.Value);
            });
        }

        /// <summary>
        /// string deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateStringDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // The IsNull and IsEmpty markers are only looked at when the element has more than
                // one attribute. Otherwise the text content is read.
                if (xmlReader.AttributeCount > 1)
                {
                    // The marker is compared with true.ToString(), the same text the string
                    // serializer writes, so the two must stay in step.
                    if (string.Equals(true.ToString(), xmlReader.GetAttribute("IsNull")))
                    {
                        return null;
                    }

                    if (string.Equals(true.ToString(), xmlReader.GetAttribute("IsEmpty")))
                    {
                        return string.Empty;
                    }
                }

                // For a plain value, the reader moves onto the text node and returns its Value.
                xmlReader.Read();
                return xmlReader.Value;
            });

        }

        /// <summary>
        /// bool deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateBoolDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                return bool.Parse(xmlReader.Value);
            });
        }

        /// <summary>
        /// int deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateIntDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                // Parses with the reader's culture. The long and short V5 parsers use the current
                // culture instead.
                return int.Parse(xmlReader.Value, reader.Culture);
            });
        }

        /// <summary>
        /// uint deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateUIntDeserializator()
        {
            // This is the binary form: the bytes come from ByteArrayParser and are turned into a
            // number with BitConverter in host byte order. The V5 parser instead reads decimal
            // text.
            return new DelegateXmlParser((reader, xmlReader) => BitConverter.ToUInt32(Common.XML.ByteArrayParser.ParseXmlBytes(reader, xmlReader), 0));
        }

        /// <summary>
        /// uint deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateUIntDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                return uint.Parse(xmlReader.Value, reader.Culture);
            });
        }

        /// <summary>
        /// long deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateLongDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) => BitConverter.ToInt64(Common.XML.ByteArrayParser.ParseXmlBytes(reader, xmlReader), 0));
        }

        /// <summary>
        /// long deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateLongDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                return long.Parse(xmlReader.Value);
            });
        }

        /// <summary>
        /// short deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateShortDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) => BitConverter.ToInt16(Common.XML.ByteArrayParser.ParseXmlBytes(reader, xmlReader), 0));
        }

        /// <summary>
        /// short deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateShortDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                return short.Parse(xmlReader.Value);
            });
        }

        /// <summary>
        /// byte deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateByteDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();
                return byte.Parse(xmlReader.Value);
            });
        }

        /// <summary>
        /// decimal deserializer
        /// </summary>
        public static readonly IXmlParser DecimalDeserializator = new DelegateXmlParser((reader, xmlReader) =>
        {
            xmlReader.Read();
            // NumberStyles.Any together with the reader's culture accepts group separators and
            // currency symbols. Parsing text written in another culture can therefore misread or
            // fail.
            return decimal.Parse(xmlReader.Value, NumberStyles.Any, reader.Culture);
        });

        /// <summary>
        /// double deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateDoubleDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();

                var stringValue = xmlReader.Value;
                double doubleValue = 0;

                // The parse uses NumberStyles.Any with the reader's culture. If it fails, the NaN
                // and infinity spellings are tried by exact, case-sensitive match. Any other
                // unparsable text gives 0 instead of throwing.
                if (!double.TryParse(stringValue, NumberStyles.Any, reader.Culture, out doubleValue))
                {
                    // NaN is assigned and then falls through to the shared return, while the
                    // infinities return at once. Either way the result is the same.
                    if (string.Equals("NaN", stringValue))
                    {
                        doubleValue = double.NaN;
                    }
                    else if (string.Equals("Infinity", stringValue))
                    {
                        return double.PositiveInfinity;
                    }
                    else if (string.Equals("-Infinity", stringValue))
                    {
                        return double.NegativeInfinity;
                    }
                }

                return doubleValue;
            });
        }

        /// <summary>
        /// float deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateFloatDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) => BitConverter.ToSingle(Common.XML.ByteArrayParser.ParseXmlBytes(reader, xmlReader), 0));
        }

        /// <summary>
        /// float deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateFloatDeserializatorV5()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                xmlReader.Read();

                var stringValue = xmlReader.Value;
                float floatValue = 0;

                // This follows the same rules as the double parser: culture-aware parsing first,
                // then exact matches for NaN and the infinities, and 0 for any other unparsable
                // text.
                if (!float.TryParse(stringValue, NumberStyles.Any, reader.Culture, out floatValue))
                {
                    if (string.Equals("NaN", stringValue))
                    {
                        floatValue = float.NaN;
                    }
                    else if (string.Equals("Infinity", stringValue))
                    {
                        return float.PositiveInfinity;
                    }
                    else if (string.Equals("-Infinity", stringValue))
                    {
                        return float.NegativeInfinity;
                    }
                }

                return floatValue;
            });
        }

        /// <summary>
        /// Uri deserializer
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateUriDeserializator()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // The reader is moved to the Uri element, and the UriKind attribute is read before
                // the reader leaves that element's attributes.
                xmlReader.ReadUntilElement("Uri");

                // Enum.Parse takes the names written by the serializer, "Absolute" or "Relative",
                // and a missing attribute throws.
                var uriKind = (UriKind)Enum.Parse(typeof(UriKind), xmlReader.GetAttribute("UriKind"));
                xmlReader.Read();
                var uri = new Uri(xmlReader.Value, uriKind);
                // The extra Read moves past the text node so the reader is left positioned after
                // the value.
                xmlReader.Read();

                return uri;
            });
        }

        /// <summary>
        /// Version deserializator
        /// </summary>
        /// <returns>Deserializator</returns>
        public static IXmlParser CreateVersionParser()
        {
            return new DelegateXmlParser((reader, xmlReader) =>
            {
                // All four parts are required attributes, and int.Parse throws on any that are
                // missing.
                xmlReader.ReadUntilElement(VersionText);

                // A Version with unset parts carries -1 in Build or Revision, and the
                // four-argument constructor rejects negative values. The constructor is therefore
                // chosen by how many parts are set.
                int major = int.Parse(xmlReader.GetAttribute("Major"));
                int minor = int.Parse(xmlReader.GetAttribute("Minor"));
                int build = int.Parse(xmlReader.GetAttribute("Build"));
                int revision = int.Parse(xmlReader.GetAttribute("Revision"));
                return build < 0 ? new Version(major, minor) : revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);
            });
        }

        /// <summary>
        /// Creates tuple activator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        public static void AddTupleActivator<T1>(this IDictionary<string, IObjectActivator> activators)
        {
            // Registering again for the same T1 overwrites the earlier activator.
            activators[typeof(Tuple<T1>).ToString()] = new TupleActivator<T1>();
        }

        /// <summary>
        /// Creates tuple activator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        public static void AddTupleActivator<T1, T2>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(Tuple<T1, T2>).ToString()] = new TupleActivator<T1, T2>();
        }

        /// <summary>
        /// Creates tuple activator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <typeparam name="T3">The type of the 3.</typeparam>
        public static void AddTupleActivator<T1, T2, T3>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(Tuple<T1, T2, T3>).ToString()] = new TupleActivator<T1, T2, T3>();
        }

        /// <summary>
        /// Creates tuple activator
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <typeparam name="T3">The type of the 3.</typeparam>
        /// <typeparam name="T4">The type of the 4.</typeparam>
        public static void AddTupleActivator<T1, T2, T3, T4>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(Tuple<T1, T2, T3, T4>).ToString()] = new TupleActivator<T1, T2, T3, T4>();
        }

        /// <summary>
        /// Creates the array activator.
        /// </summary>
        /// <typeparam name="T">array elements type</typeparam>
        /// <returns>ArrayActivator</returns>
        public static ArrayActivator CreateArrayActivator<T>()
        {
            return new ArrayActivator(typeof(T));
        }

        /// <summary>
        /// Adds the array activator.
        /// </summary>
        /// <typeparam name="T">The type of the array elements</typeparam>
        /// <param name="activators">Array deserializer</param>
        public static void AddArrayActivator<T>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(T[]).ToString()] = CreateArrayActivator<T>();
        }

        /// <summary>
        /// Creates the list activator.
        /// </summary>
        /// <typeparam name="T">List elements type</typeparam>
        /// <returns>List deserializer</returns>
        public static IListActivator<T> CreateListActivator<T>()
        {
            // The first factory builds the target list with count as its capacity, and the second
            // builds a temporary array of the same length.
            return new IListActivator<T>((count, data) => new List<T>(count), (count, data) => new T[count]);
        }

        /// <summary>
        /// Adds the list activator.
        /// </summary>
        /// <typeparam name="T">List elements type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddListActivator<T>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(List<T>).ToString()] = CreateListActivator<T>();
        }

        /// <summary>
        /// Adds the binary list activator.
        /// </summary>
        /// <typeparam name="T">List elements type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        /// <param name="createItem">The type of the item.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryListActivator<T>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, T> createItem, int stride) where T : struct
        {
            activators[typeof(List<T>).ToString()] = new BinaryArrayActivator<T>(createItem, stride, (count, data) => new List<T>(count), (count, data) => new T[count]);
        }

        /// <summary>
        /// Adds the binary array activator.
        /// </summary>
        /// <typeparam name="T">Array elements type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        /// <param name="createItem">The type of the item.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryArrayActivator<T>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, T> createItem, int stride) where T : struct
        {
            // For arrays, both factories build T[] of the same length.
            activators[typeof(T[]).ToString()] = new BinaryArrayActivator<T>(createItem, stride, (count, data) => new T[count], (count, data) => new T[count]);
        }

        /// <summary>
        /// Adds the binary double array deserializator.
        /// </summary>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddBinaryDoubleListActivator(this IDictionary<string, IObjectActivator> activators)
        {
            // The stride is 8 bytes per element. For example, 3 doubles take 24 bytes, read at
            // offsets 0, 8 and 16.
            activators[typeof(List<double>).ToString()] = new BinaryArrayActivator<double>((buffer, index) => BitConverter.ToDouble(buffer, index), 8, (count, data) => new List<double>(count), (count, data) => new double[count]);
        }

        /// <summary>
        /// Adds the binary integer array deserializator.
        /// </summary>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddBinaryIntListActivator(this IDictionary<string, IObjectActivator> activators)
        {
            // The stride is 4 bytes per element, so 5 ints take 20 bytes.
            activators[typeof(List<int>).ToString()] = new BinaryArrayActivator<int>((buffer, index) => BitConverter.ToInt32(buffer, index), 4, (count, data) => new List<int>(count), (count, data) => new int[count]);
        }

        /// <summary>
        /// Adds the binary bool array deserializator.
        /// </summary>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddBinaryBoolListActivator(this IDictionary<string, IObjectActivator> activators)
        {
            // Each bool takes one byte, and any nonzero byte reads as true.
            activators[typeof(List<bool>).ToString()] = new BinaryArrayActivator<bool>((buffer, index) => BitConverter.ToBoolean(buffer, index), 1, (count, data) => new List<bool>(count), (count, data) => new bool[count]);
        }

        /// <summary>
        /// Add NotifyChangeList parser
        /// </summary>
        /// <typeparam name="T">NotifyChangeList element type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddNotifyChangeListActivator<T>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(NotifyChangeList<T>).ToString()] = new NotifyChangeList<T>.Activator();
        }

        /// <summary>
        /// Add binary NotifyChangeList parser
        /// </summary>
        /// <typeparam name="T">NotifyChangeList element type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        /// <param name="createItem">The type of the item.</param>
        /// <param name="stride">The stride.</param>
        public static void AddBinaryNotifyChangeListActivator<T>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, T> createItem, int stride) where T : struct
        {
            // The second constructor argument of NotifyChangeList is passed as true. What it does
            // is decided by NotifyChangeList.
            activators[typeof(NotifyChangeList<T>).ToString()] = new NotifyChangeList<T>.BinaryActivator(createItem, stride, (count, data) => new NotifyChangeList<T>(count, true), (count, data) => new T[count]);
        }

        /// <summary>
        /// Add NotifyChangeListWithCurrent parser
        /// </summary>
        /// <typeparam name="T">NotifyChangeListWithCurrent element type</typeparam>
        /// <param name="activators">Dictionary for registration</param>
        public static void AddNotifyChangeListWithCurrentActivator<T>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(NotifyChangeListWithCurrent<T>).ToString()] = new NotifyChangeListWithCurrent<T>.Activator();
        }

        /// <summary>
        /// Add ChannelList parser
        /// </summary>
        /// <typeparam name="T">ChannelList element type</typeparam>
        /// <typeparam name="TId">ChannelList id type</typeparam>
        public static void AddChannelListActivator<T, TId>(this IDictionary<string, IObjectActivator> activators) where TId : IEquatable<TId>
        {
            activators[typeof(ChannelList<T, TId>).ToString()] = new ChannelList<T, TId>.Activator();
        }

        /// <summary>
        /// Add ChannelList Binnary Activator
        /// </summary>
        /// <typeparam name="T">ChannelList element type</typeparam>
        /// <typeparam name="TId">ChannelList id type</typeparam>
        public static void AddBinnaryChannelListActivator<T, TId>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, T> createItem, int stride) where TId : IEquatable<TId>
        {
            activators[typeof(ChannelList<T, TId>).ToString()] = new ChannelList<T, TId>.BinnaryActivator(createItem, stride);
        }

        /// <summary>
        /// Add ChannelList Binnary Activator
        /// </summary>
        /// <typeparam name="T">ChannelList element type</typeparam>
        /// <typeparam name="TId">ChannelList id type</typeparam>
        public static void AddBinnaryUnalignedChannelListActivator<T, TId>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, int, T> createItem) where TId : IEquatable<TId>
        {
            activators[typeof(ChannelList<T, TId>).ToString()] = new ChannelList<T, TId>.BinaryUnalignedActivator(createItem);
        }

        /// <summary>
        /// Add OrderedList parser
        /// </summary>
        /// <typeparam name="T">OrderedList element type</typeparam>
        public static void AddOrderedListActivator<T>(this IDictionary<string, IObjectActivator> activators) where T : IComparable<T>
        {
            activators[typeof(OrderedList<T>).ToString()] = CreateOrderedListActivator<T>();
        }

        public static IListActivator<T> CreateOrderedListActivator<T>() where T : IComparable<T>
        {
            return new IListActivator<T>((count, data) => new OrderedList<T>(count), (count, data) => new T[count]);
        }
        

        /// <summary>
        /// Add binary OrderedList parser
        /// </summary>
        /// <typeparam name="T">OrderedList element type</typeparam>
        public static void AddBinaryOrderedListActivator<T>(this IDictionary<string, IObjectActivator> activators, Func<byte[], int, T> createItem, int stride) where T : IComparable<T>, System.ComponentModel.INotifyPropertyChanged
        {
            activators[typeof(OrderedList<T>).ToString()] = new NotifyChangeList<T>.BinaryActivator(createItem, stride, (count, data) => new OrderedList<T>(count), (count, data) => new T[count]);
        }

        /// <summary>
        /// Adds item quantity list.
        /// </summary>
        /// <typeparam name="I">The type of the item.</typeparam>
        /// <typeparam name="Q">The type of the quantity.</typeparam>
        /// <returns>item quantity list parser</returns>
        public static IObjectActivator CreateItemQuantityListActivator<I, Q>() where Q : struct
        {
            return new IListActivator<IItemQuantity<I, Q>>((count, data) => new ItemQuantityList<I, Q>(count), (count, data) => new IItemQuantity<I, Q>[count]);
        }

        /// <summary>
        /// Adds item quantity list parser for list.
        /// </summary>
        /// <typeparam name="I">The type of the item.</typeparam>
        /// <typeparam name="Q">The type of the quantity.</typeparam>
        public static void AddItemQuantityListActivator<I, Q>(this IDictionary<string, IObjectActivator> activators) where Q : struct
        {
            activators[typeof(ItemQuantityList<I, Q>).ToString()] = CreateItemQuantityListActivator<I, Q>();
        }

        /// <summary>
        /// Creates a dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value</typeparam>
        /// <returns>dicitionary parser</returns>
        public static DictionaryActivator<K, V> CreateDictionaryActivator<K, V>()
        {
            // The count is used only as the initial capacity.
            return new DictionaryActivator<K, V>(count => new Dictionary<K, V>(count));
        }

        /// <summary>
        /// Receates dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value.</typeparam>
        /// <param name="activators">object activators for adding dictionary activator</param>
        public static void AddDictionaryActivator<K, V>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(Dictionary<K, V>).ToString()] = CreateDictionaryActivator<K, V>();
        }

        /// <summary>
        /// Creates the sorted dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value</typeparam>
        /// <returns>dicitionary parser</returns>
        public static DictionaryActivator<K, V> CreateSortedDictionaryActivator<K, V>()
        {
            // SortedDictionary has no capacity, so the count is ignored here.
            return new DictionaryActivator<K, V>(count => new SortedDictionary<K, V>());
        }

        /// <summary>
        /// Receates dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value.</typeparam>
        /// <param name="activators">object activators for adding dictionary activator</param>
        public static void AddSortedDictionaryActivator<K, V>(this IDictionary<string, IObjectActivator> activators)
        {
            activators[typeof(SortedDictionary<K, V>).ToString()] = CreateSortedDictionaryActivator<K, V>();
        }

        /// <summary>
        /// Creates the notify change dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value</typeparam>
        /// <returns>dicitionary parser</returns>
        public static DictionaryActivator<K, V> CreateNotifyChangeDictionaryActivator<K, V>()
        {
            return new DictionaryActivator<K, V>(count => new Dictionary<K, V>(count));
        }

        /// <summary>
        /// Receates dictionary parser
        /// </summary>
        /// <typeparam name="K">The type of the key</typeparam>
        /// <typeparam name="V">The type of the value.</typeparam>
        /// <param name="activators">object activators for adding dictionary activator</param>
        public static void AddNotifyChangeDictionaryActivator<K, V>(this IDictionary<string, IObjectActivator> activators)
        {
            // This uses the same key as AddDictionaryActivator, so whichever of the two runs last
            // decides how Dictionary<K, V> is read.
            activators[typeof(Dictionary<K, V>).ToString()] = CreateNotifyChangeDictionaryActivator<K, V>();
        }
        #endregion System

        #region WPF

        /// <summary>
        /// Registers the version-2 activator for RegisteredProperty, then gives every activator and
        /// parser whose key contains "LorsaRa" a second key with "Evbelix" in its place. Both
        /// names then resolve to the same instance.
        /// </summary>
        internal static void MirgrateFromVersion2To3(IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
        {
            // This runs before the renaming loop, so the version-2 activator is copied under the
            // renamed key as well.
            activators[typeof(RegisteredProperty).ToString()] = new LorsaRa.Common.Collections.DynamicProperty.RegisteredProperty.ActivatorForVersion2();

            // The count is taken before the loop so that only the keys present at the start are
            // visited. Entries added during the loop raise Count, and a fresh count would carry
            // the loop onto them.
            int count = activators.Count;
            for (int i = 0; i < count; i++)
            {
                string key = activators.Keys.ElementAt(i);
                // Keys that do not contain "LorsaRa" are left alone. A key that already has a
                // renamed twin is simply overwritten with the same instance.
                if (key.Contains("LorsaRa") == true)
                {
                    activators[key.Replace("LorsaRa", "Evbelix")] = activators[key];
                }
            }

            // Parsers are aliased in the same way as activators, using a fresh count of the parser
            // dictionary.
            count = parsers.Count;
            for (int i = 0; i < count; i++)
            {
                string key = parsers.Keys.ElementAt(i);
                if (key.Contains("LorsaRa") == true)
                {
                    parsers[key.Replace("LorsaRa", "Evbelix")] = parsers[key];
                }
            }
        }

        /// <summary>
        /// Replaces the short, int, uint, long, float and double parsers, which are keyed by type
        /// name, with text-based ones. For these types, files written with text values then read
        /// correctly instead of through the base64 byte parsers. Any parser registered earlier
        /// under those keys is overwritten, so the order of registration matters.
        /// </summary>
        internal static void AddVersion5Readers(this IDictionary<string, IXmlParser> parsers)
        {
            parsers[typeof(short).ToString()] = CreateShortDeserializatorV5();
            parsers[typeof(int).ToString()] = CreateIntDeserializatorV5();
            parsers[typeof(uint).ToString()] = CreateUIntDeserializatorV5();
            parsers[typeof(long).ToString()] = CreateLongDeserializatorV5();
            parsers[typeof(float).ToString()] = CreateFloatDeserializatorV5();
            parsers[typeof(double).ToString()] = CreateDoubleDeserializatorV5();
        }
        #endregion WPF

        #endregion Deserializations

        #endregion Xml Serialization\Deserialization

        #region Update old data

        /// <summary>
        /// Keys are copied into an array first because the loop adds entries to the same
        /// dictionary, and enumerating Keys directly while adding would throw.
        /// </summary>
        internal static void MigrateToVersion32(IDictionary<string, IObjectActivator> activators)
        {
            foreach (var key in activators.Keys.ToArray())
            {
                // Every activator whose key contains the old UserSettings namespace also gets
                // registered under the new namespace. Both keys then point to one activator
                // instance and the old key stays, so data saved under either name loads.
                if (key.Contains("LorsaRa.Common.UserSettings."))
                {
                    activators[key.Replace("LorsaRa.Common.UserSettings.", "LorsaRa.UI.WPF.UserSettings.")] = activators[key];
                }
            }
        }

        #endregion Update old data

        public static double ParseDouble(string stringValue, CultureInfo culture)
        {
            double doubleValue = 0;

            // The rules are the same as the V5 double parser: parse with NumberStyles.Any in the
            // given culture, fall back to the exact tokens "NaN", "Infinity" and "-Infinity", and
            // return 0 for anything else. For example, "abc" gives 0.0 without an exception.
            if (!double.TryParse(stringValue, NumberStyles.Any, culture, out doubleValue))
            {
                if (string.Equals("NaN", stringValue))
                {
                    doubleValue = double.NaN;
                }
                else if (string.Equals("Infinity", stringValue))
                {
                    return double.PositiveInfinity;
                }
                else if (string.Equals("-Infinity", stringValue))
                {
                    return double.NegativeInfinity;
                }
            }

            return doubleValue;
        }

        public static SerializationType GetSerializationType<T>(this T item)
        {
            // The runtime value is checked, not T. A boxed struct counts as a value type, and a
            // null reference counts as a reference type.
            if (item is ValueType || item is Enum)
                return SerializationType.ValueType;
            else
                return SerializationType.ReferenceType;
        }

        public static SerializationType GetTypeSerializationType(this Type type)
        {
            // Type-based counterpart of GetSerializationType. Enums are value types already, so
            // the second test never changes the result.
            if (type.IsValueType || type.IsEnum)
                return SerializationType.ValueType;
            else
                return SerializationType.ReferenceType;
        }

        /// <summary>
        /// Advances until the current node has the given name or an end element is reached. It
        /// stops without error at the end of input, so callers must check the position themselves.
        /// </summary>
        public static void ReadUntilElement(this XmlReader reader, string elementName)
        {
            while (reader.Name != elementName && reader.NodeType != XmlNodeType.EndElement)
            {
                if (!reader.Read())
                    return;
            }
        }

        /// <summary>
        /// The writer is cleared before and after, so state from earlier calls does not leak into
        /// this output and this item does not stay in the writer afterwards.
        /// </summary>
        public static string SerializeToString(this ISerializable item, IWriter writer)
        {
            string stringValue = null;
            writer.Clear();
            writer.Serialize(item, SerializationType.ReferenceType);

            using (StringWriter xmlStream = new StringWriter())
            using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlStream))
            {
                // The content is written inside the using block, so the string is taken after
                // everything has been written to the StringWriter.
                writer.Write(xmlWriter);
                stringValue = xmlStream.ToString();
            }

            writer.Clear();
            return stringValue;
        }

        /// <summary>
        /// Reads the serialized binary values.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>arrays of serialized binary datas</returns>
        public static List<byte[]> ReadBinaryDataValues(this System.IO.Stream stream)
        {
            // The argument is checked before any read, so a null stream fails with the validation
            // error rather than partway through parsing.
            ValidationHelper.ValidateNonNullArgument(stream, "Stream");

            List<byte[]> result = new List<byte[]>();
            const int dataSize = 4;

            // Allocate the data buffer.
            byte[] data = new byte[dataSize];

            // Each record is a 4-byte length header followed by that many bytes. The loop stops
            // cleanly when fewer than 4 header bytes remain, so a trailing fragment shorter than a
            // header is ignored rather than reported.
            while (stream.Read(data, 0, dataSize) == dataSize)
            {
                // The length is read in the machine's byte order through BitConverter, so the data
                // has to be written in the same order. On a little-endian host, the bytes 10 00 00
                // 00 mean a 10-byte record.
                int count = BitConverter.ToInt32(data, 0);
                // A negative length cannot describe a record. The whole result becomes null
                // instead of a partial list, so callers must treat null as unreadable data.
                if (count < 0)
                {
                    return null;
                }

                var record = ReadRecord(stream, count);
                if (record == null)
                {
                    return null;
                }

                result.Add(record);
            }

            return result;
        }

        /// <summary>
        /// Reads exactly count bytes of one record, or returns null if the stream ends first. A
        /// seekable stream is checked against its remaining length before anything is allocated.
        /// For example, with Length 100, Position 96 and count 10, it returns null at once and
        /// allocates no 10-byte array.
        /// </summary>
        private static byte[] ReadRecord(System.IO.Stream stream, int count)
        {
            if (stream.CanSeek)
            {
                if (count > stream.Length - stream.Position)
                {
                    return null;
                }

                var record = new byte[count];
                return stream.Read(record, 0, count) == count ? record : null;
            }

            using (var buffer = new MemoryStream())
            {
                // A non-seekable stream gives no length to check, so the record is built from
                // chunks of at most 81920 bytes. A large count declared in the header therefore
                // only costs memory as real data arrives. A count of 0 skips the loop and yields
                // an empty array.
                var chunk = new byte[Math.Min(count, 81920)];
                int remaining = count;
                while (remaining > 0)
                {
                    // Read may return fewer bytes than asked for, so the loop keeps going until
                    // remaining reaches zero instead of trusting a single call.
                    int read = stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    // A read of zero means the stream ended inside the record. The partial record
                    // is dropped and the caller then gives up on the whole stream.
                    if (read <= 0)
                    {
                        return null;
                    }

                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }

                return buffer.ToArray();
            }
        }

        /// <summary>
        /// for type uses Equals method for comparing instances
        /// </summary>
        /// <remarks>
        /// EqualityComparison<object> equals = (a, b) => a.Equals(b);
        /// </remarks>
        /// <typeparam name="T">a type for comparing</typeparam>
        /// <param name="writer">an instance of IWriter</param>
        public static void UseEqualsForResourceComparison<T>(this IWriter writer)
        {
            // The lambda calls a.Equals(b) with no null check, so it assumes a is not null.
            writer.EqualityComparers[typeof(T)] = (a, b) => a.Equals(b);
        }

        /// <summary>
        /// Formattable values are written with the writer's culture, so they read back only with a
        /// matching culture. Other values fall back to plain ToString.
        /// </summary>
        public static readonly IXmlWriter ToStringWriter = new DelegateXmlWriter<object>((item, writer, xmlWriter) =>
            {
                string stringValue = null;

                if (item is IFormattable)
                {
                    stringValue = (item as IFormattable).ToString(null, writer.Culture);
                }
                else
                {
                    stringValue = item.ToString();
                }

                xmlWriter.WriteValue(stringValue);
            });

        public static void AddEnumParser<T>(this IDictionary<string, IXmlParser> parsers)
        {
            // The key is the type's full name from ToString(), the same form all the activators
            // and parsers in this file use. Renaming the type breaks files that were already
            // saved.
            parsers[typeof(T).ToString()] = new EnumXMLParser(typeof(T));
        }

        public static void AddEnumXmlWriter<T>(this IWriter writer)
        {
            // Enums are written through ToStringWriter, so the stored value is the member name
            // given by ToString, which EnumXMLParser has to accept.
            writer.XmlWriters[typeof(T)] = Helper.ToStringWriter;
        }

        /// <summary>
        /// Returns the shared writer so the caller can use it right away for the type it just
        /// registered.
        /// </summary>
        public static IXmlWriter AddEnumXmlWriter(this IWriter writer, Type type)
        {
            writer.XmlWriters[type] = Helper.ToStringWriter;
            return Helper.ToStringWriter;
        }

        public static void AddKeyValuePairActivator<TKey, TValue>(this IReader reader)
        {
            reader.Activators[typeof(KeyValuePair<TKey, TValue>).ToString()] = new KeyValuePairActivator<TKey, TValue>();
        }
    }
}
