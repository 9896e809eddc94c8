/*
 * A TextBox that shows DefaultText as a placeholder in DefaultForeground whenever its real value
 * is empty. The real value lives in TextValue, kept apart from Text because Text may hold the
 * placeholder. Typing copies Text into TextValue and raises TextValueChanged, while external
 * TextValue changes, focus changes and loading call Update to choose between showing TextValue and
 * the placeholder. _skipChange stops these two directions from feeding back into each other, and
 * _cachedForegroundBrush keeps the normal brush while the placeholder colour is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// http://www.codeproject.com/Articles/39284/Default-Text-Textbox
    /// </summary>
    public class TextBoxWithDefaultValue : TextBox
    {
        public static readonly DependencyProperty DefaultTextProperty;
        public static readonly DependencyProperty DefaultForegroundProperty;

        public static readonly DependencyProperty TextValueProperty;

        public static readonly DependencyProperty SelectAllOnFocusProperty;
        public static readonly DependencyProperty HideDefaultTextIfFocusedProperty;

        public static readonly RoutedEvent TextValueChangedEvent;

        public event TextChangedEventHandler TextValueChanged
        {
            add { AddHandler(TextValueChangedEvent, value); }
            remove { RemoveHandler(TextValueChangedEvent, value); }
        }

        static TextBoxWithDefaultValue()
        {
            TextValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(TextValueChanged), RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(TextBoxWithDefaultValue));

            // DefaultText inherits, so a container can set one placeholder for all nested boxes.
            DefaultTextProperty = DependencyProperty.RegisterAttached(nameof(DefaultText), typeof(string), typeof(TextBoxWithDefaultValue), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
            // TextValue is the value to bind, two-way by default, instead of Text, which can
            // contain the placeholder.
            TextValueProperty = DependencyProperty.RegisterAttached(nameof(TextValue), typeof(string), typeof(TextBoxWithDefaultValue), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextValueChanged));
            DefaultForegroundProperty = DependencyProperty.Register(nameof(DefaultForeground), typeof(Brush), typeof(TextBoxWithDefaultValue), new PropertyMetadata(Brushes.Gray));

            SelectAllOnFocusProperty = DependencyProperty.Register(nameof(SelectAllOnFocus), typeof(bool), typeof(TextBoxWithDefaultValue), new PropertyMetadata(false));
            HideDefaultTextIfFocusedProperty = DependencyProperty.Register(nameof(HideDefaultTextIfFocused), typeof(bool), typeof(TextBoxWithDefaultValue), new PropertyMetadata(true));
        }

        public TextBoxWithDefaultValue()
        {
            Loaded += OnLoaded;
        }

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public Brush DefaultForeground
        {
            get { return (Brush)GetValue(DefaultForegroundProperty); }
            set { SetValue(DefaultForegroundProperty, value); }
        }

        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }
        
        public bool SelectAllOnFocus
        {
            get { return (bool)GetValue(SelectAllOnFocusProperty); }
            set { SetValue(SelectAllOnFocusProperty, value); }
        }

        public bool HideDefaultTextIfFocused
        {
            get { return (bool)GetValue(HideDefaultTextIfFocusedProperty); }
            set { SetValue(HideDefaultTextIfFocusedProperty, value); }
        }

        /// <summary>
        /// Update(true) swaps the placeholder for TextValue. When TextValue is empty and
        /// HideDefaultTextIfFocused is true, this leaves the box empty while it has focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            Update(true);
            if (SelectAllOnFocus)
            {
                SelectAll();
            }
        }

        /// <summary>
        /// The placeholder returns on focus loss only if the box was left empty.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (string.IsNullOrEmpty(Text))
            {
                Update(false);
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Text assignments made inside Update run with _skipChange set, so the placeholder is
            // never copied into TextValue. The flag also stops OnTextValueChanged from calling
            // Update again.
            if (_skipChange)
            {
                return;
            }
            _skipChange = true;

            TextValue = Text;
            RaiseEvent(new TextChangedEventArgs(TextValueChangedEvent, System.Windows.Controls.UndoAction.None));

            _skipChange = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // When the placeholder stays visible under focus, the first key press clears it.
            // Update(true, false) bypasses the HideDefaultTextIfFocused check so that Text becomes
            // the empty TextValue, and this happens in the preview stage, before the key is
            // processed.
            if (!HideDefaultTextIfFocused)
            {
                if (Text == DefaultText)
                {
                    Update(true, false);
                }
            }
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Decided before the base handler changes focus or selection: with SelectAllOnFocus
            // on, a click selects all if the box was unfocused or not all of its text was
            // selected.
            _selectAll = (!IsFocused || !string.Equals(SelectedText, Text) ) && SelectAllOnFocus;

            base.OnMouseDown(e);
            if (Text == DefaultText)
            {
                // A click on the placeholder puts the caret at its start.
                CaretIndex = 0;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Selection is applied after the click finishes, using the decision made on mouse
            // down.
            if (_selectAll)
            {
                SelectAll();
            }
        }

        /// <summary>
        /// With fromTextValue false, the placeholder is always shown. Otherwise a non-empty
        /// TextValue is shown; an empty one is shown as empty text only while focused and when
        /// HideDefaultTextIfFocused is true or the check is skipped; in every other case the
        /// placeholder is shown. Example: focused, TextValue empty, HideDefaultTextIfFocused false,
        /// check on, so the placeholder stays.
        /// </summary>
        void Update(bool fromTextValue, bool checkHideDefaultTextIfFocused = true)
        {
            _skipChange = true;
            if (fromTextValue)
            {
                var canShowUserText = !string.IsNullOrEmpty(TextValue);
                if (canShowUserText == false && IsFocused == true)
                {
                    if (HideDefaultTextIfFocused == true || checkHideDefaultTextIfFocused == false)
                    {
                        canShowUserText = true;
                    }
                }

                if (canShowUserText)
                {
                    SetTextValue();
                }
                else
                {
                    if (string.IsNullOrEmpty(TextValue) == true)
                    {
                        SetDefaultText();
                    }
                    else
                    {
                        SetTextValue();
                    }
                }
            }
            else
            {
                SetDefaultText();
            }
            _skipChange = false;
        }

        void SetTextValue()
        {
            // The saved brush is restored only if SetDefaultText saved one, then forgotten.
            Text = TextValue;
            if (_cachedForegroundBrush != null)
            {
                Foreground = _cachedForegroundBrush;
                _cachedForegroundBrush = null;
            }
        }

        void SetDefaultText()
        {
            // Returning early while the placeholder is already shown keeps the cached brush from
            // being overwritten with DefaultForeground.
            if (DefaultText == Text)
            {
                return;
            }
            _cachedForegroundBrush = Foreground;
            Text = DefaultText;
            Foreground = DefaultForeground;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed after its first run, so a later reload does not force the
            // placeholder again.
            Loaded -= OnLoaded;
            if (!IsFocused && string.IsNullOrEmpty(TextValue))
            {
                Update(false);
            }
        }

        static void OnTextValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBoxWithDefaultValue;
            if (!textBox._skipChange)
            {
                // Update is skipped only when the value stays empty, as in null to an empty
                // string; a change from "a" to an empty string or to any non-empty value still
                // updates.
                var newIsEmpty = string.IsNullOrEmpty(e.NewValue as string);
                var oldIsEmpty = string.IsNullOrEmpty(e.OldValue as string);
                if (!newIsEmpty || newIsEmpty != oldIsEmpty)
                {
                    textBox.Update(true);
                }
            }
        }

        //
        // Fields
        //
        Brush _cachedForegroundBrush;
        bool _skipChange;
        /// <summary>
        /// Set in OnMouseDown and consumed in OnMouseUp.
        /// </summary>
        bool _selectAll;
    }
}
