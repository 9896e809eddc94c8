/*
 * Serializes a list of variable-length items as one BinnaryItems byte block, each item preceded by
 * its 4-byte length, plus a Count attribute.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
	public class BinaryUnalignedArraySerializator<T> : ISerializator
	{
		private Func<T, int> _getBytesCount;
		private Action<T, byte[], int> _addBytes;
		
		public BinaryUnalignedArraySerializator(Func<T, int> getBytesCount, Action<T, byte[], int> addBytes)
		{
			_getBytesCount = getBytesCount;
			_addBytes = addBytes;
		}
		
		
		//- ISerializator -------------------------------------------------------
		
		public static byte[] CreateByteArray(IList<T> items, Func<T, int> getBytesCount, Action<T, byte[], int> addBytes)
		{
			// The first pass sizes the buffer: items of 3 and 5 bytes need 4+3+4+5 = 16 bytes.
			int length = 0;
			
			for(int i = 0; i < items.Count; ++i)
			{
				// 4 bytes are reserved for storing the length of the bytes
				length += 4;
				length += getBytesCount(items[i]);
			}
			
			byte[] bytes = new byte[length];
			
			int startIndex = 0;
			for(int i = 0; i < items.Count; ++i)
			{
				var item = items[i];
				// getBytesCount is called again here, so it must return the same value as in the
				// first pass. addBytes must write exactly that many bytes at startIndex.
				int itemLenience = getBytesCount(item);
            
                // write the length
                FastBitConverter.GetBytes(itemLenience, bytes, startIndex);
                startIndex += 4;
				
				// write the bytes
				addBytes(item, bytes, startIndex);
				
				startIndex += itemLenience;
			}
			
			return bytes;
		}
		
		
		public virtual void Serialize(object item, ISerializationData data)
		{
			var items = item as IList<T>;
			
			if(items == null)
				return;
			
			data.Attributes["Count"] = items.Count.ToString();
			
			byte[] bytes = CreateByteArray(items, _getBytesCount, _addBytes);
			
			data.AddBinary(bytes, "BinnaryItems");
		}
	} // BinaryUnalignedArraySerializator
}
