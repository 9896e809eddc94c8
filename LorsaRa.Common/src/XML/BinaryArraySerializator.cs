/*
 * Serializes an enumerable of fixed-size items as one byte block under BinnaryItems plus a Count
 * attribute, each item encoded by a caller-supplied writer into stride bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.XML
{
	public class BinaryArraySerializator<T> : ISerializator
	{
		private Action<T, byte[], int> _getBytes;
		private int _stride;
		
		public BinaryArraySerializator(Action<T, byte[], int> getBytes, int stride)
		{
			_getBytes = getBytes;
			_stride = stride;
		}
		
		
		//- ISerializator -------------------------------------------------------
		
		public static byte[] CreateByteArray(IEnumerable<T> items, int count, Action<T, byte[], int> getBytes, int stride)
		{
			// getBytes must stay within stride bytes from startIndex, and count must equal the
			// number of items: 3 ints with stride 4 fill 12 bytes at offsets 0, 4 and 8.
			int length = stride * count;
			
			byte[] bytes = new byte[length];
			int startIndex = 0;
			foreach(var item in items)
			{
				getBytes(item, bytes, startIndex);
				
				startIndex += stride;
			}
			
			return bytes;
		}
		
		
		public virtual void Serialize(object item, ISerializationData data)
		{
			var list = item as IEnumerable<T>;
			
			if(list == null)
				return;
			
			int count = list.Count();
			data.Attributes["Count"] = count.ToString();

			byte[] bytes = CreateByteArray(list, count, _getBytes, _stride);
			data.AddBinary(bytes, "BinnaryItems");
		}
	} // BinaryArraySerializator
}
