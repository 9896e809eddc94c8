/*
 * Rebuilds a list of fixed-size items from the BinnaryItems byte block written by
 * BinaryArraySerializator, decoding one item every stride bytes.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
	public class BinaryArrayActivator<T> : IListActivator<T>
	{
		private Func<byte[], int, T> _createItem;
		private int _stride;
		
		public BinaryArrayActivator(Func<byte[], int, T> createItem, int stride,
				Func<int, IDeserializationData, IList<T>> createListDelegate,
				Func<int, IDeserializationData, IList<T>> createSimpleContainer = null)
					 : base(createListDelegate, createSimpleContainer)
		{
			_createItem = createItem;
			_stride = stride;
		}

		
		//- IObjectActivator ----------------------------------------------------
				
		public override void FillProperties(IDeserializationData data, object item)
		{
			var list = item as IList<T>;
			
			var bytes = data.GetPropertyValue("BinnaryItems") as byte[];
			
			if(bytes == null)
				return;
			
			int index = 0;
			// Items are read at offsets 0, stride, 2×stride and so on: with stride 8, 24 bytes
			// yield three items at offsets 0, 8 and 16, stored at list positions 0 to 2.
			for(int i = 0; i < bytes.Length;)
			{
				var value = _createItem(bytes, i);
				SetListValue(list, index++, value);
				
				i += _stride;
			}
		}
	}
}
