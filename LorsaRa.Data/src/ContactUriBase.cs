/*
 * Abstract contact holding a single IUri value. Assigning a different instance raises a change
 * through SetValue with sub-change registration, and Serialize writes the value under the key
 * "Uri" after the base contact data.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;


namespace LorsaRa.Data
{
    public abstract class ContactUriBase : Contact
    {
        private IUri _uri;

        public IUri Uri
        {
            get { return _uri; }
            set
            {
                // Reference comparison: assigning the same IUri instance again raises nothing.
                if (this._uri == value)
                    return;

                SetValue(nameof(Uri), value, ref _uri, registerSubChangeNotifications: true);
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_uri, nameof(Uri));
        }
    }
}
