/*
 * Abstract Item that owns a list of contacts. The list is serialized as an array under "Contacts",
 * restored by appending in the Activator, and copied into a separate list when the item is cloned.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System.Collections.Generic;

namespace LorsaRa.Data
{
    public abstract class Subject : Item
    {
        #region Item access...
        /// <summary>
        /// Returns the live list, so callers add and remove contacts directly on it.
        /// </summary>
        public IList<IContact> Contacts
        {
            get { return _contacts; }
        }
        #endregion

        #region Serialization...
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddArray(_contacts, nameof(Contacts));
        }
        #endregion

        #region Object overrides...
        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as Subject;

            // Gives the clone a list instance of its own, so later edits to either object's
            // contact list leave the other's list unchanged.
            clone._contacts = new List<IContact>();
            _contacts.CopyTo(clone._contacts);

            return clone;
        }
        #endregion

        #region attributes...
        private List<IContact> _contacts = new List<IContact>();

        #endregion

        #region activator...
        public abstract new class Activator : Item.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                // The cast yields null when the value is missing or of another type, and in that
                // case no contacts are added.
                var contats = data.GetPropertyValue(nameof(Contacts)) as IList<IContact>;
                if (contats != null)
                    (item as Subject)._contacts.AddRange(contats);
            }
        }
        #endregion
    }
}
