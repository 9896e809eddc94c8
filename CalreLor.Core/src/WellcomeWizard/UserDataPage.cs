/*
 * Wizard page that holds a user's contact details, a logo, links to terms of use and privacy
 * terms, and two acceptance flags as bindable properties. Each setter hands SetValue the property
 * name, whether the new value differs from the stored one, the new value and the backing field.
 * Init fills the links and contact fields from a ServerConfiguration; if the links fail to parse,
 * the error is logged and the contact fields are still copied.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace CalreLor.Core.WellcomeWizard
{
    public class UserDataPage : SimpleWizardSubDataBase<Data>
    {
        private string _city;
        private string _street;
        private string _zipCode;
        private string _companyName;
        private string _fullName;
        private string _email;
        private string _phoneNumber;
        private Uri _gdprUri;
        private Uri _termsOfUseUri;
        /// <summary>
        /// Both acceptance flags start false, and Init never sets them, so only the user's input
        /// changes them.
        /// </summary>
        private bool _acceptsTermsOfUse;
        private bool _acceptsGDPR;
        private LorsaRa.Common.ImageData _logo;

        public UserDataPage(Data data)
            : base(data)
        {
        }

        public string City
        {
            get { return _city; }
            set
            {
                // String != compares text by value, so assigning the same text again passes false
                // as the change flag.
                SetValue(nameof(City), _city != value, value, ref _city);
            }
        }

        public string Street
        {
            get { return _street; }
            set
            {
                SetValue(nameof(Street), _street != value, value, ref _street);
            }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set
            {
                SetValue(nameof(ZipCode), _zipCode != value, value, ref _zipCode);
            }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                SetValue(nameof(CompanyName), _companyName != value, value, ref _companyName);
            }
        }

        public string FullName
        {
            get { return _fullName; }
            set
            {
                SetValue(nameof(FullName), _fullName != value, value, ref _fullName);
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                SetValue(nameof(Email), _email != value, value, ref _email);
            }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                SetValue(nameof(PhoneNumber), _phoneNumber != value, value, ref _phoneNumber);
            }
        }

        public LorsaRa.Common.ImageData Logo
        {
            get { return _logo; }
            set
            {
                // Compared by reference, so a different ImageData instance counts as a change even
                // if its contents match.
                SetValue(nameof(Logo), !ReferenceEquals(_logo, value), value, ref _logo);
            }
        }

        public bool AcceptsTermsOfUse
        {
            get => _acceptsTermsOfUse;
            set
            {
                SetValue(nameof(AcceptsTermsOfUse), _acceptsTermsOfUse != value, value, ref _acceptsTermsOfUse);
            }
        }

        public bool AcceptsGDPR
        {
            get => _acceptsGDPR;
            set
            {
                SetValue(nameof(AcceptsGDPR), _acceptsGDPR != value, value, ref _acceptsGDPR);
            }
        }

        public Uri GDPRUri
        {
            get => _gdprUri;
            set
            {
                // Uri overloads != to compare by value rather than by reference.
                SetValue(nameof(GDPRUri), _gdprUri != value, value, ref _gdprUri);
            }
        }

        public Uri TermsOfUseUri
        {
            get => _termsOfUseUri;
            set
            {
                SetValue(nameof(TermsOfUseUri), _termsOfUseUri != value, value, ref _termsOfUseUri);
            }
        }

        // METHODS

        public void Init(ServerConfiguration sc)
        {
            // Both links share one try block: if TermsOfUse is null or malformed, the constructor
            // throws before GDPRUri is assigned, so GDPRUri keeps its previous value.
            try
            {
                this.TermsOfUseUri = new Uri(sc.TermsOfUse);
                this.GDPRUri = new Uri(sc.GDPRTerms);
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed so the contact fields below are still
                // filled.
                LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
            }

            // Joins the first and last name with a single space, after passing the array through
            // NonNull.
            var fullName = new string[] { sc.FirstName, sc.LastName }.NonNull().ToText(null, " ");
            // FullName is replaced only when the joined name is non-empty, so a name already on
            // the page survives a configuration without one.
            if(!string.IsNullOrEmpty(fullName))
            {
                this.FullName = fullName;
            }
            // The remaining fields are copied unconditionally, so null or empty configuration
            // values overwrite anything already entered.
            this.CompanyName = sc.CompanyName;
            this.Email = sc.UserEmail;
            this.PhoneNumber = sc.UserPhone;
            this.City = sc.UserCity;
            this.ZipCode = sc.UserZipCode;
            this.Street = sc.UserStreet;
        }
    }
}
