/*
 * A string contact for e-mail addresses. The static constructor sets the value's Name metadata to
 * the "Email" resource for the Email type, and Activator creates empty instances for
 * deserialization.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Data
{
    public class Email : StringContact
    {
        static Email()
        {
            Name.SetValue(ValueProperty.Metadata, new ResourceValue<string>("Email"), typeof(Email));
        }

        public Email(string value) : base(value)
        {
        }

        public Email()
        {
        }

        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Email();
            }
        }
    }
}
