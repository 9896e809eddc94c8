using LorsaRa.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LorsaRa.Common.Qualities;
using System.Globalization;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Represents a user-interface for editing a value with quality.
    /// </summary>
    /// <typeparam name="T">The type of the value to edit.</typeparam>
    public abstract class QualifiedValueEditor<T>: QualifiedValueEditor
    {
        /// <summary>
        /// Identifies the <see cref="P:PlainValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlainValueProperty;
        /// <summary>
        /// Identifies the <see cref="P:PlainValueQuality"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlainValueQualityProperty;

        /// <summary>
        /// Prevents the Value and PlainValue setters below from re-entering this synchronization
        /// through their own callbacks.
        /// </summary>
        private bool _skipSynchronizeQualifiedValue;

        static QualifiedValueEditor()
        {
            // Registered as object rather than T, so bindings may deliver other types; the getter
            // then falls back to default(T).
            PlainValueProperty= DependencyProperty.Register("PlainValue", typeof(object), typeof(QualifiedValueEditor<T>), 
                new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnPlainValueChanged)));
            PlainValueQualityProperty= DependencyProperty.Register("PlainValueQuality", typeof(IQuality), typeof(QualifiedValueEditor<T>), 
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnPlainValueQualityChanged)));
            // Replaces the base converter with the typed one for this class, avoiding dynamic
            // dispatch.
            ValueConverterProperty.OverrideMetadata(typeof(QualifiedValueEditor<T>), new UIPropertyMetadata(Converter.Instance, OnDependencyPropertyChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:QualifiedValueEditor{T}"/> class.
        /// </summary>
        public QualifiedValueEditor()
        {
            // SourceUpdated fires after the binding has written the edited value back to the
            // qualified value, so the plain value is refreshed from it.
            SourceUpdated += new EventHandler<DataTransferEventArgs>(OnSourceUpdated);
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
                object result= null;
                IHaveQuality valueWithQuality= value as IHaveQuality;
                if (valueWithQuality != null)
                {
                    IQuality displayQuality= (parameter as QualifiedValueEditor).DisplayQuality;
                    if (displayQuality != null)
                    {
                        IQuality valueQuality= valueWithQuality.Quality;
                        // A value with quality that is not of IQualifiedValue<T> leaves this null
                        // and the access below throws.
                        IQualifiedValue<T> qualifiedValue= valueWithQuality as IQualifiedValue<T>;
                        if (valueWithQuality is IHaveQualityWritable)
                        {
                            ((IHaveQualityWritable)valueWithQuality).Quality= displayQuality;
                            result= qualifiedValue.Value;
                        }
                        else
                        {
                            result= qualifiedValue.ConvertTo(displayQuality);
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
                IHaveQuality valueWithQuality= (parameter as QualifiedValueEditor).Value as IHaveQuality;
                if (valueWithQuality is IHaveQualityWritable)
                {
                    // The input text or number is coerced to T before it is stored into the
                    // writable value.
                    value= TypeHelper.ConvertTo(value, typeof(T));
                    IQuality valueQuality= valueWithQuality.Quality;
                    ((IValueWritable<T>)valueWithQuality).Value= (T)value;                    
                }
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Represents a <see cref="T:ValidationRule"/> to validate a plain value of type <typeparamref name="T"/>.
        /// </summary>
        public class PlainValueValidationRule: ValidationRule
        {
            private IQuality<T> _quality;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:PlainValueValidationRule"/> class.
            /// </summary>
            /// <param name="quality">The quality used for the valiadation.</param>
            public PlainValueValidationRule(IQuality<T> quality)
            {
                ValidationHelper.ValidateNonNullArgument(quality, "quality");
                _quality= quality;
            }

            /// <summary>
            /// Performs a validation for the plain value.
            /// </summary>
            /// <param name="value">The plain value of type <typeparamref name="T"/> to validate.</param>
            /// <param name="cultureInfo">The culture to use in the validation.</param>
            /// <returns>Validation result.</returns>
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // Constructing the value is the whole check; a value outside the quality is
                // expected to make the constructor throw, which is reported as an invalid result.
                try
                {
                    QualifiedValue<T> qualifiedValue= new QualifiedValue<T>((T)value, _quality);
                }
                catch (Exception ex)
                {
                    return new ValidationResult(false, ex.Message);
                }
                return ValidationResult.ValidResult;
            }
        }

        /// <summary>
        /// Gets or sets the plain value (without quality).
        /// Syncs. with <see cref="P:ValueControl.Value"/> and <see cref="P:DisplayQuality"/>.
        /// </summary>
        public T PlainValue
        {
            get
            {
                object value= GetValue(PlainValueProperty);
                // Anything that is not a T, including null, reads as the registered default.
                return (value is T) ? (T)value : (T)PlainValueProperty.GetMetadata(this).DefaultValue;
            }
            set
            {
                SetValue(PlainValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the quality of the plain value (without quality).
        /// </summary>
        public IQuality PlainValueQuality
        {
            get
            {
                return GetValue(PlainValueQualityProperty) as IQuality;
            }
            set
            {
                SetValue(PlainValueQualityProperty, value);
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="T:QualifiedValue"/>.
        /// </summary>
        /// <param name="value">The value to use for the qualified value.</param>
        /// <param name="quality">The quality to use for the qualified value.</param>
        /// <returns>A qualified value.</returns>
        protected abstract IQualifiedValue<T> CreateQualifiedValue(T value, IQuality quality);
        
        /// <summary>
        /// Synchronizes the qualified value with the plain value and its quality.
        /// </summary>
        protected void SynchronizeQualifiedValue(bool toQualifiedValue)
        {
            // Skipped before initialization; OnInitialized performs the first synchronization.
            if (_skipSynchronizeQualifiedValue || !IsInitialized)
            {
                return;
            }
            _skipSynchronizeQualifiedValue= true;
            try
            {
                if (toQualifiedValue)
                {
                    IQualifiedValue<T> qualifiedValue= null;
                    T plainValue= PlainValue;
                    IQuality<T> plainQuality= PlainValueQuality as IQuality<T>;
                    // Value becomes null if either the plain value or a typed plain quality is
                    // missing.
                    if ((!ReferenceEquals(plainValue, null)) && (!ReferenceEquals(plainQuality, null)))
                    {
                        try
                        {
                            // A plain value outside the range of its quality, or one that makes
                            // the check throw, also gives a null Value instead of an exception.
                            if (plainQuality.Contains(plainValue))
                            {
                                // The value is cloned when possible so later changes to a mutable
                                // plain value do not alter the qualified value.
                                qualifiedValue= CreateQualifiedValue(LorsaRa.Common.Helper.CloneOrThis(plainValue), plainQuality);
                            }
                        }
                        catch (Exception)
                        {
                            qualifiedValue= null;
                        }
                    }
                    // Reset so the value type is taken from the new qualified value.
                    ValueType= null;
                    Value= qualifiedValue;
                }
                else
                {
                    IQualifiedValueWritable<T> value= Value as IQualifiedValueWritable<T>;
                    T plainValue= PlainValue;
                    IQuality plainQuality= PlainValueQuality;
                    // Nothing is written back while any side is missing.
                    if ((value == null) || (plainValue == null) || (plainQuality == null))
                    {
                        return;
                    }
                    // Converted into the plain value's quality; for example a value of 2 in a unit
                    // a thousand times larger than the plain unit yields 2000.
                    T newQualifiedValue= value.ConvertTo(plainQuality);
                    // A mutable plain value is updated in place so existing references to it stay
                    // valid.
                    if (plainValue is IMutable)
                    {
                        ((IMutable)plainValue).SetFrom(newQualifiedValue);
                    }
                    else
                    {
                        PlainValue= newQualifiedValue;
                    }
                }
            }
            finally
            {
                _skipSynchronizeQualifiedValue= false;
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.FrameworkElement.SourceUpdated" /> event.
        /// </summary>
        protected virtual void OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Direction is from the qualified value to the plain value.
            SynchronizeQualifiedValue(false);
        }        

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event defined in <see cref="T:System.Windows.FrameworkElement" />.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after the base class set up the qualities, so the qualified value is built from
            // the plain value and its quality once bindings are in place.
            SynchronizeQualifiedValue(true);
        }

        private static void OnPlainValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QualifiedValueEditor<T>)d).SynchronizeQualifiedValue(true);
        }

        private static void OnPlainValueQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QualifiedValueEditor<T>)d).SynchronizeQualifiedValue(true);
        }
    }
}
