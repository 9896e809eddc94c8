/*
 * A control for choosing a page margin from a list of options, each a Margin paired with a string.
 * Its template must contain a ComboBox. OnApplyTemplate binds that ComboBox's selected item
 * two-way to SelectedPageMargin through ThicknessToOptionConverter, which maps between a Margin
 * and the matching option tuple.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.Common.Reports;

namespace LorsaRa.UI.WPF.Reports
{
    public class PageMarginEditor : Control
    {
        public static readonly DependencyProperty SelectedPageMarginProperty;
        public static readonly DependencyProperty PageMarginOptionsProperty;
        public static readonly DependencyProperty PageMarginTemplateProperty;

        /// <summary>
        /// Registers the three dependency properties, and overrides DefaultStyleKey with this type
        /// so the control uses its own default style.
        /// </summary>
        static PageMarginEditor()
        {
            SelectedPageMarginProperty = DependencyProperty.Register("SelectedPageMargin", typeof(Margin),
                typeof(PageMarginEditor));
            PageMarginOptionsProperty = DependencyProperty.Register("PageMarginOptions",
                typeof(IEnumerable<Tuple<Margin, string>>), typeof(PageMarginEditor));
            PageMarginTemplateProperty = DependencyProperty.Register("PageMarginTemplate", typeof(DataTemplate),
                typeof(PageMarginEditor));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageMarginEditor),
                new FrameworkPropertyMetadata(typeof(PageMarginEditor)));
        }


        public Margin SelectedPageMargin
        {
            get { return (Margin) GetValue(SelectedPageMarginProperty); }
            set { SetValue(SelectedPageMarginProperty, value); }
        }

        public IEnumerable<Tuple<Margin, string>> PageMarginOptions
        {
            get { return (IEnumerable<Tuple<Margin, string>>) GetValue(PageMarginOptionsProperty); }
            set { SetValue(PageMarginOptionsProperty, value); }
        }

        public DataTemplate PageMarginTemplate
        {
            get { return (DataTemplate) GetValue(PageMarginTemplateProperty); }
            set { SetValue(PageMarginTemplateProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The ComboBox is looked up after base.OnApplyTemplate so the template's elements
            // exist. The converter keeps this editor so it can read PageMarginOptions at
            // conversion time.
            ComboBox comboBox = Helper.FindChild<ComboBox>(this, false, false);
            comboBox.SetBinding(Selector.SelectedItemProperty,
                new Binding("SelectedPageMargin")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Converter = new ThicknessToOptionConverter(this)
                });
        }

        /// <summary>
        /// Reads the options from the editor on every call, so a replaced option list is used
        /// without rebinding.
        /// </summary>
        public class ThicknessToOptionConverter : IValueConverter
        {
            private PageMarginEditor _pageMarginEditor;

            public ThicknessToOptionConverter(PageMarginEditor pageMarginEditor)
            {
                ValidationHelper.ValidateNonNullArgument(pageMarginEditor, "pageMarginEditor");
                _pageMarginEditor = pageMarginEditor;
            }

            #region Implementation of IValueConverter

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The first option whose Margin equals the selected one becomes the selected item.
                // With no match, or with no options, the result is null and the ComboBox shows no
                // selection.
                Margin thickness = (Margin) value;
                var pageMargingOptions = _pageMarginEditor.PageMarginOptions;
                if (pageMargingOptions != null)
                {
                    return pageMargingOptions.FirstOrDefault(o => o.Item1.Equals(thickness));
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A selected option yields its Margin, and a null selection is passed back as
                // null.
                Tuple<Margin, string> marginOption = (Tuple<Margin, string>) value;
                if (marginOption != null)
                {
                    return marginOption.Item1;
                }
                return value;
            }

            #endregion
        }
    }
}
