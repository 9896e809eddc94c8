/*
 * Abstract base for contact values that raise property-change notifications, list their available
 * properties and serialize themselves. Serialize and the nested Activator's FillProperties are
 * empty here. Subclasses call the base version first and then add their own values, as Address
 * does.
 */
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
    using System;
    using System.Collections.Generic;
    using LorsaRa.Common;
    using Common.Events;

    public abstract class Contact : NotifyPropertyChange,
        IContact, IHaveAvailableProperties, ISerializable
    {
        public abstract IEnumerable<IProperty> AvailableProperties { get; }

        public virtual void Serialize(ISerializationData data)
        {
        }


        protected Contact()
        { }

        public abstract class Activator :
            IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            /// <summary>
            /// This property is not virtual, so it is true for every contact activator.
            /// </summary>
            public bool CanFillProperties
            {
                get { return true; }
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            { }
        }
    }
}
