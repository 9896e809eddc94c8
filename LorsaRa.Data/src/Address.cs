/*
 * Represents a postal address as a contact made of a multi-culture street, a multi-culture city
 * and a plain zip-code string. Changes go through SetValue. The two multi-culture values are
 * hooked up with RegisterSubChange whenever they are assigned, whether by the constructor, a
 * setter, cloning or the nested Activator during deserialization. Serialize writes Street, City
 * and ZipCode under their member names after the base data, and Activator.FillProperties reads
 * them back under the same names, so the keys on both sides must stay in step. ToString joins the
 * current-culture parts into one or two lines.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

using static LorsaRa.Common.Helper;
using static LorsaRa.Common.PropertyDefinitions.Helper;



namespace LorsaRa.Data
{
    public class Address : Contact
    {
        public static readonly IProperty StreetProperty;
        public static readonly IProperty CityProperty;
        public static readonly IProperty ZipCodeProperty;

        /// <summary>
        /// Each descriptor gets two false flags and a display-name resource keyed by the member
        /// name, and AvailableProperties exposes all three.
        /// </summary>
        static Address()
        {
            StreetProperty =
                (Common.PropertyDefinitions.Helper.PropertyOf<Address>(nameof(Street),
                    false, false, new ResourceValue<string>(nameof(Street))));

            CityProperty =
                (Common.PropertyDefinitions.Helper.PropertyOf<Address>(nameof(City),
                    false, false, new ResourceValue<string>(nameof(City))));

            ZipCodeProperty =
                (Common.PropertyDefinitions.Helper.PropertyOf<Address>(nameof(ZipCode),
                    false, false, new ResourceValue<string>(nameof(ZipCode) )));
        }

        private IMultiCulture<string> _city;
        private IMultiCulture<string> _street;
        private string _zipCode;

        public Address()
        { }

        public Address(IMultiCulture<string> street,
            IMultiCulture<string> city, string zipCode )
        {
            this._street = street;
            this._city = city;
            this._zipCode = zipCode;
            // Only the multi-culture values are registered for sub-change notifications; the zip
            // code is a plain string and gets no registration.
            RegisterSubChange(register: true, _street, nameof(Street));
            RegisterSubChange(register: true, _city, nameof(City));
        }

        public IMultiCulture<string> Street
        {
            get
            {
                return _street;
            }
            set
            {
                // The == here compares interface references, so assigning the same instance again
                // skips SetValue and raises no change.
                if (this._street == value)
                    return;

                SetValue(nameof(Street), value, ref _street, registerSubChangeNotifications: true);
            }
        }

        public IMultiCulture<string> City
        {
            get
            {
                return _city;
            }
            set
            {
                // The double negation reduces to _city == value, so this returns on the same
                // reference, just like the Street setter.
                if (!(_city == value) == false)
                    return;

                SetValue(nameof(City), value, ref _city, registerSubChangeNotifications: true);
            }
        }

        public string ZipCode
        {
            get
            {
                return _zipCode;
            }
            set
            {
                if (_zipCode == value)
                    return;

                // Unlike Street and City, a zip code change is raised with registerSubChangeNotifications
                // false.
                SetValue(nameof(ZipCode), value, ref _zipCode, registerSubChangeNotifications: false);
            }
        }
        


        /// <summary>
        /// Yields City before Street, and that is the order consumers of the property list see.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return CityProperty;
                yield return StreetProperty;
                yield return ZipCodeProperty;
            }
        }

        public override string ToString()
        {
            return ToString(City?.Current, Street?.Current, ZipCode);
        }

        /// <summary>
        /// Builds up to two lines from the non-empty parts: the street on the first line, then the
        /// zip code and the city separated by a space. For example, street "Main St", zip "12345"
        /// and city "Town" give "Main St", a newline, and "12345 Town". Street and city without a
        /// zip give "Main St", a newline, and "Town". All parts null or empty give an empty string.
        /// </summary>
        public static string ToString(string city, string street,
            string zipCode)
        {
            string addr = string.Empty;
            if (!string.IsNullOrEmpty(street))
                addr = street;
            
            if (!string.IsNullOrEmpty(addr))
            {
                // The line break is added only when something follows the street, so a street on
                // its own has no trailing newline.
                if (!string.IsNullOrEmpty(zipCode) || !string.IsNullOrEmpty(city))
                {
                    addr += "\n";
                }
            }

            // Records that a zip code was written, so a city that follows is separated from it by
            // a space and not glued to it.
            bool zipCodeAndOrCity = false;
            if (!string.IsNullOrEmpty(zipCode))
            {
                zipCodeAndOrCity = true;
                if (string.IsNullOrEmpty(addr))
                    addr = zipCode;
                else
                    addr += zipCode;
            }

            if (!string.IsNullOrEmpty(city))
            {
                if (string.IsNullOrEmpty(addr))
                    addr = city;
                else
                {
                    if (zipCodeAndOrCity)
                        addr += " " + city;
                    else
                        addr += city;
                }
            }
            
            return addr;
        }

        /// <summary>
        /// The base data is written first. ZipCode goes through AddReferenceType, while the two
        /// multi-culture values use Add.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_street, nameof(Street));
            data.Add(_city, nameof(City));
            data.AddReferenceType(_zipCode, nameof(ZipCode));

        }


        /// <summary>
        /// The street and city held by the base clone are replaced by copies made with
        /// CloneOrDefault and registered on the clone. The copy therefore tracks its own values and
        /// not the original's. The zip code string is left as the base clone holds it.
        /// </summary>
        protected override object DoClone(object context)
        {
            Address clone = base.DoClone(context) as Address;
                        
            if (_street != null)
            {
                clone._street = _street.CloneOrDefault();
                clone.RegisterSubChange(true, clone._street, nameof(Street));
            }

            if (_city != null)
            {
                clone._city = _city.CloneOrDefault();
                clone.RegisterSubChange(true, clone._city, nameof(City));
            }
            
            return clone ;
        }





        /// <summary>
        /// Counterpart for deserialization: CreateObject returns an empty Address, and
        /// FillProperties then sets its fields.
        /// </summary>
        public class Activator : Contact.Activator
        {

            public override object CreateObject(IDeserializationData data)
            {
                return new Address();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                {
                    var adr = item as Address ;
                    // The fields are set directly rather than through the setters, and the
                    // registration follows afterwards. The direct cast throws if the stored value
                    // is not an IMultiCulture<string>, while the as-cast for ZipCode yields null
                    // for a non-string value.
                    adr._street = (IMultiCulture<string>) data.GetPropertyValue("Street");
                    adr._city = (IMultiCulture<string>) data.GetPropertyValue("City");
                    adr._zipCode = data.GetPropertyValue("ZipCode") as string;
                    adr.RegisterSubChange(true, adr._city, nameof(City));
                    adr.RegisterSubChange(true, adr._street, nameof(Street));
                }
            }


        }
    }
}
