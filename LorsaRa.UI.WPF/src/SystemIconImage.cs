/*
 * Displays a System.Drawing icon in a WPF Image. Setting Icon or DefaultIcon rebuilds Source from
 * the icon handle, and Icon takes precedence whenever it is not null. Separately, disabling the
 * control lowers its Opacity to the inherited IconDisabledOpacity value, and re-enabling it
 * restores full opacity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// https://stackoverflow.com/q/29557584
    /// </summary>
    public class SystemIconImage : System.Windows.Controls.Image
    {
        public SystemIconImage()
        {
            // Opacity only changes on an IsEnabled transition, so an element created already
            // disabled keeps its Opacity until IsEnabled next changes.
            IsEnabledChanged += OnIsEnabledChanged;
        }

        public static readonly DependencyProperty DefaultIconProperty = DependencyProperty.Register("DefaultIcon", typeof(Icon), typeof(SystemIconImage), new PropertyMetadata(null, (d, e) => (d as SystemIconImage).UpdateImageSource()));
        
        public Icon DefaultIcon
        {
            get { return (Icon)GetValue(DefaultIconProperty); }
            set { SetValue(DefaultIconProperty, value); }
        }


        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Icon), typeof(SystemIconImage), new PropertyMetadata(null, (d, e) => (d as SystemIconImage).UpdateImageSource()));
        
        public Icon Icon
        {
            get { return (Icon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }


        /// <summary>
        /// Registered as an attached, inheriting property, so a container can set it once for all
        /// descendant icons; the validator rejects values outside 0 to 1, and the default is 0.3.
        /// </summary>
        public static readonly DependencyProperty IconDisabledOpacityProperty = DependencyProperty.RegisterAttached("IconDisabledOpacity", typeof(double), typeof(SystemIconImage), new FrameworkPropertyMetadata(0.3, FrameworkPropertyMetadataOptions.Inherits), (value) => (double)value >= 0 && (double)value <= 1);
        
        public static double GetIconDisabledOpacity(DependencyObject obj)
        {
            return (double)obj.GetValue(IconDisabledOpacityProperty);
        }

        public static void SetIconDisabledOpacity(DependencyObject obj, double value)
        {
            obj.SetValue(IconDisabledOpacityProperty, value);
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The opacity is read at the moment of the change, so editing IconDisabledOpacity
            // while the control is disabled has no effect until the next transition.
            Opacity = (bool)e.NewValue ? 1 : GetIconDisabledOpacity(this);
        }

        void UpdateImageSource()
        {
            var icon = Icon ?? DefaultIcon;
            // Int32Rect.Empty takes the whole icon and the bitmap keeps the icon's own width and
            // height; with both icons null, Source is cleared.
            Source = icon != null ? Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(icon.Width, icon.Height)) : null;
        }
    }
}
