/*
 * Shows a help cursor and, on hover, a tooltip holding a read-only ValueControl whose value is
 * looked up from the application's InfoDictionary by InfoKey. OnMouseEnter builds the tooltip
 * through SetupValueControl and opens it, and OnMouseLeave closes it again. The lookup sits in the
 * nested converter, so the shown value is recomputed through the binding whenever InfoKey changes.
 */
using LorsaRa.UI.WPF;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalreLor.Core.WPF
{
    public partial class InfoControl : Control
    {
        private partial class InfoKeyConverter : IValueConverter
        {
            /// <summary>
            /// One shared instance is enough, since the converter keeps no state between calls.
            /// </summary>
            public static readonly InfoKeyConverter Instance = new InfoKeyConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                object info = null;
                // A null key skips the lookup; if the application instance or its InfoDictionary
                // is null, the null-conditional chain skips TryGetValue too, so info stays null
                // and nothing is shown instead of an exception.
                if (value != null)
                    LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance?.InfoDictionary?.TryGetValue(value, out info);
                return info;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding built in SetupValueControl is OneWay, so this is not reached from
                // there.
                throw new NotSupportedException();
            }
        }

        #region dependency properties

        public static readonly DependencyProperty InfoKeyProperty;

        static InfoControl()
        {
            // Registered without metadata, so InfoKey starts as null and the converter then yields
            // null.
            InfoKeyProperty = DependencyProperty.Register("InfoKey", typeof(Object), typeof(InfoControl));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoControl),
                new FrameworkPropertyMetadata(typeof(InfoControl)));
        }

        #endregion dependency properties

        #region constructors and destructors

        public InfoControl()
        {
            // No delay, and open for up to 60000 ms (one minute), so the tooltip appears at once
            // and does not close early while the user reads it.
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetShowDuration(this, 60000);
            Cursor = Cursors.Help;
        }

        #endregion constructors and destructors

        #region properties

        public Object InfoKey
        {
            get => GetValue(InfoKeyProperty);
            set => SetValue(InfoKeyProperty, value);
        }

        #endregion properties

        #region methods

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The tooltip is built on the first hover and reused after that. Setting ToolTip from
            // outside to a ready ToolTip means that one is opened instead.
            if (!(ToolTip is ToolTip))
            {
                // StaysOpen keeps the tooltip up until OnMouseLeave sets IsOpen to false; the
                // offsets shift it 25 units right and 25 up from its usual place next to this
                // control.
                ToolTip toolTip = new ToolTip()
                {
                    Content = SetupValueControl(),
                    StaysOpen = true,
                    PlacementTarget = this,
                    HorizontalOffset = 25,
                    VerticalOffset = -25,
                    BorderThickness = new Thickness(1),
                    BorderBrush = Helper.CalreLorHighlightBlue,
                    Background = Helper.CalreLorHighlightBlueBackground
                };
                ToolTip = toolTip;
            }
            (ToolTip as ToolTip).IsOpen = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // The type check skips a ToolTip that was set to plain content such as a string, which
            // has no IsOpen to clear.
            if (ToolTip is ToolTip)
            {
                (ToolTip as ToolTip).IsOpen = false;
            }
        }

        /// <summary>
        /// Builds a read-only ValueControl bound one way to InfoKey through InfoKeyConverter, so it
        /// follows later InfoKey changes without writing back.
        /// </summary>
        private ValueControl SetupValueControl()
        {
            ValueControl valueControl = new ValueControl();
            valueControl.SetBinding(ValueControl.ValueProperty,
                new Binding("InfoKey")
                {
                    Source = this,
                    Converter = InfoKeyConverter.Instance,
                    Mode = BindingMode.OneWay
                });
            valueControl.IsReadOnly = true;
            valueControl.IsReadOnlyValue = true;
            valueControl.IsReadOnlyValueAccess = true;
            valueControl.SetValue(TextBlock.ForegroundProperty, Helper.CalreLorHighlightBlue);
            return valueControl;
        }

        #endregion methods
    }
}
