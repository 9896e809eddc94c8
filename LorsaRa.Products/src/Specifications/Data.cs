/*
 * Abstract base for data objects that take part in change notification, property discovery and
 * serialization. By default it exposes no properties and writes nothing, and its activator leaves
 * object creation to derived activators while filling no properties.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Products.Specifications
{
    public abstract class Data : NotifyPropertyChange, ICloneable, IHaveAvailableProperties, ISerializable
	{
        #region Nested Types

        public abstract class Activator : IObjectActivator
        {
            #region Properties

            /// <summary>
            /// Each derived data type must supply its own instance creation.
            /// </summary>
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties
            { get { return true; } }

            #endregion

            #region Methods

            public virtual void FillProperties(IDeserializationData data, Object item)
            {
            }
            #endregion

        }

        #endregion

        #region Properties

        /// <summary>
        /// An empty sequence by default; derived types yield their own property descriptors.
        /// </summary>
        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield break;
            }
        }

        #endregion

        #region Methods

        public virtual void Serialize(ISerializationData data)
        {
        }

        #endregion


    }
}
