/*
 * Runs a five-page welcome wizard: login, user data and video pages form the linear Next/Back
 * path, while reset-password and register pages are entered through their own commands and always
 * lead back to the start. InitCommands registers every command under a name, and UpdateCommands
 * rebinds the two generic buttons, Command1 and Command2, to those named commands whenever the
 * page changes. On the login page, Next first calls the login service, and on success TryLogin
 * re-enters GoNext to advance. Registration skips the user data page and jumps straight to the
 * video page with Back disabled. IsLoading is raised around server calls and blocks Next while
 * they run.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.ServerTools;
using LorsaRa.Data;
using CalreLor.Core.ServerServices;
using BradazaEmail = LorsaRa.Data.Email;

namespace CalreLor.Core.WellcomeWizard
{
  public class Data : SimpleWizardDataBase, IViewModelWithWindowClosingCommand
  {
    private bool _isLoading;
    /// <summary>
    /// Set true in the constructor and false only after a successful registration; UpdateCommands
    /// reads it to decide whether the video page offers a Back command.
    /// </summary>
    private bool _canGoBackFromVideoPage;
    private ILoginService _loginService;
    private IResetPasswordService _resetPasswordService;
    private IServerConfigurationService _serverConfigurationService;
    private IRegisterUserService _registerUserServiceService;
    /// <summary>
    /// Backing fields for Command1 and Command2; they hold commands looked up by name in Commands,
    /// or null.
    /// </summary>
    private ICommand _command1;
    private ICommand _command2;

    /// <summary>
    /// Initializes a new instance of the <see cref="Data"/> class.
    /// </summary>
    public Data(ILoginService loginService, IServerConfigurationService serverConfigurationService, IRegisterUserService registerUserServiceService, IResetPasswordService resetPasswordService, RegionInfo countryCode, RegionInfo[] availableCountryCodes)
    {
      // Define all pages of the wizard.
      Pages.Add(new LoginPage(this));
      // The order of Pages.Add fixes the indices: login 0, user data 1, video 2, reset password 3,
      // register 4. CanFinish and GoToStart rely on these indices.
      Pages.Add(new UserDataPage(this));
      Pages.Add(new VideoPage(this));
      Pages.Add(new ResetPasswordPage(this));
      Pages.Add(new RegisterUserPage(this, countryCode, availableCountryCodes));
      Pages.CurrentIndex = 0;

      // The login page is current here, so Command1 and Command2 are bound to the commands
      // registered as Cancel and GoNext.
      UpdateCommands();

      _serverConfigurationService = serverConfigurationService;
      _registerUserServiceService = registerUserServiceService;
      _resetPasswordService = resetPasswordService;

      _loginService = loginService;
      _canGoBackFromVideoPage = true;

      // Passes Command1 and Command2 to the base's RefreshCommandsOnPropertyChange, so reassigning
      // either button goes through its command refresh.
      RefreshCommandsOnPropertyChange(nameof(Command1));
      RefreshCommandsOnPropertyChange(nameof(Command2));
    }

    #region Public properties

    /// <summary>
    /// Represents the common Command1 (what this is depends on the page).
    /// </summary>
    public ICommand Command1
    {
      get { return _command1; }
      // Commands are compared by reference, so only assigning a different command instance counts
      // as a change.
      set { SetValue(nameof(Command1), _command1 != value, value, ref _command1, true); }
    }

    /// <summary>
    /// Represents the common Command2 (what this is depends on the page).
    /// </summary>
    public ICommand Command2
    {
      get { return _command2; }
      set { SetValue(nameof(Command2), _command2 != value, value, ref _command2, true); }
    }

    public bool IsLoading
    {
      get => _isLoading;
      set => SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading, true);
    }

    /// <summary>
    /// Looks up the command registered as "WindowClosing" in InitCommands; the as-cast yields null
    /// if the entry is missing or of another type.
    /// </summary>
    public RelayCommand<CancelEventArgs> WindowClosingCommand => Commands.FirstOrDefault("WindowClosing") as RelayCommand<CancelEventArgs>;

    /// <summary>
    /// Represents the assigned installation id; or null (not assigned)
    /// </summary>
    public string InstallId { get; set; }

    #endregion

    #region Public methods

    public override bool CanFinish()
    {
      // Index 2 is the video page given the constructor's order, so Finish is only available
      // there.
      return Pages.CurrentIndex == 2;
    }

    public override void Finish()
    {
      VideoPage videoPage = Pages.OfType<VideoPage>().FirstOrDefault();
      if (videoPage != null)
        videoPage.VideoSource = null;

      base.Finish();
    }

    /// <inheritdoc/>
    public override bool CanGoNext()
    {
      if (!base.CanGoNext())
        return false;

      // IsLoading is true while a login, reset or registration request is running, which keeps
      // Next from starting a second request.
      if (IsLoading)
        return false;

      if (CurrentPage is UserDataPage userDataPage)
      {
        if (!userDataPage.AcceptsGDPR || ! userDataPage.AcceptsTermsOfUse)
          return false;
      }

      // Only the login and user data pages add conditions; the other pages need only the base
      // check and no pending request.
      if (CurrentPage is LoginPage loginPage)
      {
        if (string.IsNullOrEmpty(loginPage.UserName) || string.IsNullOrEmpty(loginPage.Password))
          return false;
      }

      return true;
    }

    /// <inheritdoc/>
    public override async void GoNext()
    {
      if (CurrentPage is LoginPage loginPage)
      {
        // Without an install id the user has not logged in yet, so Next triggers TryLogin instead
        // of moving on. On success TryLogin calls GoNext again, and with InstallId now set it
        // falls through to base.GoNext.
        if (string.IsNullOrEmpty(InstallId))
        {
          await TryLogin(loginPage);
          return;
        }
      }

      // The data is saved before base.GoNext because CurrentPage afterwards is already the next
      // page.
      if (CurrentPage is UserDataPage userPage)
      {
        SaveDataToApplicationSettings(userPage);
      }

      base.GoNext();

      // Checked after navigation, so this prepares the page that was just entered; without a
      // server configuration the page is left as it is.
      if (CurrentPage is UserDataPage userDataPage)
      {
        ServerConfiguration serverConfiguration = DeploymentManager.Instance.ServerConfiguration;
        if (serverConfiguration != null)
        {
          userDataPage.Init(serverConfiguration);
        }
      }
      else if (CurrentPage is VideoPage videoPage)
      {
        ServerConfiguration serverConfiguration = DeploymentManager.Instance.ServerConfiguration;
        if (serverConfiguration != null)
        {
          SetVideoSource(videoPage, serverConfiguration);
        }
      }

      UpdateCommands();
    }

    /// <summary>
    /// Static so that GoNext and OnConfirmRegistration share it. A Video value that is not an
    /// absolute URI makes the Uri constructor throw; the exception is logged and VideoSource keeps
    /// its previous value.
    /// </summary>
    private static void SetVideoSource(VideoPage vpd, ServerConfiguration serverConfiguration)
    {
      try
      {
        vpd.VideoSource = new Uri(serverConfiguration.Video, UriKind.Absolute);
      }
      catch (Exception ex)
      {
        ApplicationLog.Instance.AddException(ex);
      }
    }

    /// <inheritdoc/>
    public override void GoBack()
    {
      // These pages sit after the video page in the list, so base.GoBack would step from reset
      // password (3) to the video page (2); jumping to the start avoids that.
      if (CurrentPage is RegisterUserPage || CurrentPage is ResetPasswordPage)
      {
        GoToStart();
        return;
      }

      base.GoBack();

      UpdateCommands();

      // Coming back to the login page discards the password, the install id and the stored user
      // data, so the next Next must log in again.
      if (CurrentPage is LoginPage loginPage)
      {
        loginPage.Password = null;
        InstallId = null;
        Helper.ClearUserData();
      }
    }

    /// <inheritdoc/>
    public override bool CanCancel()
    {
      return Pages.Current is LoginPage;
    }

    protected override void InitCommands()
    {
      // Each command is registered under a name; UpdateCommands and WindowClosingCommand look
      // commands up by these names, so renaming one breaks those lookups.
      Commands.Add(GoNext, CanGoNext, nameof(GoNext), ResourceValue<string>.GetValue("NextStep"));
      Commands.Add(GoBack, CanGoBack, nameof(GoBack), ResourceValue<string>.GetValue("BackButton"));
      // GoToStart shares the CanGoBack condition with GoBack.
      Commands.Add(GoToStart, CanGoBack, nameof(GoToStart), ResourceValue<string>.GetValue("BackButton"));
      Commands.Add(Finish, CanFinish, nameof(Finish), ResourceValue<string>.GetValue("Finish"));
      Commands.Add(Cancel, CanCancel, nameof(Cancel), ResourceValue<string>.GetValue("Close"));

      // These two have no can-execute delegate, so the reset and register links can be used
      // whenever they are shown.
      Commands.Add(OnResetPassword, null, "ResetPassword", ResourceValue<string>.GetValue("ResetPassword"));
      Commands.Add(OnRegisterNewUser, null, "RegisterNewUser", ResourceValue<string>.GetValue("Register"));
      // Registered as "DoRegisterNewUser", the name UpdateCommands binds as Command2 on the
      // register page.
      Commands.Add(OnConfirmRegistration, OnCanConfirmRegistration, "DoRegisterNewUser", ResourceValue<string>.GetValue("Register"));
      Commands.Add(DoResetPassword, OnCanDoResetPassword, nameof(DoResetPassword), ResourceValue<string>.GetValue("ResetPassword"));
      Commands.Add(GoNextOrFinish, CanGoNextOrFinish, nameof(GoNextOrFinish), nameof(GoNextOrFinish));
      Commands.Add(GoBackOrCancel, CanGoBackOrCancel, nameof(GoBackOrCancel), nameof(GoBackOrCancel));

      Commands.Add<CancelEventArgs>(OnWindowClosing, null, "WindowClosing", "WindowClosing");
    }

    private void OnResetPassword()
    {
      // Every page type is added once in the constructor, so First() finds it; the login user name
      // is copied as the reset address to pre-fill it.
      LoginPage loginPage = Pages.OfType<LoginPage>().First();
      ResetPasswordPage resetPasswordPage = Pages.OfType<ResetPasswordPage>().First();

      resetPasswordPage.UserEmail = loginPage.UserName;

      // Pages.Current is set directly, so the linear GoNext/GoBack order is not used for this
      // page.
      Pages.Current = resetPasswordPage;
      UpdateCommands();
    }

    private bool OnCanDoResetPassword()
    {
      ResetPasswordPage resetPasswordPage = Pages.OfType<ResetPasswordPage>().First();
      // The page's validator checks UserEmail with ValidateEmail for the current culture, so the
      // reset button stays disabled until the address is valid.
      return resetPasswordPage.Validator.IsValid();
    }

    private async Task DoResetPassword()
    {
      // IsLoading blocks GoNext while the request runs.
      IsLoading = true;
      try
      {

        ResetPasswordPage resetPasswordPage = Pages.OfType<ResetPasswordPage>().First();
        // No catch here: an exception from the service propagates, and only the finally block
        // runs.
        if (await _resetPasswordService.ResetPassword(resetPasswordPage.UserEmail))
        {
          MessageBoxData data = new MessageBoxData(ResourceValue<string>.GetValue("ResetPasswordEmailSent"), ApplicationInfo.Instance?.Name,
            BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Information, BradazaMessageBoxResult.OK);
          NavigationService.Current.ShowMessageBox(data);
          // GoToStart clears the password, and the login page is current afterwards, so the cast
          // holds and the user name is then pre-filled with the reset address.
          GoToStart();
          LoginPage loginPage = (LoginPage)CurrentPage;
          loginPage.UserName = resetPasswordPage.UserEmail;
        }
        else
        {
          // On failure the wizard stays on the reset page so the address can be corrected.
          MessageBoxData data = new MessageBoxData(ResourceValue<string>.GetValue("ResetPasswordFailed"), ApplicationInfo.Instance?.Name,
            BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Information, BradazaMessageBoxResult.OK);
          NavigationService.Current.ShowMessageBox(data);
        }
      
      }
      finally
      {
        IsLoading = false;
      }
    }

    private async Task OnRegisterNewUser()
    {
      RegisterUserPage registerUserPage = Pages.OfType<RegisterUserPage>().First();
      Pages.Current = registerUserPage;

      // The terms links depend on the selected country and are fetched before the buttons are
      // rebound.
      await UpdateTermUris(registerUserPage);

      UpdateCommands();
    }

    /// <summary>
    /// Updates the URIs for the terms of use and for GDPR for the given <paramref name="registerUserPage"/>
    /// </summary>
    /// <param name="registerUserPage">if you have an UI-dependent data-context, then you need to scheudule the call on your UI thread!</param>
    internal async Task UpdateTermUris(RegisterUserPage registerUserPage)
    {
      IsLoading = true;
      try
      {
        // With a null configuration the existing URIs are left unchanged.
        ServerConfiguration cfg = await _serverConfigurationService.GetConfigurationForCountry(registerUserPage.GetCountryCode());
        if (cfg != null)
        {
          try
          {
            registerUserPage.TermsOfUseUri = new Uri(cfg.TermsOfUse);
            registerUserPage.GDPRUri = new Uri(cfg.GDPRTerms);
          }
          catch (Exception ex)
          {
            // Both URIs are reset even if only the second one failed. With either URI null,
            // OnCanConfirmRegistration returns false, so registration stays blocked.
            ApplicationLog.Instance.AddException(ex);
            registerUserPage.TermsOfUseUri = null;
            registerUserPage.GDPRUri = null;
          }
        }
      }
      finally
      {
        IsLoading = false;
      }
    }

    private bool OnCanConfirmRegistration()
    {
      RegisterUserPage registerUserPage = Pages.OfType<RegisterUserPage>().First();
      // Registration needs both term links loaded, both terms accepted and every field valid.
      return registerUserPage.TermsOfUseUri != null
             && registerUserPage.GDPRUri != null
        && registerUserPage.AcceptsGDPR && registerUserPage.AcceptsTermsOfUse
        && registerUserPage.Validator.IsValid();
    }

    private async Task OnConfirmRegistration()
    {
      RegisterUserPage registerUserPage = Pages.OfType<RegisterUserPage>().FirstOrDefault();
      if (registerUserPage == null)
        return;

      IsLoading = true;
      try
      {

        string countryCode = registerUserPage.GetCountryCode();
        RegistrationResult result = await _registerUserServiceService.Register(registerUserPage.Female, registerUserPage.FirstName, registerUserPage.LastName, countryCode,
          registerUserPage.Email, registerUserPage.Password);
        if (result.Successfull)
        {
          // The configuration is fetched with the new installation id and becomes the global
          // server configuration before the video page uses it.
          ServerConfiguration serverConfiguration = await _serverConfigurationService.GetConfiguration(result.InstallationId);
          DeploymentManager.Instance.ServerConfiguration = serverConfiguration;

          DeploymentManager.StoreLoginData(registerUserPage.Email, registerUserPage.Password, result.InstallationId);
          SaveDataToApplicationSettings(registerUserPage);

          // Closes the data source and tries to delete its file.
          DataSource.Instance.Close();
          DeploymentManager.TryDeleteFile(DataSource.Instance.FileName);

          InstallId = result.InstallationId;
          VideoPage videoPage = Pages.OfType<VideoPage>().First();
          SetVideoSource(videoPage, serverConfiguration);
          Pages.Current = videoPage;
          // After registering the user cannot step back, so UpdateCommands leaves Command1 null on
          // the video page.
          _canGoBackFromVideoPage = false;
          UpdateCommands();
        }
        else
        {
          // On failure the server's message is shown and the register page stays current.
          NavigationService.Current.ShowErrorMessageBox(result.ErrorMessage);
        }

      }
      finally
      {
        IsLoading = false;
      }
    }

    /// <summary>
    /// Tries to log in the user at the server.
    /// </summary>
    /// <param name="loginPage">The login page.</param>
    public async Task TryLogin(LoginPage loginPage)
    {
      // Empty credentials mark the page invalid without contacting the server.
      if (string.IsNullOrEmpty(loginPage.UserName) || string.IsNullOrEmpty(loginPage.Password))
      {
        loginPage.LoginDataInvalid = true;
        return;
      }

      try
      {
        IsLoading = true;
        InstallId = await _loginService.Login(loginPage.UserName, loginPage.Password);
        // A null or empty install id from the login service means the credentials were rejected.
        loginPage.LoginDataInvalid = string.IsNullOrEmpty(InstallId);
        if (!loginPage.LoginDataInvalid)
        {
          DeploymentManager.Instance.ServerConfiguration = await _serverConfigurationService.GetConfiguration(InstallId);
          // Re-enters GoNext; InstallId is set now, so it advances to the user data page and
          // initialises it with the configuration stored above.
          GoNext();
        }
        
      }
      catch (Exception e)
      {
        ApplicationLog.Instance.AddException(e);
        // Any failure of the login or configuration request is treated like bad credentials.
        loginPage.LoginDataInvalid = true;
      }
      finally
      {
        IsLoading = false;
      }
    }

    #endregion

    #region Private methods

    private void GoToStart()
    {
      // Index 0 is the login page. Unlike GoBack, this does not clear InstallId.
      Pages.CurrentIndex = 0;
      UpdateCommands();
      if (CurrentPage is LoginPage loginPage)
      {
        loginPage.Password = null;
        Helper.ClearUserData();
      }
    }

    /// <summary>
    /// Updates the command 1 and 2 (the common ones).
    /// </summary>
    private void UpdateCommands()
    {
      // Every page type added in the constructor needs a case here; any other page throws.
      switch (Pages.Current)
      {
        case LoginPage _:
          Command1 = Commands.FirstOrDefault(nameof(Cancel));
          Command2 = Commands.FirstOrDefault(nameof(GoNext));
          break;
        case UserDataPage _:
          Command1 = Commands.FirstOrDefault(nameof(GoBack));
          Command2 = Commands.FirstOrDefault(nameof(GoNext));
          break;
        case VideoPage _:
          // Back is shown on the video page only when it was reached through the normal path, not
          // after registration.
          if (_canGoBackFromVideoPage) Command1 = Commands.FirstOrDefault(nameof(GoBack));
          else Command1 = null;
          Command2 = Commands.FirstOrDefault(nameof(Finish));
          break;
        case ResetPasswordPage _:
          Command1 = Commands.FirstOrDefault(nameof(GoBack));
          Command2 = Commands.FirstOrDefault(nameof(DoResetPassword));
          break;
        case RegisterUserPage _:
          Command1 = Commands.FirstOrDefault(nameof(GoBack));
          Command2 = Commands.FirstOrDefault("DoRegisterNewUser");
          break;
        default:
          throw new InvalidOperationException($"Unknown page: {Pages.Current}.");
      }
    }

    private void OnWindowClosing(CancelEventArgs e)
    {
      // Closing is cancelled when the matching command cannot run: on the video page that is
      // Finish, elsewhere Cancel, which CanCancel allows only on the login page.
      if (CurrentPage is VideoPage)
        e.Cancel = !CanExecuteCommand(nameof(Finish), null);
      else
        e.Cancel = !CanExecuteCommand(nameof(Cancel), null);
    }

    private static void SaveDataToApplicationSettings(UserDataPage userPage)
    {
      if (userPage == null)
        return;

      ApplicationSettings.Instance.SetValue(Helper.NameProperty, userPage.CompanyName.Invariant());
      ApplicationSettings.Instance.SetValue(Helper.ContactPersonProperty, userPage.FullName);
      ApplicationSettings.Instance.SetValue(Helper.LogoProperty, userPage.Logo);
      ApplicationSettings.Instance.SetValue(Helper.PhoneNumberProperty, new PhoneNumber(userPage.PhoneNumber));
      ApplicationSettings.Instance.SetValue(Helper.EmailProperty, new BradazaEmail(userPage.Email));
      // City, street and zip code are assigned on the Address returned by GetValue, and no
      // SetValue call follows. Empty input keeps the previous values.
      Address address = ApplicationSettings.Instance.GetValue(Helper.AddressProperty) as Address;
      if (!string.IsNullOrEmpty(userPage.City))
        address.City = userPage.City.Invariant();
      if (!string.IsNullOrEmpty(userPage.Street))
        address.Street = userPage.Street.Invariant();
      if (!string.IsNullOrEmpty(userPage.ZipCode))
        address.ZipCode = userPage.ZipCode;
    }
    private static void SaveDataToApplicationSettings(RegisterUserPage page)
    {
      if (page == null)
        return;

      // Trim removes the separator when one name part is empty, e.g. "Ann" and "" give "Ann " and
      // then "Ann".
      string fullName = $"{page.FirstName} {page.LastName}".Trim();
      
      ApplicationSettings.Instance.SetValue(Helper.NameProperty, page.CompanyName.Invariant());
      ApplicationSettings.Instance.SetValue(Helper.ContactPersonProperty, fullName);
      ApplicationSettings.Instance.SetValue(Helper.LogoProperty, page.Logo);
      ApplicationSettings.Instance.SetValue(Helper.PhoneNumberProperty, new PhoneNumber(page.PhoneNumber));
      ApplicationSettings.Instance.SetValue(Helper.EmailProperty, new BradazaEmail(page.Email));

      // As in the user data overload, only non-empty address fields overwrite the stored ones.
      Address address = ApplicationSettings.Instance.GetValue(Helper.AddressProperty) as Address;
      if (!string.IsNullOrEmpty(page.City))
        address.City = page.City.Invariant();
      if (!string.IsNullOrEmpty(page.Street))
        address.Street = page.Street.Invariant();
      if (!string.IsNullOrEmpty(page.ZipCode))
        address.ZipCode = page.ZipCode;
    }

    #endregion
  }
}
