/*
 * A StringContact for VAT registration numbers. The static constructor names the shared
 * ValueProperty with the resource value "VATRegistrationNumber" for this type, and the nested
 * Activator creates a VATRegistrationNumber whose Value the inherited FillProperties then
 * restores.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Data
{
    public class VATRegistrationNumber : StringContact
    {
        static VATRegistrationNumber()
        {
            Name.SetValue(ValueProperty.Metadata, new ResourceValue<string>("VATRegistrationNumber"), typeof(VATRegistrationNumber));
        }

        public VATRegistrationNumber(string value)
            : base(value)
        {
        }

        public VATRegistrationNumber()
        {
        }

        #region Activator...
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new VATRegistrationNumber();
            }
        }
        #endregion
    }
}
