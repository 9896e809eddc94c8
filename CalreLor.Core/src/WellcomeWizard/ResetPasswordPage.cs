using System.Globalization;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.ServerTools;

namespace CalreLor.Core.WellcomeWizard
{
  /// <summary>
  /// Page asking for the email address whose password should be reset.
  /// </summary>
  public class ResetPasswordPage : SimpleWizardSubDataBase<Data>
  {
    private string _userEmail;

    /// <summary>
    /// Creates a new instance of the <see cref="ResetPasswordPage"/> class.
    /// </summary>
    public ResetPasswordPage(Data parentData)
      : base(parentData)
    {
      Validator = new ViewModelValidator(this);

      // The email is checked against the current culture's rules; the result gates the
      // DoResetPassword command.
      Validator.PropertyValidators[nameof(UserEmail)] = new DelegateValidator((value, owner) =>
      {
        string email = value as string;
        return LorsaRa.Common.ServerTools.Validator.ValidateEmail(email, CultureInfo.CurrentCulture);
      });

      // Validating at construction makes the empty initial email count as invalid, so the command
      // starts disabled.
      Validator.ValidateAllProperties();
      RefreshCommandsOnPropertyChange(nameof(UserEmail));
    }

    /// <summary>
    /// Gets/sets the email of the user to reset the password for.
    /// </summary>
    public string UserEmail
    {
      get => _userEmail;
      set => SetValue(nameof(UserEmail), _userEmail != value, value, ref _userEmail, true);
    }

    public ViewModelValidator Validator { get; private set; }
  }
}
