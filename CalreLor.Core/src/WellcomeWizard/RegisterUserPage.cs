/*
 * Collects registration details for a wizard page that shares the wizard's Data. Each property is
 * routed through SetValue along with a changed check. The constructor builds a ViewModelValidator
 * with these rules: first and last name need at least one character, and the email goes through
 * the shared email check for the current culture. Password must have at least eight characters and
 * pass a match check, and PasswordVerification must equal Password. Changing CountryCode makes the
 * parent data refresh the terms and GDPR links for this page, asynchronously.
 */
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.ServerTools;
using System.Globalization;
using System.Windows;

namespace CalreLor.Core.WellcomeWizard
{
	public class RegisterUserPage : SimpleWizardSubDataBase<Data>
	{
		#region Fields
		private string _email;
		private string _passwordVerification;
		private string _password;
		private string _lastName, _city, _street, _zipCode, _companyName, _firstName, _phoneNumber;
		private System.Uri _GDPRUri;
		private System.Uri _termsOfUseUri;
		private bool _acceptsTermsOfUse;
		private bool _acceptsGDPR;
		private bool _female;
		private bool _scholar;
		private RegionInfo _countryCode;
		private StringValidator _passwordValidator;
		private ImageData _logo;
		#endregion

		#region Construction
		public RegisterUserPage(Data data, RegionInfo countryCode, RegionInfo[] availableCountryCodes)
			: base(data)
		{
			// Minimum length 8, no practical maximum. It is kept in a field because the Password
			// rule below calls it by hand before its own match check.
			_passwordValidator = new StringValidator(8, int.MaxValue);
			// Written straight to the field, bypassing SetValue, so building the page does not
			// start the country-driven URI refresh.
			_countryCode = countryCode;
			this.AvailableCountryCodes = availableCountryCodes;

			// The validator has to exist before the per-property rules are registered on it.
			Validator = new ViewModelValidator(this);

			Validator.PropertyValidators["FirstName"] = new StringValidator(1, int.MaxValue);
			Validator.PropertyValidators["LastName"] = new StringValidator(1, int.MaxValue);
			Validator.PropertyValidators["Email"] = new DelegateValidator((value, owner) =>
			{
				return LorsaRa.Common.ServerTools.Validator.ValidateEmail(value as string, CultureInfo.CurrentCulture);
			});

			Validator.PropertyValidators["Password"] = new DelegateValidator((value, owner) =>
			{
				// The length rule runs first, and the match check runs only if it passes. A
				// five-character password therefore reports the length error, not a mismatch.
				var error = _passwordValidator.Validate(value, owner);
				if (string.IsNullOrEmpty(error))
				{
					var vm = (owner as RegisterUserPage);
					if ((value as string) != vm.Password)
						error = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("PasswordsDoNotMatch");
				}
				return error;
			});

			Validator.PropertyValidators["PasswordVerification"] = new DelegateValidator((value, owner) =>
			{
				// An empty string means valid. If both fields are still null, null != null is
				// false, so no error is produced.
				var error = string.Empty;

				var vm = (owner as RegisterUserPage);
				if ((value as string) != vm.Password)
					error = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("PasswordsDoNotMatch");
				return error;
			});

			// Ties PasswordVerification to Password in the validator, since the verification rule
			// reads Password.
			Validator.AddDependencies("Password", "PasswordVerification");

			// Runs every rule once at construction, so empty required fields such as FirstName or
			// a short password count as invalid before the user types anything.
			Validator.ValidateAllProperties();
		}
		#endregion

		#region Properties
		public RegionInfo CountryCode
		{
			get
			{
				return _countryCode;
			}
			set
			{
				this.SetValue("CountryCode", _countryCode != value, value, ref _countryCode, true);
			}
		}
		/// <summary>
		/// Set once in the constructor and never replaced; it is the list of choices offered for
		/// CountryCode.
		/// </summary>
		public RegionInfo[] AvailableCountryCodes { get; }

		public bool Female
		{
			get
			{
				return _female;
			}
			set
			{
				this.SetValue("Female", _female != value, value, ref _female, true);
			}
		}
		public bool Scholar
		{
			get
			{
				return _scholar;
			}
			set
			{
				this.SetValue("Scholar", _scholar != value, value, ref _scholar, true);
			}
		}
		public string City
		{
			get
			{
				return _city;
			}
			set
			{
				this.SetValue("City", _city != value, value, ref _city, true);
			}
		}
		public string Street
		{
			get
			{
				return _street;
			}
			set
			{
				this.SetValue("Street", _street != value, value, ref _street, true);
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
				this.SetValue("ZipCode", _zipCode != value, value, ref _zipCode, true);
			}
		}

		public string CompanyName
		{
			get
			{
				return _companyName;
			}
			set
			{
				this.SetValue("CompanyName", _companyName != value, value, ref _companyName, true);
			}
		}

		public string FirstName
		{
			get
			{
				return _firstName;
			}
			set
			{
				this.SetValue("FirstName", _firstName != value, value, ref _firstName, true);
			}
		}
		
		public string LastName
		{
			get
			{
				return _lastName;
			}
			set
			{
				this.SetValue("LastName", _lastName != value, value, ref _lastName, true);
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				this.SetValue("PhoneNumber", _phoneNumber != value, value, ref _phoneNumber, true);
			}
		}
		public ImageData Logo
		{
			get
			{
				return _logo;
			}
			set
			{
				this.SetValue("Logo", _logo != value, value, ref _logo, true);
			}
		}

		public bool AcceptsTermsOfUse
		{
			get
			{
				return _acceptsTermsOfUse;
			}
			set
			{
				this.SetValue("AcceptsTermsOfUse", _acceptsTermsOfUse != value, value, ref _acceptsTermsOfUse, true);
			}
		}
		public bool AcceptsGDPR
		{
			get
			{
				return _acceptsGDPR;
			}
			set
			{
				this.SetValue("AcceptsGDPR", _acceptsGDPR != value, value, ref _acceptsGDPR, true);
			}
		}

		public System.Uri GDPRUri
		{
			get
			{
				return _GDPRUri;
			}
			set
			{
				this.SetValue("GDPRUri", _GDPRUri != value, value, ref _GDPRUri, true);
			}
		}
		public System.Uri TermsOfUseUri
		{
			get
			{
				return _termsOfUseUri;
			}
			set
			{
				this.SetValue("TermsOfUseUri", _termsOfUseUri != value, value, ref _termsOfUseUri, true);
			}
		}
		
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				this.SetValue("Password", _password != value, value, ref _password, true);
			}
		}

		public string PasswordVerification
		{
			get
			{
				return _passwordVerification;
			}
			set
			{
				this.SetValue("PasswordVerification", _passwordVerification != value, value, ref _passwordVerification, true);
			}
		}

		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				this.SetValue("Email", _email != value, value, ref _email, true);
			}
		}

		public ViewModelValidator Validator { get; private set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the two-letter ISO code of the selected region, or null when no region is
		/// chosen. Any casing of "us" is replaced with "CO": for example, "US" gives "CO" and "DE"
		/// stays "DE".
		/// </summary>
		public string GetCountryCode()
		{
			var countryCode = this.CountryCode?.TwoLetterISORegionName;
			if (string.Equals("us", countryCode, System.StringComparison.InvariantCultureIgnoreCase))
				countryCode = "CO";
			return countryCode;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// The base notification runs first. For CountryCode the await finishes after the setter
		/// has returned, so the URIs update later, through their own setters.
		/// </summary>
		protected async override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if (propertyName == "CountryCode")
				// URL are country specific
				await this.ParentData.UpdateTermUris(this);
		}
		#endregion
	}
}
