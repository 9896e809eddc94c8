/*
 * Pairs an IUri with a per-culture name and description and raises property change when either one
 * is replaced. Each setter returns early on reference-equal values before calling SetValue.
 * Cloning copies both members and registers the clone for change tracking on its own copies.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Common
{
    public class UriMultiCultureNamed : NotifyPropertyChange, IUriMultiCultureNamed
    {
        private MultiCulture<INameDescription> _nameWithDescription;
        private IUri _uri;


        public UriMultiCultureNamed()
            : this(null)
        {
        }

        public UriMultiCultureNamed(IUri uri = null)
        {
            Uri = uri;
        }

        public IUri Uri
        {
            get { return _uri; }
            set
            {
                if (_uri == value)
                    return;

                this.SetValue(nameof(Uri), value, ref _uri);
            }
        }

        public MultiCulture<INameDescription> NameWithDescription
        {
            get { return _nameWithDescription; }
            set
            {
                if (_nameWithDescription == value)
                    return;

                this.SetValue(nameof(NameWithDescription), value, ref _nameWithDescription);
            }
        }

        /// <summary>
        /// The explicit interface member returns the same instance, typed as the read-only
        /// IMultiCulture.
        /// </summary>
        IMultiCulture<INameDescription> IUriMultiCultureNamed.NameWithDescription
        {
            get { return _nameWithDescription; }
        }

        public override string ToString()
        {
            // Requires NameWithDescription to be set; if it is null this throws instead of
            // returning a name.
            return NameWithDescription.Current.Name;
        }

        protected override object DoClone(object context)
        {
            var uriMultiCultureNamed = base.DoClone(context) as UriMultiCultureNamed;
            // The memberwise fields are replaced so the clone does not share the name and URI
            // objects of the source.
            uriMultiCultureNamed._nameWithDescription = Helper.CloneOrDefault(_nameWithDescription);
            uriMultiCultureNamed._uri = Helper.CloneOrDefault(_uri);

            // The copies are new objects, so the clone registers them itself for sub-change
            // notification under their property names.
            uriMultiCultureNamed.RegisterSubChange(true, uriMultiCultureNamed.NameWithDescription, nameof(NameWithDescription));
            uriMultiCultureNamed.RegisterSubChange(true, uriMultiCultureNamed.Uri, nameof(Uri));

            return uriMultiCultureNamed;
        }
    }
}
