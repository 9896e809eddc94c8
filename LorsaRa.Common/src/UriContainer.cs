/*
 * Wraps a Uri that, when a subclass supplies a base URI, is stored relative to that base and
 * resolved back to absolute on read. The constructor and the deserialization activator both reject
 * an absolute input outside the base and reduce an accepted one with MakeRelativeUri. GetValue
 * rebuilds the absolute form from base plus stored part. Value, ToString and the implicit
 * conversion return that resolved form, while Uri, Equals, GetHashCode and Serialize use the
 * stored relative form.
 */
using System;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.XML;
using Newtonsoft.Json;

namespace LorsaRa.Common
{
    public class UriContainer : IValue<Uri>, IUri, System.ICloneable, ISerializable
    {
        private Uri _uri;

        protected UriContainer() { }

        public UriContainer(Uri uri)
        {
            if (_uri == uri)
                return;

            if (uri != null && BaseUri != null && uri.IsAbsoluteUri)
            {
                if (!BaseUri.IsBaseOf(uri))
                    throw new ArgumentOutOfRangeException(nameof(Uri), uri, string.Format("Value must have base uri {0}", BaseUri));

                uri = BaseUri.MakeRelativeUri(uri);
            }

            _uri = uri;
        }

        /// <summary>
        /// A null container converts to a null Uri; otherwise the resolved absolute Value is
        /// returned, not the stored relative part.
        /// </summary>
        public static implicit operator Uri(UriContainer uriContainer)
        {
            if (uriContainer == null)
                return null;

            return uriContainer.Value;
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public virtual Uri BaseUri
        {
            get { return null; }
        }

        public Uri Value
        {
            get { return GetValue(null); }
        }

        public override bool Equals(object obj)
        {
            var a = obj as UriContainer;
            if (a == null)
                return false;

            // Compares the stored relative form, and the argument's runtime type must be exactly
            // UriContainer, so an instance of a derived class is never equal to anything here.
            return Uri == a.Uri && typeof(UriContainer) == obj.GetType();
        }

        public override int GetHashCode()
        {
            if (Uri != null)
                return Uri.GetHashCode();

            return 0;
        }

        public override string ToString()
        {
            return string.Format("{0}", Value);
        }

        public void Serialize(ISerializationData data)
        {
            // Writes the stored relative form under the name "Uri", which Activator.FillProperties
            // reads back.
            data.AddReferenceType(_uri, nameof(Uri));
        }

        public Uri GetValue(Uri defaultValue)
        {
            Uri result = Uri;
            Uri baseUri = BaseUri;
            if (baseUri != null)
            {
                if (result != null)
                    result = new Uri(baseUri, result);
                else
                    result = new Uri(baseUri.OriginalString, UriKind.Absolute);
            }

            return result;
        }

        public object Clone()
        {
            // MemberwiseClone already copies the field, so the clone shares the same Uri instance.
            var a = MemberwiseClone() as UriContainer;
            a._uri = _uri;
            return a;
        }

        /// <summary>
        /// Deserialization runs in two steps: CreateObject builds an empty container with the
        /// protected constructor, then FillProperties repeats the constructor's base check and
        /// relative conversion on the read value. A missing or non-Uri property leaves the field
        /// null.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new UriContainer();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var uri = data.GetPropertyValue(nameof(Uri)) as Uri;
                if (uri != null)
                {
                    UriContainer uriContainer = item as UriContainer;
                    if (uriContainer.BaseUri != null && uri.IsAbsoluteUri)
                    {
                        if (!uriContainer.BaseUri.IsBaseOf(uri))
                            throw new ArgumentOutOfRangeException(nameof(Uri), uri, string.Format("Value must have base uri {0}", uriContainer.BaseUri));

                        uri = uriContainer.BaseUri.MakeRelativeUri(uri);
                    }
                    uriContainer._uri = uri;
                }
            }
        }
    }
}
