using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Contexts;
using System.Globalization;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Represents a user-interface for editing a value with quality.
    /// </summary>
    public class QualifiedValueEditor: ValueControl
    {
        /// <summary>
        /// Identifies the <see cref="P:Qualities"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty QualitiesProperty;

        /// <summary>
        /// Identifies the <see cref="P:DisplayQuality"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayQualityProperty;

        /// <summary>
        /// Identifies the <see cref="P:ShowQuality"/> attached dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowQualityProperty;

        /// <summary>
        /// Identifies the <see cref="P:QualityTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty QualityTemplateProperty;

        /// <summary>
        /// Set for the duration of EnsureQualities so that the property-changed callbacks it
        /// triggers (Qualities, DisplayQuality) return at once instead of re-entering it.
        /// </summary>
        private bool _skipEnsureQualities;
        /// <summary>
        /// True once DisplayQuality was set from outside EnsureQualities; a fixed display quality
        /// is then kept instead of being re-derived from the quality context.
        /// </summary>
        private bool _fixDisplayQuality;

        static QualifiedValueEditor()
        {
            // Changing the selectable qualities re-runs EnsureQualities, which always puts the
            // current display quality first in the list.
            QualitiesProperty= DependencyProperty.Register("Qualities", typeof(IEnumerable<IQuality>), typeof(QualifiedValueEditor), new UIPropertyMetadata(new PropertyChangedCallback(OnQualitiesChanged)));
            DisplayQualityProperty= DependencyProperty.Register("DisplayQuality", typeof(IQuality), typeof(QualifiedValueEditor), new UIPropertyMetadata(new PropertyChangedCallback(OnDisplayQualityChanged)));
            // Registered as attached and inheriting on Control, so a container can hide the
            // quality selector for every editor below it; the callback fires for any Control, not
            // only editors.
            ShowQualityProperty= DependencyProperty.RegisterAttached("ShowQuality", typeof(bool), typeof(Control), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnShowQualityChanged)));
            QualityTemplateProperty= DependencyProperty.Register("QualityTemplate", typeof(DataTemplate), typeof(QualifiedValueEditor));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(QualifiedValueEditor), new FrameworkPropertyMetadata(typeof(QualifiedValueEditor)));
            // The editor supplies its own converter by default; the editor itself is passed as the
            // converter parameter so the converter can read DisplayQuality and Value.
            ValueConverterProperty.OverrideMetadata(typeof(QualifiedValueEditor), new UIPropertyMetadata(Converter.Instance, OnDependencyPropertyChanged));
        }

        /// <summary>
        /// Converts a value with quality into any other value and vice versa.
        /// </summary>
        public class Converter: IValueConverter
        {
            /// <summary>
            /// Static singleton instance for converter.
            /// </summary>
            public static readonly Converter Instance= new Converter();

            /// <summary>
            /// Converts a value with quality into any other value.
            /// </summary>
            /// <param name="value">The value with quality to convert.</param>
            /// <param name="targetType">The target type for conversion.</param>
            /// <param name="parameter">The editor providing the target quality for the conversion.</param>
            /// <param name="culture">The culture to use in the converter.</param>
            /// <returns>A converted value.</returns>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Null is returned when the value carries no quality or no display quality is
                // known yet.
                object result= null;
                IHaveQuality valueWithQuality= value as IHaveQuality;
                if (valueWithQuality != null)
                {
                    // The parameter is expected to be the editor; any other parameter makes this
                    // cast null and the property access throws.
                    IQuality displayQuality= (parameter as QualifiedValueEditor).DisplayQuality;
                    if (displayQuality != null)
                    {
                        IQuality valueQuality= valueWithQuality.Quality;
                        dynamic dynamicValue= valueWithQuality;
                        // A writable value is switched to the display quality in place, so the
                        // bound source itself changes unit; a read-only value is only converted
                        // into a new result.
                        if (valueWithQuality is IHaveQualityWritable)
                        {
                            ((IHaveQualityWritable)valueWithQuality).Quality= displayQuality;
                            result= dynamicValue.Value;
                        }
                        else
                        {
                            result= dynamicValue.ConvertTo(displayQuality);
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Converts a value with quality into another quality.
            /// </summary>
            /// <param name="value">The value with quality to convert.</param>
            /// <param name="targetType">Must be null (not used).</param>
            /// <param name="parameter">The editor holding the value with quality.</param>
            /// <param name="culture">The culture to use in the converter.</param>
            /// <returns>The converted value with new quality.</returns>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Only a writable value can take the edited number; for a read-only value the
                // input is dropped.
                IHaveQuality valueWithQuality= (parameter as QualifiedValueEditor).Value as IHaveQuality;
                if (valueWithQuality is IHaveQualityWritable)
                {
                    // The first generic argument of the value's type is taken as the type of the
                    // number to store, so the value type must be generic with the number type
                    // first.
                    Type targetValueType= valueWithQuality.GetType().GetGenericArguments()[0];
                    value= TypeHelper.ConvertTo(value, targetValueType);
                    IQuality valueQuality= valueWithQuality.Quality;
                    dynamic dynamicValue= valueWithQuality;
                    dynamicValue.Value= value;
                }
                // The source has already been changed in place, so the binding is told not to
                // write anything back.
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Converter to determine the visibility of the quality selector user interface.
        /// </summary>
        public class QualityVisibilityConverter: IMultiValueConverter
        {
            /// <summary>
            /// Static singleton instance for converter.
            /// </summary>
            public static readonly QualityVisibilityConverter Instance= new QualityVisibilityConverter();

            /// <summary>
            /// Converts the value of a property in dependence of the quality.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Expects three values in order: the ShowQuality flag, a flag for an empty quality
                // list, and the quality list itself.
                bool showQuality= (bool)values[0];
                if (!showQuality)
                {
                    return Visibility.Collapsed;
                }

                bool qualitiesEmpty= (bool)values[1];
                // The parameter inverts the result, so one pair of elements (selector or plain
                // unit label) can be shown where the other is hidden.
                bool invert= (bool)parameter;
                if (qualitiesEmpty)
                {
                    return invert ? Visibility.Visible : Visibility.Collapsed;
                }

                IEnumerable<IQuality> qualities= (IEnumerable<IQuality>)values[2];
                // A single selectable quality gives the user nothing to choose, so it is treated
                // like an empty list.
                if ((qualities == null) || (qualities.Count()== 1))
                {
                    return invert ? Visibility.Visible : Visibility.Collapsed;
                }
                return invert ? Visibility.Collapsed : Visibility.Visible;
            }

            /// <summary>
            /// Converts the value of a property.
            /// </summary>
            /// <exception cref="T:NotSupportedException">Thrown always.</exception>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the display quality of the <see cref="T:QualifiedValueEditor"/> user-interface.
        /// </summary>
        /// <value>The display quality of the user interface.</value>
        public IQuality DisplayQuality
        {
            get
            {
                return GetValue(DisplayQualityProperty) as IQuality;
            }
            set
            {
                SetValue(DisplayQualityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the qualities which the user can select.
        /// </summary>
        /// <value>The qualities which the user can select.</value>
        public IEnumerable<IQuality> Qualities
        {
            get
            {
                return (IEnumerable<IQuality>)GetValue(QualitiesProperty);
            }
            set
            {
                SetValue(QualitiesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the user sees the quality selector.
        /// </summary>
        /// <value>Whether the user sees the qualrity selector.</value>
        public bool ShowQuality
        {
            get
            {
                return (bool)GetValue(ShowQualityProperty);
            }
            set
            {
                SetValue(ShowQualityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visual appearance of the quality selector in terms of a hierarchy of
        /// user interface (UI) elements. Representing a data template.
        /// </summary>
        public DataTemplate QualityTemplate
        {
            get
            {
                return (DataTemplate)GetValue(QualityTemplateProperty);
            }
            set
            {
                SetValue(QualityTemplateProperty, value);
            }
        }

        /// <summary>
        ///  Gets an enumeration of qualities matching to <paramref name="quality"/>.
        /// </summary>
        /// <param name="quality">The quality used to determine the enumeration of qualities.</param>
        /// <returns>The enumeration of qualities. (Can be null.)</returns>
        public static IEnumerable<IQuality> GetQualitiesFromQualityContext(IQuality quality)
        {
            IEnumerable<IQuality> qualities= null;
            // Only qualities that carry a Guid context can be looked up; null means no list is
            // defined for that context.
            if (quality is IHaveContext<Guid>)
            {
                IContext<Guid> context= ((IHaveContext<Guid>)quality).Context;
                AppInitialization.Instance.ContextToQualities.TryGetValue(context, out qualities);
            }
            return qualities;
        }

        /// <summary>
        /// Sets the value of the <see cref="P:ShowQuality"/> attached dependency property to a specified <see cref="T:QualifiedValueEditor"/> element.
        /// </summary>
        /// <param name="control">The element to which to write the attached property.</param>
        /// <param name="showQuality">Whether the quality selector is shown.</param>
        public static void SetShowQuality(DependencyObject control, bool showQuality)
        {
            control.SetValue(ShowQualityProperty, showQuality);
        }

        /// <summary>
        /// Initializes the editor for qualities.
        /// </summary>
        protected void EnsureQualities()
        {
            // Before initialization, bindings may not have delivered Value yet; OnInitialized
            // calls this again.
            if (!IsInitialized)
            {
                return;
            }

            if (_skipEnsureQualities)
            {
                return;
            }
            // Guards against re-entry: setting Qualities and DisplayQuality below raise callbacks
            // that call back into this method.
            _skipEnsureQualities= true;
            try
            {
                if (!(Value is IHaveQuality))
                {
                    return;
                }

                IQuality quality= ((IHaveQuality)Value).Quality;
                if (quality == null)
                {
                    return;
                }

                IQuality displayQuality= GetDisplayQuality(quality);
                // The selectable list is only built while the selector is shown;
                // OnShowQualityChanged rebuilds it when it becomes visible.
                if (ShowQuality)
                {
                    Qualities= GetQualities(displayQuality);
                }
                // Set after Qualities so the selector already contains the display quality when it
                // is selected.
                DisplayQuality= displayQuality;
            }
            finally
            {
                _skipEnsureQualities= false;
            }
        }

        /// <summary>
        /// Gets the actual display quality.
        /// </summary>
        /// <param name="quality">The quality of value in <see cref="P:ValueControl.Value"/>.</param>
        /// <returns>The dispay quality.</returns>
        protected IQuality GetDisplayQuality(IQuality quality)
        {
            IQuality displayQuality= DisplayQuality;
            // A display quality fixed from outside wins; otherwise the context mapping is asked,
            // with the current display quality as the fallback.
            if ((displayQuality == null) || (!_fixDisplayQuality))
            {
                // Determine display quality from quality context.

                if (quality is IHaveContext<Guid>)
                {
                    IContext<Guid> context= ((IHaveContext<Guid>)quality).Context;
                    displayQuality= AppInitialization.Instance.ContextToDisplayQuality.Value(context, displayQuality);
                }
            }
            // Nothing found so far?
            if (displayQuality == null)
            {
                // Take current quality
                displayQuality= quality;
            }
            // Falls back to the value's own quality, so the result is never null when a non-null
            // quality is passed in.
            return displayQuality;
        }

        /// <summary>
        /// Gets the actual quality collection.
        /// </summary>
        /// <param name="quality">The quality of value in <see cref="P:ValueControl.Value"/>.</param>
        /// <returns>The selectable qualities.</returns>
        protected IList<IQuality> GetQualities(IQuality quality)
        {
            // The given quality always comes first; later sources only add qualities not already
            // present, so the list holds no duplicates.
            List<IQuality> qualities= new List<IQuality>();
            qualities.Add(quality);

            IEnumerable<IQuality> definedQualities= Qualities;
            if (definedQualities != null)
            {
                qualities.AddNotContained(definedQualities);
            }

            IEnumerable<IQuality> contextQualities= GetQualitiesFromQualityContext(quality);
            if (contextQualities != null)
            {
                qualities.AddNotContained(contextQualities);
            }
            return qualities;
        }

        /// <summary>
        /// Raises the ValueChanged event.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // Qualities and the read-only state are updated together before the base class reacts
            // to the new value.
            using (DeferSetup())
            {
                EnsureQualities();
                // A value whose quality cannot be rewritten cannot take edits, so the editor
                // becomes read-only.
                IsReadOnlyValue= !(e.NewValue is IHaveQualityWritable);
            }
            base.OnValueChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event defined in <see cref="T:System.Windows.FrameworkElement" />.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);            
            // Runs after base initialization so the values set before initialization are used to
            // build the qualities.
            EnsureQualities();
        }

        /// <summary>
        /// A change made while EnsureQualities runs is a derived one; any other change comes from
        /// outside and fixes the display quality.
        /// </summary>
        private static void OnDisplayQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QualifiedValueEditor)d)._fixDisplayQuality= !((QualifiedValueEditor)d)._skipEnsureQualities;
            QualifiedValueEditor editor= (QualifiedValueEditor)d;
            editor.EnsureQualities();
            // The plain value is re-synchronized so it follows the new display quality.
            editor.SynchronizeConvertedValue(true);
        }

        private static void OnShowQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QualifiedValueEditor editor= d as QualifiedValueEditor;
            // Only turning the selector on needs a rebuild; turning it off leaves the existing
            // list.
            if ((editor != null) && ((bool)e.NewValue))
            {
                editor.EnsureQualities();
            }
        }

        private static void OnQualitiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QualifiedValueEditor)d).EnsureQualities();
        }
        private static void OnContextToQualitiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A cleared mapping is ignored and the current qualities are kept.
            if (e.NewValue== null)
            {
                return;
            }
            QualifiedValueEditor editor= d as QualifiedValueEditor;
            if (editor != null)
            {
                editor.EnsureQualities();
            }
        }

        private static void OnContextToDisplayQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue== null)
            {
                return;
            }
            QualifiedValueEditor editor= d as QualifiedValueEditor;
            if (editor != null)
            {
                editor.EnsureQualities();
            }
        }
    }
}
