using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorsaRa.UI.WPF
{
	/// <summary>Shows a report with a print button (style in Generic.xaml); the report goes into PART_Presenter.</summary>
	public class ReportView : ContentControl
	{
		static ReportView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ReportView), new FrameworkPropertyMetadata(typeof(ReportView)));
		}

		public CommonCommand PrintCommand { get; } = new CommonCommand(Properties.GenericResource.Print, "Print", typeof(ReportView), "Print");
	}

	/// <summary>Presents a report; the attached Host is the element that print and export commands are routed to.</summary>
	public class ReportPresenter : ContentPresenter
	{
		public static readonly DependencyProperty HostProperty = DependencyProperty.RegisterAttached("Host", typeof(IInputElement), typeof(ReportPresenter),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static IInputElement GetHost(DependencyObject d) => (IInputElement)d.GetValue(HostProperty);
		public static void SetHost(DependencyObject d, IInputElement value) => d.SetValue(HostProperty, value);
	}

	/// <summary>A routed command with an icon, shown as a toolbar button (Generic.xaml).</summary>
	public class CommonCommand : RoutedUICommandEx
	{
		public CommonCommand(string text, string name, Type ownerType, object icon, params InputGesture[] inputGestures)
			: base(text, null, name, ownerType, inputGestures)
		{
			Icon = icon;
		}

		/// <summary>An ImageSource, a Uri or an icon name of IconProvider.</summary>
		public object Icon { get; set; }

		/// <summary>The text without access-key underscores.</summary>
		public string PracticalName => (Text ?? Name).Replace("_", "");
	}

	/// <summary>Converts an ImageSource, a Uri or an IconProvider icon name (16 px) to an ImageSource.</summary>
	public class ImageSourceConverter : IValueConverter
	{
		public static readonly ImageSourceConverter Instance = new ImageSourceConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ImageSource)
				return value;
			if (value is Uri uri)
				return new BitmapImage(uri);
			if (value is string name && name.Length > 0)
				return IconProvider.Instance.GetIcon(name, 16, null);
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ListBoxEx : ListBox
	{
	}

	/// <summary>A bar of items (e.g. CommonCommand buttons) laid out in Orientation.</summary>
	public class ToolBarEx : ItemsControl
	{
		public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(typeof(ToolBarEx));

		public ToolBarEx()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetBinding(StackPanel.OrientationProperty, new Binding(nameof(Orientation)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ToolBarEx), 1) });
			ItemsPanel = new ItemsPanelTemplate(panel);
		}

		public Orientation Orientation
		{
			get => (Orientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}
	}
}
