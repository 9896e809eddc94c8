using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common.MVVM.Validation;

namespace LorsaRa.UI.WPF.MVVM
{
  /// <summary>
  /// This control is used to display a validation error of a ViewModel's property.
  /// This control is also able to change its visibility depending on the error.
  /// </summary>
  public class ValidatorViewer : Control
  {
    #region Constructors

    /// <summary>
    /// The static constructor.
    /// </summary>
    static ValidatorViewer()
    {
      // Register the dependency properties.
      #region Register

      PropertyProperty = DependencyProperty.Register("Property", typeof(string), typeof(ValidatorViewer), new PropertyMetadata(null, new PropertyChangedCallback(OnPropertyChanged)));
      // Error is written only by Update; a binding may read it, but a value set from outside is
      // replaced on the next Validator or Property change.
      ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(ValidatorViewer), new PropertyMetadata(null));
      ValidatorProperty = DependencyProperty.Register("Validator", typeof(ViewModelValidator), typeof(ValidatorViewer), new PropertyMetadata(null, new PropertyChangedCallback(OnValidatorChanged)));
      // The default "ValidationError" is only a name passed to the control's style; this class
      // never resolves it.
      IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(ValidatorViewer), new PropertyMetadata("ValidationError"));

      // Points the default style lookup at this type, so a theme style keyed by ValidatorViewer
      // supplies the template.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidatorViewer), new FrameworkPropertyMetadata(typeof(ValidatorViewer)));
      #endregion
    }


    #endregion
    #region DependencyProperty fields

    public static readonly DependencyProperty IconNameProperty;

    public static readonly DependencyProperty ValidatorProperty;

    public static readonly DependencyProperty PropertyProperty;

    public static readonly DependencyProperty ErrorProperty;

    #endregion
    #region Public Properties

    #region IconName

    public string IconName
    {
      get { return (string)GetValue(IconNameProperty); }
      set { SetValue(IconNameProperty, value); }
    }

    #endregion
    #region Validator

    public ViewModelValidator Validator
    {
      get { return (ViewModelValidator)GetValue(ValidatorProperty); }
      set { SetValue(ValidatorProperty, value); }
    }

    #endregion
    #region Property

    public string Property
    {
      get { return (string)GetValue(PropertyProperty); }
      set { SetValue(PropertyProperty, value); }
    }

    #endregion
    #region Error

    public string Error
    {
      get { return (string)GetValue(ErrorProperty); }
      set { SetValue(ErrorProperty, value); }
    }

    #endregion

    #endregion
    #region Private Methods

    /// <summary>
    /// Updates the error shown and the Visibility of the viewer if validation is enabled.
    /// </summary>
    private void Update()
    {
      // With no validator or no property name there is nothing to ask for, so the error is
      // cleared; Visibility is left as it was in this case.
      if ((Validator == null) || (string.IsNullOrEmpty(Property)))
      {
        Error = null;
        return;
      }

      Error = Validator.GetError(Property);

      // Hidden rather than Collapsed keeps the viewer's layout space, so surrounding controls do
      // not move when an error appears or goes away.
      if (string.IsNullOrEmpty(Error)) Visibility = Visibility.Hidden;
      else Visibility = Visibility.Visible;
    }

    private void OnValidatorPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change notification for the watched property name triggers a refresh; notifications
      // for other properties of the validator are ignored.
      if (e.PropertyName == Property) Update();
    }

    #endregion
    #region DependencyProperty event handlers

    /// <summary>
    /// Gets called when the Property property has changed.
    /// </summary>
    /// <param name="d">The instance of the object that raised the event.</param>
    /// <param name="e">The arguments of this event.</param>
    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The callback is registered only for ValidatorViewer, so the cast always yields a viewer
      // here.
      ValidatorViewer viewer = d as ValidatorViewer;

      viewer.Update();
    }

    /// <summary>
    /// Gets called when the Validator property has changed.
    /// </summary>
    /// <param name="d">The instance of the object that raised the event.</param>
    /// <param name="e">The arguments of this event.</param>
    private static void OnValidatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ValidatorViewer viewer = d as ValidatorViewer;

      ViewModelValidator validator = e.OldValue as ViewModelValidator;

      // The old validator is unhooked before the new one is hooked, so a replaced validator no
      // longer drives this viewer and does not keep it alive through its event.
      if (validator != null) validator.PropertyChanged -= viewer.OnValidatorPropertyChanged;

      validator = e.NewValue as ViewModelValidator;

      if (validator != null) validator.PropertyChanged += viewer.OnValidatorPropertyChanged;

      // Refreshes at once, because the new validator may already hold an error for Property.
      viewer.Update();
    }
    #endregion
  }
}
