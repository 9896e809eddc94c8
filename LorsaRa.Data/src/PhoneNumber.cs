/*
 * A StringContact for phone numbers. The static constructor gives the shared ValueProperty the
 * resource-backed name "PhoneNumber" for this type, and the nested Activator creates a PhoneNumber
 * whose Value the inherited FillProperties restores.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Data
{
    public class PhoneNumber : StringContact
    {
        static PhoneNumber()
        {
            Name.SetValue(ValueProperty.Metadata, new ResourceValue<string>("PhoneNumber"), typeof(PhoneNumber));
        }

        public PhoneNumber(string value)
            : base(value)
        {
        }

        public PhoneNumber()
        {
        }

        #region Activator...
         public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PhoneNumber();
            }
        }
        #endregion
       
    }
}
