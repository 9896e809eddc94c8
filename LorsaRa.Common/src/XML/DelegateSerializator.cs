/*
 * Serializes objects by casting them to T and passing them, with the serialization data, to a
 * delegate that must be non-null at construction.
 */
using System;

namespace LorsaRa.Common.XML
{
	public class DelegateSerializator<T> : ISerializator
	{
		private Action<T, ISerializationData> _serializationFunction;
		
		public DelegateSerializator (Action<T, ISerializationData> serializationFunction)
		{
			ValidationHelper.ValidateNonNullArgument(serializationFunction, nameof(serializationFunction));
			
			_serializationFunction = serializationFunction;
		}
		
		
		//- ISerializator -------------------------------------------------------
		
		public void Serialize(object item, ISerializationData data)
		{
			// An item that is not a T makes the cast throw InvalidCastException.
			_serializationFunction((T)item, data);
		}
	} // DelegateSerializator
}
