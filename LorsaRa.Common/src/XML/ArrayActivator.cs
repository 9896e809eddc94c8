/*
 * Builds an array of the item type from deserialized list elements, creating the whole object in
 * CreateObject with no separate property-filling step.
 */
using System;

namespace LorsaRa.Common.XML
{
	public class ArrayActivator : IObjectActivator
	{
		private Type _itemType;
		
		public ArrayActivator(Type type)
		{
			_itemType = type;
		}
		
		
		//- IObjectActivator ----------------------------------------------------
		
		public bool CanFillProperties
		{
			get{return false;}
		}
		
		public object CreateObject(IDeserializationData data)
		{
			// Sized by CollectionCount, so ListElements must not hold more entries than that, or
			// SetValue goes out of range.
			var retValue = Array.CreateInstance(_itemType, data.CollectionCount);
			
			if(data.ListElements == null)
				return retValue;
			
			int valueIndex = 0;
			for(int i = 0; i < data.ListElements.Count; ++i)
			{
				var element = data.ListElements[i];
				// An element whose resource can't be read is skipped, which leaves valueIndex
				// behind the element position.
				if(element.ValueResourceIndex >= 0)
				{
					object value;
					if(data.Reader.GetResourceValue(element.ValueResourceIndex, out value))
						retValue.SetValue(value, valueIndex++);
				}
				else if(element.ValueResourceIndex == ListElement.NullListElementIndex)
				{
					retValue.SetValue(null, valueIndex++);
				}
				else
				{
					retValue.SetValue(element.Value, valueIndex++);
				}
			}
			
			// Skipped elements leave unused slots at the end, so the values are copied into a
			// shorter array: 5 elements with one unreadable resource give a 4-element array.
			if(valueIndex < data.ListElements.Count)
			{
				var array = Array.CreateInstance(_itemType, valueIndex);
				for(int i = 0; i < valueIndex; ++i)
				{
					array.SetValue(retValue.GetValue(i), i);
				}

				return array;
			}
			
			return retValue;
		}
		
		public void FillProperties(IDeserializationData data, object item)
		{
			throw new NotSupportedException();
		}
	} // ArrayActivator
}
