/*
 * Declares a template-driven control whose look comes from a theme style keyed by its own type. It
 * exposes a scale value, a list of offered values and a template for drawing them, all as
 * dependency properties that the template and outside bindings can use.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using LorsaRa.Common.WPF.Collections;


namespace LorsaRa.UI.WPF
{
    public class ScaleEditor : Control
    {
        public static readonly DependencyProperty ScaleProperty;
        public static readonly DependencyProperty ScaleValuesProperty;
        public static readonly DependencyProperty ItemTemplateProperty;

        static ScaleEditor()
        {
            // Scale starts at 1.0. Unlike SizeEditor's size properties it is not registered to
            // bind two-way by default, so a binding needs Mode=TwoWay to write back.
            ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(ScaleEditor), new FrameworkPropertyMetadata(1.0));
            ScaleValuesProperty = DependencyProperty.Register("ScaleValues", typeof(IEnumerable<double>), typeof(ScaleEditor));
            ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ScaleEditor));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleEditor), new FrameworkPropertyMetadata(typeof(ScaleEditor)));
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public IEnumerable<double> ScaleValues
        {
            get { return (IEnumerable<double>)GetValue(ScaleValuesProperty); }
            set { SetValue(ScaleValuesProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
    }
}
