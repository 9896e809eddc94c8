/*
 * Writes any enumerable as a list: Count and ReadOnlyValueAccess attributes, then the items in one
 * of three layouts chosen by their serialization type. Reference-type items are stored as
 * resources with their indexes packed into one byte array. Serializable items are written inline,
 * and items of unknown type are classified one by one.
 */
using System;
using System.Collections;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.XML
{
	public class ArraySerializator : ISerializator
	{
		//- ISerializator -------------------------------------------------------
		
		public virtual void Serialize(object item, ISerializationData data)
		{
			Serialize(item as IEnumerable, data, false, SerializationType.Unknown);
		}
		
		
		//- Static Members ------------------------------------------------------
		
		public static void Serialize(IEnumerable array, ISerializationData data, bool readOnlyValueAccess, SerializationType itemSerializationType)
		{
			// A null array writes nothing, not even a Count attribute.
			if(array == null)
				return;
			
			int count = array.Count();
			data.Attributes["Count"] = count.ToString();
			data.Attributes["ReadOnlyValueAccess"] = readOnlyValueAccess.ToString();
			
			if(count > 0)
			{
                if(itemSerializationType == SerializationType.Unknown)
                {
                    // For a generic collection such as List<T>, the first generic argument decides
                    // the layout. Plain arrays have no generic arguments, so they stay Unknown and
                    // take the per-item path.
                    var genericArguments = array.GetType().GetGenericArguments();
                    
                    if(genericArguments.Length > 0)
                    {
                        itemSerializationType = genericArguments[0].GetTypeSerializationType();
                    }
                }

                if(itemSerializationType == SerializationType.ReferenceType)
                {
                    // Four bytes per resource index: for 3 items, the indexes land at offsets 0, 4
                    // and 8 of a 12-byte array. DeserializationData.DeserializationCompleted
                    // unpacks this array into list elements.
                    byte[] bytes = new byte[count * 4];
                    int index = 0;
                    foreach(object item in array)
                    {
                        FastBitConverter.GetBytes(data.Writer.AddResourceValue(item), bytes, index++ * 4);
                    }
                    
                    data.Add(bytes, "ListElementResourceIndexes", SerializationType.Unknown);
                }
                else if(itemSerializationType == SerializationType.Serializable)
                {
				    foreach(object item in array)
				    {
					    data.AddListElement(new ListElement(SerializationData.EnsureSerializable(item, data.Writer)));
				    }
                }
                else
                {
                    foreach (object item in array)
                    {
                        // The type is taken per item, so one list can mix resource references,
                        // null markers and inline values.
                        itemSerializationType = Helper.GetSerializationType(item);

                        if (itemSerializationType == SerializationType.ReferenceType)
                        {
                            // A null reference is written as the null marker, which ArrayActivator
                            // turns back into a null slot.
                            if(item == null)
                            {
                                data.AddListElement(ListElement.NullListElement);
                            }
                            else
                            {
                                data.AddListElement(new ListElement(data.Writer.AddResourceValue(item)));
                            }
                        }
                        else
                        {
                            data.AddListElement(new ListElement(SerializationData.EnsureSerializable(item, data.Writer)));
                        }
                    }
                }
			}
		}
	}
}
