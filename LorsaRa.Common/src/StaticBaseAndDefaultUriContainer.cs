using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
    /// <summary>
    /// <see cref="UriContainer"/> whose base uri is shared by all containers of the tag type T;
    /// without a stored uri its value is the base itself.
    /// </summary>
    public class StaticBaseAndDefaultUriContainer<T> : UriContainer
    {
        public static Uri StaticBaseUri { get; set; }

        protected StaticBaseAndDefaultUriContainer() { }

        public StaticBaseAndDefaultUriContainer(Uri uri) : base(uri) { }

        public override Uri BaseUri
        {
            get { return StaticBaseUri; }
        }

        public new class Activator : UriContainer.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new StaticBaseAndDefaultUriContainer<T>();
            }
        }
    }
}
