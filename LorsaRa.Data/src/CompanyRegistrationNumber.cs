/*
 * A string-valued contact for a company registration number. Its static constructor gives the
 * inherited Value property the display-name resource "CompanyRegistrationNumber", passing this
 * type. The nested Activator changes only which object deserialization creates and keeps the base
 * filling logic.
 */
using System;

using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Common;

namespace LorsaRa.Data
{
    public class CompanyRegistrationNumber : StringContact
    {
        static CompanyRegistrationNumber()
        {
            Metadata.Name.SetValue(ValueProperty.Metadata, new ResourceValue<string>("CompanyRegistrationNumber"), typeof(CompanyRegistrationNumber), null);
        }

        public CompanyRegistrationNumber(string value) : base(value)
        {
        }

        public CompanyRegistrationNumber()
        { }

        public new class Activator :
            StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CompanyRegistrationNumber();
            }
        }
    }
}
