/*
 * Generic view model behind an up/down numeric text box: it holds a typed model plus its display
 * text and keeps the two in step both ways. Model changes are formatted into FormatedValue under a
 * guard flag, while outside edits to FormatedValue are parsed back into the model. Up/Down
 * commands and arrow keys add or subtract Step through the subclass arithmetic. A nonzero Step
 * shows the buttons and pads the text box, and Enter pushes the text box binding to its source
 * before deciding whether the key is consumed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;

namespace LorsaRa.UI.WPF
{
    public abstract class UpDownViewModel<T> : SimpleViewModelBase<T>
    {
        /// <summary>
        /// Static fields of a generic type exist once per closed type, so there is one map per T,
        /// keyed by quality context id.
        /// </summary>
        public static readonly Dictionary<Guid, T> QualityContextIdToStep = new Dictionary<Guid, T>();

        private string _stringFormat;
        private string _formatedValue;
        private Thickness _textBoxPadding;
        private T _step;
        private bool _handlesEnter;
        private Visibility _upDownButtonsVisibility;
        /// <summary>
        /// True only while OnModelChanged writes FormatedValue, so DoOnPropertyChanged does not
        /// parse that text straight back into Model.
        /// </summary>
        private bool _isFormattingModel;

        /// <summary>
        /// KeyGesture(Key.Return) carries no modifiers, so it matches plain Enter only, not
        /// Shift+Enter or Ctrl+Enter.
        /// </summary>
        private static KeyGesture _gesture = new KeyGesture(Key.Return);

        protected UpDownViewModel(T model, string formatedValue)
            : base(model)
        {
            _handlesEnter = true;
            // Hidden at start, matching the default zero Step; UpdateFromStep changes this once
            // Step is set.
            _upDownButtonsVisibility = Visibility.Collapsed;

            _formatedValue = formatedValue;

            NavigationConfiguration.NavigationType = Common.MVVM.NavigationType.Page;
        }

        protected UpDownViewModel(string formatedValue)
        {
            _handlesEnter = true;
            _upDownButtonsVisibility = Visibility.Collapsed;

            _formatedValue = formatedValue;

            NavigationConfiguration.NavigationType = Common.MVVM.NavigationType.Page;
        }


        public T Step
        {
            get
            {
                return _step;
            }
            set
            {
                SetValue(nameof(Step), !_step.Equals(value), value, ref _step);
            }
        }

        public bool HandlesEnter
        {
            get
            {
                return _handlesEnter;
            }
            set
            {
                SetValue(nameof(HandlesEnter), _handlesEnter != value, value, ref _handlesEnter);
            }
        }

        public Visibility UpDownButtonsVisibility
        {
            get
            {
                return _upDownButtonsVisibility;
            }
            set
            {
                SetValue(nameof(UpDownButtonsVisibility), _upDownButtonsVisibility != value, value, ref _upDownButtonsVisibility);
            }
        }

        public Thickness TextBoxPadding
        {
            get
            {
                return _textBoxPadding;
            }
            set
            {
                SetValue(nameof(TextBoxPadding), _textBoxPadding != value, value, ref _textBoxPadding);
            }
        }

        public string FormatedValue
        {
            get
            {
                return _formatedValue;
            }
            set
            {
                SetValue(nameof(FormatedValue), _formatedValue != value, value, ref _formatedValue);
            }
        }

        public string StringFormat
        {
            get
            {
                return _stringFormat;
            }
            set
            {
                SetValue(nameof(StringFormat), _stringFormat != value, value, ref _stringFormat);
            }
        }

        /// <summary>
        /// Rescales a step from one quality into its display quality using each one's Difference;
        /// the step comes back unchanged if either is null, both share an Id, or either is not a
        /// Quality&lt;double&gt;.
        /// </summary>
        public static double ConvertStep(IQuality<double> quality, IQuality<double> displayQuality, double step)
        {
            if (quality == null || displayQuality == null)
                return step;

            if (quality.Id != displayQuality.Id)
            {
                if (quality is Quality<double> && displayQuality is Quality<double>)
                {
                    step = LorsaRa.Common.Qualities.Helper.Convert(
                        step,
                        LorsaRa.Common.Qualities.Helper.Difference(quality as Quality<double>),
                        LorsaRa.Common.Qualities.Helper.Difference(displayQuality as Quality<double>));
                }
            }

            return step;
        }

        protected abstract T AddValues(T first, T second);
        protected abstract T SubtractValues(T first, T second);
        protected abstract bool TryParse(string textValue, out T value);

		protected override void InitCommands()
        {
            // Takes the key event args so the handler can mark arrow keys and Enter as handled.
            Commands.Add<KeyEventArgs>(OnTextBoxKeyDown, null, "TextBoxKeyDown", "TextBoxKeyDown");
            Commands.Add(OnUp, null, "Up", "Up");
            Commands.Add(OnDown, null, "Down", "Down");
        }

        protected override void OnModelChanged(T newValue, T oldValue)
        {
            base.OnModelChanged(newValue, oldValue);

            // Set before formatting and cleared in finally, so the guard never stays on if
            // formatting throws.
            _isFormattingModel = true;
            try
            {
                // Culture-specific formatting is used only when a format string is set and T
                // supports it; for example 1234.5 with "N1" gives "1,234.5" under an English
                // culture.
                if (!string.IsNullOrEmpty(StringFormat) && Model is IFormattable)
                    FormatedValue = ((IFormattable)Model).ToString(StringFormat, CultureInfo.CurrentCulture);
                else
                    FormatedValue = Model.ToString();
            }
            finally
            {
                _isFormattingModel = false;
            }
        }

        private void OnUp()
        {
            AddDifference(Step);
        }

        private void OnDown()
        {
            SubtractDifference(Step);
        }

        private void OnTextBoxKeyDown(KeyEventArgs e)
        {
            // Read once so both the arrow check and the steps below use the same value.
            T step = Step;

            // Step == 0 doesn't allow any supperted features...
            if (!step.Equals(default(T)))
            {
                // Up/Down acts on subsequent step differences
                if (e.Key == Key.Up)
                {
                    OnUp();
                    // Marking the key handled stops the text box from also moving its caret.
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    OnDown();
                    e.Handled = true;
                }
            }

            // To let binding updates happen first
            if (_gesture.Matches(this, e))
            {
                // Snapshot taken before the text is pushed, so Enter is consumed only when it
                // actually changed the model; otherwise other handlers still see it.
                T oldValue = Model;

                // Writes the text box value to its source immediately, so any parse into Model
                // happens before the comparison below.
                UpdateBinding(e.OriginalSource as TextBox);

                if (HandlesEnter && !object.Equals(oldValue, Model))
                    e.Handled = true;
            }
        }

        private void AddDifference(T difference)
        {
            // No bounds check: with Model 5 and Step 2, Up gives 7 and Down gives 3.
            Model = AddValues(Model, difference);
        }

        private void SubtractDifference(T difference)
        {
            Model = SubtractValues(Model, difference);
        }

        private void UpdateBinding(TextBox textBox)
        {
            // Nothing to push when the key came from something other than a TextBox.
            if (textBox == null) return;

            // Only the TextValue binding is pushed; other bindings on the text box wait for their
            // own triggers.
            BindingExpression binding = BindingOperations.GetBindingExpression(textBox, TextBoxWithDefaultValue.TextValueProperty);
            if (binding != null)
                binding.UpdateSource();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Every Step change re-evaluates button visibility and padding.
            if (propertyName == nameof(Step))
            {
                UpdateFromStep();
            }
            else if (propertyName == nameof(FormatedValue) && !_isFormattingModel)
            {
                // 'Enter' not handled, therefore update.
                T model;
                // Null, empty or unparsable text fails here, leaving Model at its last value while
                // the text keeps what was typed.
                if (TryParse(newValue as string, out model))
                    Model = model;
            }
        }

        private void UpdateFromStep()
        {
            T step = Step;

            // default(T) is 0 for both the int and double subclasses, so a zero step hides the
            // buttons.
            if (step.Equals(default(T)))
            {
                UpDownButtonsVisibility = Visibility.Collapsed;
                TextBoxPadding = default(Thickness);
            }
            else
            {
                UpDownButtonsVisibility = Visibility.Visible;
                // Fifteen units of right padding keep the text clear of the buttons beside it.
                TextBoxPadding = new Thickness(0, 0, 15, 0);
            }
        }
    }
}
