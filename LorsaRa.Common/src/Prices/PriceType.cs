/*
 * A price type identified by a Guid with a multi-culture name. Default is the predefined instance,
 * whose name comes from the resource key "Default".
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Prices
{
    public class PriceType : MultiCultureContext<Guid>, IPriceType
    {
        #region CTOR
        public PriceType(Guid guid, IMultiCulture<string> name) : base(guid, name)
        {
        }
        #endregion

        #region Predefined price types
        public readonly static PriceType Default = new PriceType(
            new Guid("{9A61B8E5-1D70-479C-9F4C-8D29CF95F059}"),
            new ResourceValue<string>("Default")
            );
        #endregion

        #region Serialization support
        public new class Activator : MultiCultureContext<Guid>.Activator
        {
            /// <summary>
            /// Unboxing Id throws if the property is missing or not a Guid. The Name cast throws
            /// only for a non-null value that is not IMultiCulture&lt;string&gt;.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new PriceType(
                    (Guid)data.GetPropertyValue("Id"),
                    (IMultiCulture<string>)data.GetPropertyValue("Name"));
            }
        }
        #endregion
    }
}
