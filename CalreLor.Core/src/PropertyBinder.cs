using System.Windows;

namespace CalreLor.Core
{
    /// <summary>
    /// The path of the item property a control edits (for example "CalculationData.MaxAmbientTemperature"),
    /// attached to the control; Helper.UpdatePropertyControlBinding finds the control by it.
    /// </summary>
    public static class PropertyBinder
    {
        public static readonly DependencyProperty PropertyPathProperty =
            DependencyProperty.RegisterAttached("PropertyPath", typeof(string), typeof(PropertyBinder));

        public static string GetPropertyPath(DependencyObject element)
        {
            return (string)element.GetValue(PropertyPathProperty);
        }

        public static void SetPropertyPath(DependencyObject element, string value)
        {
            element.SetValue(PropertyPathProperty, value);
        }
    }
}
