/*
 * Template for property providers. IsValid rejects a null item, then defers to DoIsValid.
 * PropertiesOf returns an empty sequence for invalid items. Otherwise it lets DoPropertiesOf fill
 * a fresh list, runs the optional Transformer over each entry, and strips nulls.
 * NeedDoPropertiesOf is raised only when OnNeedDoPropertiesOf is called explicitly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    public abstract class PropertyProvider : IPropertyProvider
    {
        public Func<IProperty, IProperty> Transformer { get; set; }

        #region IPropertyProvider

        /// <exception cref="ArgumentNullException">
        /// <paramref name="item"/> is <see langword="null"/>.
        /// </exception>
        public bool IsValid(object item)
        {
            ValidationHelper.ValidateNonNullArgument(item, nameof(item));
            return DoIsValid(item);
        }

        public IEnumerable<IProperty> PropertiesOf(object item)
        {
            // A null item throws ArgumentNullException from IsValid instead of returning an empty
            // sequence.
            if (!IsValid(item))
                return Enumerable.Empty<IProperty>();
            List<IProperty> properties = new List<IProperty>();
            DoPropertiesOf(item, properties);
            if (properties == null)
                return null;
            // The Transformer replaces entries in place. Returning null drops a property, because
            // nulls are removed afterwards.
            if (Transformer != null)
            {
                for (int i = 0; i < properties.Count; ++i)
                    properties[i] = Transformer(properties[i]);
            }
            properties.Remove(p => p == null);
            return properties;
        }

        public event EventHandler<EventArgs> NeedDoPropertiesOf;

        #endregion

        /// <summary>
        /// MemberwiseClone copies the Transformer and the event's current subscribers into the
        /// clone.
        /// </summary>
        public virtual object Clone() => MemberwiseClone();

        #region ...

        protected abstract bool DoIsValid(object item);

        protected PropertyProvider() {}

        protected abstract void DoPropertiesOf(object item, List<IProperty> properties);

        /// <summary>
        /// Raised with this provider as the sender and empty EventArgs.
        /// </summary>
        public void OnNeedDoPropertiesOf()
        {
            if (NeedDoPropertiesOf != null)
                NeedDoPropertiesOf(this, new EventArgs());
        }

        #endregion
    }
}
