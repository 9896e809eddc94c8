/*
 * Creates objects of type T through a caller-supplied delegate and can optionally fill them
 * through a second one.
 */
using System;

namespace LorsaRa.Common.XML
{
	public class DelegateActivator<T> : IObjectActivator
	{
		private Func<IDeserializationData, T> _createObject;
		private Action<IDeserializationData, T> _fillProperties;
		
		public DelegateActivator(Func<IDeserializationData, T> createObject, Action<IDeserializationData, T> fillProperties = null)
		{
			_createObject = createObject;
			_fillProperties = fillProperties;
		}
		
		//- IObjectActivator ----------------------------------------------------
		
		public bool CanFillProperties
		{
			// Callers must check this before FillProperties, which calls the delegate without a
			// null check. The item must also be a T, or the cast throws.
			get{ return _fillProperties != null; }
		}

		
		public object CreateObject(IDeserializationData data)
		{
			return _createObject(data);
		}
		
		
		public void FillProperties(IDeserializationData data, object item)
		{
			_fillProperties(data, (T)item);
		}
	}
}
