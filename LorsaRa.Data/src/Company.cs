/*
 * Company stores its name in its own field and every other contact detail as an entry in the
 * inherited Contacts collection, so each typed property reads the first entry of that type and its
 * setter swaps that entry out. The static constructor builds one property descriptor per exposed
 * property and marks all except Name as not sortable. Setters route through SetValue, which raises
 * the change and registers sub-change forwarding. After loading, FillProperties hooks up the name
 * and OnActivated hooks up the contact entries. DoClone repeats that wiring on the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System.Diagnostics;
using LorsaRa.Common.PropertyDefinitions;


namespace LorsaRa.Data
{
    using static LorsaRa.Common.Helper;
    using static LorsaRa.Common.Collections.Helper;
    using static LorsaRa.Common.PropertyDefinitions.Helper;


    /// <summary>
    /// A company keeps each contact detail, such as address or phone, as the first entry of that
    /// type in Contacts. The properties below read and replace those entries.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class Company : Subject,
        IDeserializable
    {
        /// <summary>
        /// The name descriptor's display text is looked up under the key "Company", while every
        /// other descriptor uses its own property name as the key.
        /// </summary>
        static Company()
        {
            NameProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(Name),
                false, false, new ResourceValue<string>("Company"));
            // Unlike Appearance's name, no Group metadata is set for this descriptor here.
            Metadata.SortPath[NameProperty.Metadata] = nameof(IMultiCulture<string>.Current);
            
            AddressProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(Address),
                false, false, new ResourceValue<string>(nameof(Address)));
            // Only the name can be sorted; every contact-type property is marked as not sortable.
            Metadata.IsSortable[AddressProperty.Metadata] = false;

            EmailProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(Email),
                false, false, new ResourceValue<string>(nameof(Email)));
            Metadata.IsSortable[EmailProperty.Metadata] = false;

            PhoneNumberProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(PhoneNumber),
                false, false, new ResourceValue<string>(nameof(PhoneNumber)));
            Metadata.IsSortable[PhoneNumberProperty.Metadata] = false;

            WebSiteProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(WebSite),
                false, false, new ResourceValue<string>(nameof(WebSite)));
            Metadata.IsSortable[WebSiteProperty.Metadata] = false;

            CompanyRegistrationNumberProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(CompanyRegistrationNumber),
                false, false, new ResourceValue<string>(nameof(CompanyRegistrationNumber)));
            Metadata.IsSortable[CompanyRegistrationNumberProperty.Metadata] = false;

            VATRegistrationNumberProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(VATRegistrationNumber),
                false, false, new ResourceValue<string>(nameof(VATRegistrationNumber)));
            Metadata.IsSortable[VATRegistrationNumberProperty.Metadata] = false;

            ContactPersonProperty = Common.PropertyDefinitions.Helper.PropertyOf<Company>(nameof(ContactPerson),
                false, false, new ResourceValue<string>(nameof(ContactPerson)));
            Metadata.IsSortable[ContactPersonProperty.Metadata] = false;
        }

        /// <summary>
        /// These fields are assigned in the static constructor, which runs before any instance or
        /// static member is used, so AvailableProperties never yields an unset descriptor.
        /// </summary>
        public static IProperty NameProperty;
        public static IProperty AddressProperty;
        public static IProperty EmailProperty;
        public static IProperty PhoneNumberProperty;
        public static IProperty WebSiteProperty;
        public static IProperty CompanyRegistrationNumberProperty;
        public static IProperty VATRegistrationNumberProperty;
        public static IProperty ContactPersonProperty;

        /// <summary>
        /// This is the only per-instance state declared in this class; the contact details live in
        /// Contacts instead.
        /// </summary>
        private IMultiCulture<string> _name;

        public Company()
        { }

        /// <summary>
        /// The order here puts ContactPerson before Address, which differs from the order in which
        /// the static constructor creates the descriptors.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Base properties come first, followed by the company-specific ones in this
                // display order.
                return base.AvailableProperties.Concat(
                   NameProperty,
                   ContactPersonProperty,
                    AddressProperty,
                    PhoneNumberProperty,
                    EmailProperty,
                    WebSiteProperty,
                    CompanyRegistrationNumberProperty,
                    VATRegistrationNumberProperty);
            } 
        }

        public IMultiCulture<string> Name
        {
            get
            {
                return _name;
            }
            set
            {
                // For an interface-typed value this is a reference comparison, so a distinct but
                // equal name object still goes through SetValue and raises a change.
                if (_name == value)
                    return;

                // Passing true makes inner changes of the multi-culture name reported as changes
                // of Name, the same as Street and City in Address.
                SetValue(nameof(Name), value, ref _name, registerSubChangeNotifications: true);
            }
        }

        /// <summary>
        /// Reads the first Address in Contacts; any further addresses in the list are ignored by
        /// this property.
        /// </summary>
        public Address Address
        {
            get
            {
                return Contacts.FirstOrDefault<Address>();
            }
            set
            {
                // The old entry is read before it is removed, so SetValue can report it as the
                // previous value.
                var oldValue = Address;
                // The old entry is removed before the null check, so assigning null clears the
                // address and raises no change notification.
                Contacts.Remove(oldValue);

                // The callback adds the new entry to Contacts instead of writing a field. There is
                // no same-reference check, so assigning the current address removes and re-adds
                // it. If Contacts held a second Address, the getter may return that one afterwards
                // instead of the new value.
                if (value != null)
                    this.SetValue<IContact>(nameof(Address), value, oldValue,
                        (v)=> { Contacts.Add(v); },
                        registerSubChangeNotifications:true );
            }
        }

        public PhoneNumber PhoneNumber
        {
            get
            {
                return Contacts.FirstOrDefault<PhoneNumber>();
            }
            set
            {
                var oldValue = PhoneNumber;
                // The same remove-then-add pattern as Address, applied to the first PhoneNumber
                // entry.
                Contacts.Remove(oldValue);

                if (value != null)
                    this.SetValue<IContact>(nameof(PhoneNumber), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }

        public Email Email
        {
            get
            {
                return Contacts.FirstOrDefault<Email>();
            }
            set
            {
                var oldValue = Email;
                // The same remove-then-add pattern as Address, applied to the first Email entry.
                Contacts.Remove(oldValue);

                if (value != null)
                    this.SetValue<IContact>(nameof(Email), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }

        public WebSite WebSite
        {
            get
            {
                return Contacts.FirstOrDefault<WebSite>();
            }
            set
            {
                var oldValue = WebSite;
                // The same remove-then-add pattern as Address, applied to the first WebSite entry.
                Contacts.Remove(oldValue);

                if (value != null)
                    this.SetValue<IContact>(nameof(WebSite), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }

        public CompanyRegistrationNumber CompanyRegistrationNumber
        {
            get
            {
                return Contacts.FirstOrDefault<CompanyRegistrationNumber>();
            }
            set
            {
                var oldValue = CompanyRegistrationNumber;
                // The same remove-then-add pattern as Address; this setter calls SetValue without
                // the this qualifier, which makes no difference.
                Contacts.Remove(oldValue);

                if (value != null)
                    SetValue<IContact>(nameof(CompanyRegistrationNumber), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }

        public Person ContactPerson
        {
            get
            {
                return Contacts.FirstOrDefault<Person>();
            }
            set
            {
                // The contact person is stored as a Person entry in Contacts, alongside the
                // address and phone entries.
                var oldValue = this.ContactPerson;
                Contacts.Remove(oldValue);

                // The person is checked with TypeHelper.IsNull instead of a plain null comparison,
                // unlike the other setters.
                if (!TypeHelper.IsNull(value))
                    this.SetValue<IContact>(nameof(ContactPerson), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }

        public VATRegistrationNumber VATRegistrationNumber
        {
            get
            {
                return Contacts.FirstOrDefault<VATRegistrationNumber>();
            }
            set
            {
                var oldValue = this.VATRegistrationNumber;
                // The same remove-then-add pattern as Address, applied to the first
                // VATRegistrationNumber entry.
                Contacts.Remove(oldValue);

                if (value != null)
                    this.SetValue<IContact>(nameof(VATRegistrationNumber), value, oldValue,
                        (v) => { Contacts.Add(v); },
                        registerSubChangeNotifications: true);
            }
        }



        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Only the name is written here; the contact entries are not added by this method and
            // rely on whatever base.Serialize writes.
            data.Add(this._name, nameof(Name));
        }

        /// <summary>
        /// After loading, forwards changes from the contact entries found in Contacts. The name is
        /// registered in FillProperties, not here.
        /// </summary>
        public void OnActivated(IReader reader)
        {
            // Each getter returns the first entry of its type after loading. When a type is
            // absent, its getter's result is passed as is, and no separate check happens here.
            RegisterSubChange(true, Address, nameof(Address));
            RegisterSubChange(true, PhoneNumber, nameof(PhoneNumber));
            RegisterSubChange(true, Email, nameof(Email));
            RegisterSubChange(true, WebSite, nameof(WebSite));
            RegisterSubChange(true, ContactPerson, nameof(ContactPerson));
            RegisterSubChange(true, VATRegistrationNumber, nameof(VATRegistrationNumber));
            RegisterSubChange(true, CompanyRegistrationNumber, nameof(CompanyRegistrationNumber));

        }

        /// <summary>
        /// Name and the contact entries are registered on the clone so it forwards its own changes.
        /// VAT and company registration numbers are not registered here, unlike in OnActivated.
        /// </summary>
        protected override object DoClone(object context)
        {
            // The contact entries registered below are the ones the clone's own Contacts returns.
            // Whether they are separate copies depends on base.DoClone.
            Company clone = base.DoClone(context) as Company;

            // A non-null name is replaced by its own copy, so edits to one company's name do not
            // reach the other.
            if (this._name != null)
                clone._name = this._name.CloneOrDefault();

            // This runs even when the name is null.
            clone.RegisterSubChange(true, clone._name, nameof(Name));

            // Registration uses the clone's getters, so forwarding is attached to the clone's
            // entries and not to the original's.
            clone.RegisterSubChange(true, clone.Address, nameof(Address));
            clone.RegisterSubChange(true, clone.PhoneNumber, nameof(PhoneNumber));
            clone.RegisterSubChange(true, clone.Email, nameof(Email));
            clone.RegisterSubChange(true, clone.WebSite, nameof(WebSite));
            clone.RegisterSubChange(true, clone.ContactPerson, nameof(ContactPerson));

            return clone;
        }

        /// <summary>
        /// Loading creates an empty Company, fills the name through FillProperties, and leaves
        /// registration of the contact entries to OnActivated.
        /// </summary>
        public class Activator :
            Subject.Activator
        {

            public override object CreateObject(IDeserializationData data)
            {
                // The deserialization data is not used here; all values are filled in afterwards.
                return new Company();
            }

            /// <summary>
            /// The name field is set directly, so no change notification is raised during loading.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
                // The base fill runs first. The name is then read with "as", so a stored value of
                // another type becomes null instead of throwing, unlike the hard cast in Address.
                base.FillProperties(data, item);
                (item as Company)._name = data.GetPropertyValue(nameof(Name)) as IMultiCulture<string>;
                (item as Company).RegisterSubChange(register: true, (item as Company)._name, nameof(Name));
            }
        }
    }
}
