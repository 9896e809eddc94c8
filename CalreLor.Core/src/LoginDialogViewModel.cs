namespace CalreLor.Core
{
	using LorsaRa.Common;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.IO;
	using LorsaRa.Common.MVVM;
	using CalreLor.Core.ServerServices;
	using System;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Threading.Tasks;
	using System.Windows;
	using CalreLor.Core.Project;
	using Properties;

	/// <summary>
	/// Provides access to view model of the login dialog.
	/// </summary>
	/// <seealso cref="LorsaRa.Common.MVVM.WindowViewModelBase{T}" />
	public class LoginDialogViewModel : WindowViewModelBase<object>
	{
		#region Fields

		private string _userEmail;
		private string _password;
		private bool _verifying;
		private ILoginService _loginService;
		private IServerConfigurationService _serverConfigurationService;

		#endregion Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="LoginDialogViewModel"/> class.
		/// </summary>
		/// <param name="loginService">Service used for login.</param>
		/// <param name="serverConfigurationService">Service used for server configuration.</param>
		public LoginDialogViewModel(ILoginService loginService, IServerConfigurationService serverConfigurationService)
		{
			// The stored user name is encrypted; it is decrypted only when present, so a first
			// start shows an empty email.
			if(!String.IsNullOrEmpty(Properties.Settings.Default.UserName))
			{
				this._userEmail = DeploymentManager.Instance.DecryptString(Properties.Settings.Default.UserName);
			}
			this.WindowTitle = ResourceValue<string>.GetValue("Login");
			this._loginService = loginService;
			this._serverConfigurationService = serverConfigurationService;
		}

		#endregion Construction

		#region Properties

		#region UserEmail

		/// <summary>
		/// Gets or sets the email address of the active used.
		/// </summary>
		public string UserEmail
		{
			get
			{
				return this._userEmail;
			}
			set
			{
				this.SetValue(nameof(this.UserEmail), this._userEmail != value, value, ref this._userEmail);
			}
		}

		#endregion UserEmail

		#region Password

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		public string Password
		{
			get
			{
				return this._password;
			}
			set
			{
				this.SetValue(nameof(this.Password), this._password != value, value, ref this._password);
			}
		}

		#endregion Password

		#region Verifying

		/// <summary>
		/// Gets or sets a value indicating whether login process is verifying the user credentials.
		/// </summary>
		public bool Verifying
		{
			get
			{
				return this._verifying;
			}
			set
			{
				this.SetValue(nameof(this.Verifying), this._verifying != value, value, ref this._verifying);
			}
		}

		#endregion Verifying

		#endregion Properties

		#region Methods

		#region InitCommands

		/// <summary>
		/// Initializes all commands provided by this instance.
		/// </summary>
		protected override void InitCommands()
		{
			this.Commands.Add(this.OnLogin, this.OnCanLogin, "Login", ResourceValue<string>.GetValue("Login"));
		}
		#endregion InitCommands

		#region OnCanLogin

		/// <summary>
		/// Determines whether login can be executed (the command's CanExecute delegate);
		/// </summary>
		/// <returns><see langword="true" /> if login can be executed; otherwise, <see langword="false" />.</returns>
		private bool OnCanLogin()
		{
			// Login is allowed only when no check is running, both fields are filled and a server
			// configuration exists, which ApplyServerConfiguration reads.
			return (!this.Verifying) && (!String.IsNullOrEmpty(this.UserEmail)) && (!String.IsNullOrEmpty(this.Password)) && (DeploymentManager.Instance.ServerConfiguration.IsNotNull<ServerConfiguration>());
		}

		#endregion OnCanLogin

		#region OnLogin

		/// <summary>
		/// Executes the execute delegates of the login command.
		/// </summary>
		private async Task OnLogin()
		{
			// Set before awaiting so OnCanLogin disables the command and a second login cannot
			// start meanwhile.
			this.Verifying = true;
			var key = await this._loginService.Login(this.UserEmail, this.Password);

			// A null or empty key means the credentials were rejected; the dialog stays open for
			// another try.
			if(String.IsNullOrEmpty(key))
			{
				this.Verifying = false;
                LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("LoginFailed"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Error);
			}
			else
			{
                var configuration = await this._serverConfigurationService.GetConfiguration(key);
                // When no configuration comes back, the dialog still closes, and settings and
                // database stay as they were.
                if (configuration != null)
                {
                    this.ApplyServerConfiguration(configuration);
                    DeploymentManager.Instance.ServerConfiguration = configuration;
                    DeploymentManager.Instance.CheckForUpdatesAsync();
                }

                this.NavigateBack();
                this.Verifying = false;

                // Clear runs last, after navigation and after Verifying is reset.
                this.Clear();
            }
		}

		#endregion OnLogin

		private void ApplyServerConfiguration (ServerConfiguration sc)
        {
            var name = LorsaRa.Common.Collections.Helper.NonNull(new string[] { sc.FirstName, sc.LastName }).ToText(null, " ");
            // The old country is read before anything changes, so the current database is backed
            // up under the country it belongs to.
            var tmpCountryShortcut = DeploymentManager.Instance.ServerConfiguration.CountryShortcut;

            ApplicationSettings.Instance.SetValue(Helper.NameProperty, sc.CompanyName.Invariant());
            ApplicationSettings.Instance.SetValue(Helper.ContactPersonProperty, name);
            // The logo and web site are reset, since the server configuration supplies neither.
            ApplicationSettings.Instance.SetValue(Helper.LogoProperty, null);
            ApplicationSettings.Instance.SetValue(Helper.WebSiteProperty, new LorsaRa.Data.WebSite());
            ApplicationSettings.Instance.SetValue(Helper.PhoneNumberProperty, new LorsaRa.Data.PhoneNumber(sc.UserPhone));
            ApplicationSettings.Instance.SetValue(Helper.EmailProperty, new LorsaRa.Data.Email(sc.UserEmail));
            // The address is changed in place only if one already exists; otherwise no address is
            // created.
            if (ApplicationSettings.Instance.GetValue(Helper.AddressProperty) is LorsaRa.Data.Address address)
            {
                address.City = sc.UserCity.Invariant();
                address.Street = sc.UserStreet.Invariant();
                address.ZipCode = sc.UserZipCode;
            }

            // The data source is closed first so its file can be copied and deleted.
            DataSource.Instance.Close();
            var databasePath = DataSource.Instance.FileName;
            // Copy the country dependent database from local backup to live folder
            try
            {
                // Order matters: back up the current country's file, delete the live file, then
                // copy in the new country's file.
                DeploymentManager.CopyDataSourceFileToBackup(tmpCountryShortcut);

                if(System.IO.File.Exists(databasePath))
                    System.IO.File.Delete(DataSource.Instance.FileName);

                DeploymentManager.CopyDataSourceFileFromBackup(sc?.CountryShortcut);
            }
            catch (Exception ex)
            {
                // A failed copy or delete is only logged; the login still completes, and the live
                // database may then be missing.
                ApplicationLog.Instance.AddException(ex);
            }
        }
    

		#endregion Methods
	}
}
