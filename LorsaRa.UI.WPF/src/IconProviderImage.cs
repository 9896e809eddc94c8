/*
 * Image whose Source comes from IconProvider.Instance.GetIcon using IconName, DefaultIconName and
 * the inherited IconSize. The source is re-requested whenever either name or the size changes.
 * IconSize and IconDisabledOpacity inherit down the element tree, so a container can set them once
 * for all icons below it. The size also makes the image square, and disabling it drops its
 * opacity.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
    public class IconProviderImage : Image
    {
        public static readonly DependencyProperty DefaultIconNameProperty = 
            DependencyProperty.Register("DefaultIconName", typeof(string), typeof(IconProviderImage),
                new PropertyMetadata(null, (d, e) => (d as IconProviderImage).UpdateImageSource()));
        public static readonly DependencyProperty IconNameProperty = 
            DependencyProperty.Register("IconName", typeof(string), typeof(IconProviderImage), 
                new PropertyMetadata(null, (d, e) => (d as IconProviderImage).UpdateImageSource()));
        /// <summary>
        /// Default 0.3. The validation callback rejects values outside 0 to 1, so setting 1.5
        /// throws an ArgumentException.
        /// </summary>
        public static readonly DependencyProperty IconDisabledOpacityProperty = DependencyProperty.RegisterAttached(
            "IconDisabledOpacity", typeof(double), typeof(IconProviderImage),
            new FrameworkPropertyMetadata(0.3, FrameworkPropertyMetadataOptions.Inherits), (value) => (double)value >= 0 && (double)value <= 1);
			
        /// <summary>
        /// Registered as an attached property on UIElement with inheritance, default 16. Any
        /// element can carry it down the tree, but only IconProviderImage instances react in
        /// OnIconSizeChanged.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.RegisterAttached("IconSize",
            typeof(int), typeof(UIElement), new FrameworkPropertyMetadata(16, FrameworkPropertyMetadataOptions.Inherits, OnIconSizeChanged));

		public IconProviderImage()
		{
			IsEnabledChanged += OnIsEnabledChanged;
            // A newly constructed element has no parent to inherit from, so this reads the default
            // 16. Later inherited values arrive through OnIconSizeChanged.
            int size = GetIconSize(this);
            Helper.SetSize(this, new Size(size, size));
		}

        public static double GetIconDisabledOpacity(DependencyObject obj)
        {
            return (double)obj.GetValue(IconDisabledOpacityProperty);
        }

        public static void SetIconDisabledOpacity(DependencyObject obj, double value)
        {
            obj.SetValue(IconDisabledOpacityProperty, value);
        }

        public static int GetIconSize(DependencyObject obj)
        {
            return (int)obj.GetValue(IconSizeProperty);
        }

        public static void SetIconSize(DependencyObject obj, int value)
        {
            obj.SetValue(IconSizeProperty, value);
        }

        private static void OnIconSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			IconProviderImage icon = d as IconProviderImage;
			if (icon == null)
			{
				return;
			}

			// For example, an IconSize of 24 gives a 24×24 element and a new icon request at size
			// 24.
			int size = (int)e.NewValue;

			Helper.SetSize(icon, new Size(size, size));
			icon.UpdateImageSource();
        }
        public string DefaultIconName
        {
            get { return (string)GetValue(DefaultIconNameProperty); }
            set { SetValue(DefaultIconNameProperty, value); }
        }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

		private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// An enabled image shows at full opacity. A disabled one uses the inherited
			// IconDisabledOpacity, 0.3 by default.
			this.Opacity = (bool)e.NewValue ? 1 : GetIconDisabledOpacity(this);
		}

        private void UpdateImageSource()
        {
            // Source is replaced on every call. DefaultIconName is passed to the provider
            // alongside IconName.
            this.Source = IconProvider.Instance.GetIcon(IconName, GetIconSize(this), DefaultIconName);
        }
	}
}
