/*
 * Chains any number of value converters declared in XAML into one. Convert runs the items'
 * converters first to last, feeding each result into the next, and ConvertBack runs their
 * ConvertBack methods last to first. For each step the target type, parameter and culture come
 * from the item when set, otherwise from the binding's own arguments. A step that returns
 * Binding.DoNothing ends the chain at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Makes Items the XAML content property, so ValueMultiConverterItem elements can be written
    /// directly inside the converter element.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class ValueMultiConverter : IValueConverter
    {
        private List<ValueMultiConverterItem> _items = new List<ValueMultiConverterItem>();

        /// <summary>
        /// There is only a getter: XAML and code fill the existing list, which is never replaced.
        /// </summary>
        public List<ValueMultiConverterItem> Items
        {
            get
            {
                return _items;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty list, or items without converters, return the value unchanged.
            int count = Items.Count;

            for (int i = 0; i < count; i++)
            {
                ValueMultiConverterItem item = Items[i];
                ValueMultiConverterItem nextItem = i + 1 == count ? null : Items[i + 1];

                if (item.Converter != null)
                {
                    Type itemTargetType = targetType;

                    // The target type comes from the item's own TargetType, otherwise from the
                    // SourceType of the following item, since that is what it will receive,
                    // otherwise from the binding. With items A (TargetType unset) and B
                    // (SourceType int), A is asked for int even when the binding targets
                    // Visibility.
                    if (item.TargetType != null)
                    {
                        itemTargetType = item.TargetType;
                    }
                    else if (nextItem != null && nextItem.SourceType != null)
                    {
                        itemTargetType = nextItem.SourceType;
                    }

                    object itemParameter = parameter;

                    if (item.Parameter != null)
                    {
                        itemParameter = item.Parameter;
                    }

                    CultureInfo itemCulture = culture;

                    if (item.Culture != null)
                    {
                        itemCulture = item.Culture;
                    }

                    value = item.Converter.Convert(value, itemTargetType, itemParameter, itemCulture);
                    
                    // Binding.DoNothing becomes the chain's result, so the binding leaves its
                    // target unchanged and later converters never see it.
                    if (value == Binding.DoNothing)
                    {
                        break;
                    }
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Walks the items backwards, so the last converter undoes its step first.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                ValueMultiConverterItem item = Items[i];
                // Despite its name, this is the item before the current one, which is the one
                // visited next when going backwards.
                ValueMultiConverterItem nextItem = i - 1 < 0 ? null : Items[i - 1];

                if (item.Converter != null)
                {
                    Type itemTargetType = targetType;

                    // Mirrors Convert. The item's own SourceType is the type it must hand back;
                    // otherwise it uses the TargetType of the previous item, which is what that
                    // item's ConvertBack receives; otherwise it uses the binding's type.
                    if (item.SourceType != null)
                    {
                        itemTargetType = item.SourceType;
                    }
                    else if (nextItem != null && nextItem.TargetType != null)
                    {
                        itemTargetType = nextItem.TargetType;
                    }

                    object itemParameter = parameter;

                    if (item.Parameter != null)
                    {
                        itemParameter = item.Parameter;
                    }

                    CultureInfo itemCulture = culture;

                    if (item.Culture != null)
                    {
                        itemCulture = item.Culture;
                    }

                    value = item.Converter.ConvertBack(value, itemTargetType, itemParameter, itemCulture);
                    
                    if (value == Binding.DoNothing)
                    {
                        break;
                    }
                }
            }

            return value;
        }
    }

    /// <summary>
    /// One step of a ValueMultiConverter. As a DependencyObject, each of its properties can be set
    /// or bound from XAML. All are registered without metadata, so they default to null. A null
    /// setting means the step inherits the binding's value, and a null Converter means the step is
    /// skipped.
    /// </summary>
    public class ValueMultiConverterItem : DependencyObject
    {
        public static readonly DependencyProperty ConverterProperty = DependencyProperty.Register(nameof(Converter), typeof(IValueConverter), typeof(ValueMultiConverterItem));
        public static readonly DependencyProperty SourceTypeProperty = DependencyProperty.Register(nameof(SourceType), typeof(Type), typeof(ValueMultiConverterItem));
        public static readonly DependencyProperty TargetTypeProperty = DependencyProperty.Register(nameof(TargetType), typeof(Type), typeof(ValueMultiConverterItem));
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(nameof(Parameter), typeof(object), typeof(ValueMultiConverterItem));
        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register(nameof(Culture), typeof(CultureInfo), typeof(ValueMultiConverterItem));

        public IValueConverter Converter
        {
            get
            {
                return (IValueConverter)GetValue(ConverterProperty);
            }
            set
            {
                SetValue(ConverterProperty, value);
            }
        }

        public Type SourceType
        {
            get
            {
                return (Type)GetValue(SourceTypeProperty);
            }
            set
            {
                SetValue(SourceTypeProperty, value);
            }
        }

        public Type TargetType
        {
            get
            {
                return (Type)GetValue(TargetTypeProperty);
            }
            set
            {
                SetValue(TargetTypeProperty, value);
            }
        }

        public object Parameter
        {
            get
            {
                return GetValue(ParameterProperty);
            }
            set
            {
                SetValue(ParameterProperty, value);
            }
        }

        public CultureInfo Culture
        {
            get
            {
                return (CultureInfo)GetValue(CultureProperty);
            }
            set
            {
                SetValue(CultureProperty, value);
            }
        }
    }
}
