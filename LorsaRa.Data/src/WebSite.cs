/*
 * A StringContact for web site addresses. The static constructor names the shared ValueProperty
 * with the resource value "WebSite" for this type, and the nested Activator creates a WebSite,
 * leaving Value to the inherited FillProperties.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Data
{
    public class WebSite : StringContact
    {
        static WebSite()
        {
            Name.SetValue(ValueProperty.Metadata, new ResourceValue<string>("WebSite"), typeof(WebSite));
        }

        public WebSite(string value) : base(value)
        {
        }

        public WebSite()
        {
        }

        #region Activator...
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new WebSite();
            }
        }
        #endregion        
    }
}
