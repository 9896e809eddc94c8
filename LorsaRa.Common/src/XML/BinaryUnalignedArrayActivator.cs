/*
 * Rebuilds a list of variable-length items from the BinnaryItems block written by
 * BinaryUnalignedArraySerializator, where each item is a 4-byte length followed by that many
 * bytes.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.XML
{
	public class BinaryUnalignedArrayActivator<T> : IListActivator<T>
	{
		private Func<byte[], int, int, T> _createItem;
		
		public BinaryUnalignedArrayActivator(Func<byte[], int, int, T> createItem,
				Func<int, IDeserializationData, IList<T>> createListDelegate,
				Func<int, IDeserializationData, IList<T>> createSimpleContainer = null)
					 : base(createListDelegate, createSimpleContainer)
		{
			_createItem = createItem;
		}

		
		//- IObjectActivator ----------------------------------------------------
				
		public override void FillProperties(IDeserializationData data, object item)
		{
			var list = item as IList<T>;
			// A NotifyChangeList is filled through its Items list rather than through the wrapper.
			if(list is NotifyChangeList<T>)
				list = (list as NotifyChangeList<T>).Items;
			
			var bytes = data.GetPropertyValue("BinnaryItems") as byte[];
			
			if(bytes == null)
				return;
			
			int byteIndex = 0;
			// Exactly CollectionCount items are read, and BitConverter throws if fewer than four
			// bytes remain for a length prefix.
			for(int i = 0; i < data.CollectionCount; ++i)
			{
				int itemLength = BitConverter.ToInt32(bytes, byteIndex);
				byteIndex += 4;
				
				// Rejects a negative length or one that runs past the end: with 10 bytes and
				// byteIndex 4, any length above 6 throws.
				if(itemLength < 0 || itemLength > bytes.Length - byteIndex)
				{
					throw new Reader.DeserializationException("Invalid item length in binary data. Owner type : " + data.ItemTypeName + ".");
				}
				
				var value = _createItem(bytes, byteIndex, itemLength);
				SetListValue(list, i, value);
				
				byteIndex += itemLength;
			}
		}
	}
}
