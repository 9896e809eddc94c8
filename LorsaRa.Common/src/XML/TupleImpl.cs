/*
 * Lets tuples of one to four components be written and read back. Each serializator adds the
 * components through ISerializationData.Add under the names Item1 to Item4, and the matching
 * activator reads the same names back, casts them to the type arguments and builds a new Tuple in
 * one step. Activators therefore set no properties after creation.
 */
using System;

namespace LorsaRa.Common.XML
{
	public abstract class TupleActivator : IObjectActivator
	{
		#region IObjectActivator implementation
		public abstract object CreateObject(IDeserializationData data);
		/// <summary>
		/// Tuples have read-only components, so everything is passed to the constructor in
		/// CreateObject and FillProperties is not supported.
		/// </summary>
		public bool CanFillProperties => false;
		public void FillProperties(IDeserializationData data, object item)
		{
			throw new NotSupportedException();
		}
		#endregion
	}

	public class TupleActivator<T1> : TupleActivator
	{
		public override object CreateObject(IDeserializationData data)
		{
			// Property names must match the ones the serializator wrote, and each value must cast
			// to its type argument.
			return new Tuple<T1>((T1)data.GetPropertyValue("Item1"));
		}
	}

	public class TupleActivator<T1, T2> : TupleActivator
	{
		public override object CreateObject(IDeserializationData data)
		{
			return new Tuple<T1, T2>((T1)data.GetPropertyValue("Item1"), (T2)data.GetPropertyValue("Item2"));
		}
	}

	public class TupleActivator<T1, T2, T3> : TupleActivator
	{
		public override object CreateObject(IDeserializationData data)
		{
			return new Tuple<T1, T2, T3>((T1)data.GetPropertyValue("Item1"), (T2)data.GetPropertyValue("Item2"), (T3)data.GetPropertyValue("Item3"));
		}
	}

	public class TupleActivator<T1, T2, T3, T4> : TupleActivator
	{
		public override object CreateObject(IDeserializationData data)
		{
			return new Tuple<T1, T2, T3, T4>((T1)data.GetPropertyValue("Item1"), (T2)data.GetPropertyValue("Item2"), (T3)data.GetPropertyValue("Item3"), (T4)data.GetPropertyValue("Item4"));
		}
	}

	public class TupleSerializator<T1> : ISerializator
	{
		#region ISerializator implementation
		public void Serialize(object item, ISerializationData data)
		{
			// The item must be exactly this Tuple type. For any other object the as-cast gives
			// null and reading Item1 throws.
			Tuple<T1> tuple = item as Tuple<T1>;

			// Add skips null values, so a null component is not written.
			data.Add(tuple.Item1, "Item1");
		}
		#endregion
	}

	public class TupleSerializator<T1, T2> : ISerializator
	{
		#region ISerializator implementation
		public void Serialize(object item, ISerializationData data)
		{
			Tuple<T1, T2> tuple = item as Tuple<T1, T2>;

			data.Add(tuple.Item1, "Item1");
			data.Add(tuple.Item2, "Item2");
		}
		#endregion
	}

	public class TupleSerializator<T1, T2, T3> : ISerializator
	{
		#region ISerializator implementation
		public void Serialize(object item, ISerializationData data)
		{
			Tuple<T1, T2, T3> tuple = item as Tuple<T1, T2, T3>;

			data.Add(tuple.Item1, "Item1");
			data.Add(tuple.Item2, "Item2");
			data.Add(tuple.Item3, "Item3");
		}
		#endregion
	}

	public class TupleSerializator<T1, T2, T3, T4> : ISerializator
	{
		#region ISerializator implementation
		public void Serialize(object item, ISerializationData data)
		{
			Tuple<T1, T2, T3, T4> tuple = item as Tuple<T1, T2, T3, T4>;

			data.Add(tuple.Item1, "Item1");
			data.Add(tuple.Item2, "Item2");
			data.Add(tuple.Item3, "Item3");
			data.Add(tuple.Item4, "Item4");
		}
		#endregion
	}
}
