/*
 * One shared context that stands for the default choice. Its Id is always default(T), its name
 * comes from the "Default" resource, and it writes no serialized data.
 */
using System;

namespace LorsaRa.Common.Contexts
{
    public sealed class DefaultContext<T> : IdBase<T>, IContext<T>, XML.ISerializable
    {
        /// <summary>
        /// Deserialization hands back the shared Instance instead of building a new object, so a
        /// restored default context is the same reference as the live one.
        /// </summary>
        public class Activator : XML.IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public object CreateObject(XML.IDeserializationData data)
            {
                return Instance;
            }

            public void FillProperties(XML.IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        DefaultContext()
        {

        }

        public static readonly DefaultContext<T> Instance
          = new DefaultContext<T>();

        public string Name
        {
            get { return Collections.ResourceValue<string>.GetValue("Default"); }
        }
        public string Description
        {
            get { return null; }
        }
        public override string ToString()
        {
            return Name;
        }

        public void Serialize(XML.ISerializationData data)
        {
        }

        protected override T GetId()
        {
            return default(T);
        }
    }
}
