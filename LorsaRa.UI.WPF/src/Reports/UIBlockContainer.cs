/*
 * Carries a flow content element as the XAML content of a FrameworkElement, stored in a Content
 * dependency property registered without metadata, so it can sit where a UIElement is expected.
 */
using System.Windows;
using System.Windows.Markup;

namespace LorsaRa.UI.WPF.Reports
{
    [ContentProperty("Content")]
    public class UIBlockContainer : FrameworkElement
    {
        public System.Windows.FrameworkContentElement Content
        {
            get { return (System.Windows.FrameworkContentElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(System.Windows.FrameworkContentElement), typeof(UIBlockContainer));
    }
}
