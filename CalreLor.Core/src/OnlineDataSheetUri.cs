/*
 * Builds the web shop link to a catalog article's online data sheet, using the catalog number and
 * the server configuration's web shop page. The catalog number is serialized as the
 * "CatalogNumber" property. On load, the nested Activator passes that value to the constructor.
 */
using System;

using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace CalreLor.Core
{
    public class OnlineDataSheetUri : IUri
    {
        private String _catalogNumber;

        public OnlineDataSheetUri(String catalogNumber)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(catalogNumber, nameof(catalogNumber));

            _catalogNumber = catalogNumber;
        }

        public Uri Value => GetValue(null);

        /// <summary>
        /// If the web shop page is missing and a default is given, the default is returned. If no
        /// default is given either, the text begins with the bare path, which UriKind.Absolute
        /// rejects with a UriFormatException.
        /// </summary>
        public Uri GetValue(Uri defaultValue)
        {
            var webShopPage = DeploymentManager.Instance.ServerConfiguration?.WebShopPage;
            if (String.IsNullOrEmpty(webShopPage) && defaultValue != null)
                return defaultValue;

            return new Uri(webShopPage + "catalog/download/deliverOnlineDataSheet?articlenr=" + _catalogNumber + "&realUser=yes", UriKind.Absolute);
        }

        /// <summary>
        /// Since CanFillProperties is false, the object is built entirely in CreateObject.
        /// FillProperties only throws.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;

            public object CreateObject(IDeserializationData data)
            {
                // A missing property gives null, which the constructor's validation rejects.
                return new OnlineDataSheetUri(data.GetPropertyValue<String>("CatalogNumber", null));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returning the same instance works because the catalog number is set only in the
        /// constructor.
        /// </summary>
        public object Clone()
        {
            return this;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_catalogNumber, "CatalogNumber", SerializationType.Property);
        }
    }
}
