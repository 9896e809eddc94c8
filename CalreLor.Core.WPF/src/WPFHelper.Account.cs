using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;

namespace CalreLor.Core.WPF
{
	/// <summary>
	/// Converters and the logo command of the sign-in, settings and project properties views (AccountViews.xaml).
	/// </summary>
	public static partial class WPFHelper
	{
		/// <summary>
		/// A multilingual text shown and edited as the current culture's text; an edit is stored as the invariant
		/// text, as the welcome wizard and the login dialog store the company name.
		/// </summary>
		public static IValueConverter MultiCultureTextConverter = new DelegateConverter(
			(v) => (v as IMultiCulture<string>)?.Current,
			(v) => (v as string).Invariant());

		/// <summary>
		/// A colour shown and edited as #RRGGBB; a text that is no colour leaves the value as it is.
		/// </summary>
		public static IValueConverter ColorTextConverter = new DelegateConverter(
			(v) =>
			{
				if (!(v is IColor color)) return null;
				ColorHelper.ToASRGB(color, out double a, out ColorSRGB rgb);
				return $"#{rgb.R:X2}{rgb.G:X2}{rgb.B:X2}";
			},
			(v) =>
			{
				try
				{
					var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(v as string);
					return new ColorSRGB(c.R, c.G, c.B);
				}
				catch (Exception)
				{
					return Binding.DoNothing;
				}
			});

		/// <summary>
		/// A logo (ImageData) as an image source.
		/// </summary>
		public static IValueConverter ImageDataConverter = new DelegateConverter(
			(v) => (v as ImageData)?.ToImageSource());

		/// <summary>
		/// The properties dialog's item: visible for a project (its form), collapsed otherwise; with a parameter the
		/// other way round (any other item, such as a product, shows its properties list).
		/// </summary>
		public static IValueConverter ProjectVisibilityConverter = new DelegateConverter(
			(v, p) => (v is Project.Project) == (p == null) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);

		/// <summary>
		/// Sets the Logo of the command parameter (a settings group, a welcome wizard page, a company) to an
		/// image file the user picks.
		/// </summary>
		public static ICommand ChooseLogoCommand = new RelayCommand<object>((owner) =>
		{
			var files = NavigationService.Current.ShowOpenDialog(new OpenDialogData(ResourceValue<string>.GetValue("Logo")));
			if (owner == null || files?.Length != 1) return;
			try
			{
				TypeDescriptor.GetProperties(owner)["Logo"]?.SetValue(owner, LorsaRa.Common.WPF.Helper.CreateImageData(files[0]));
			}
			catch (Exception exception)
			{
				ApplicationLog.Instance.AddException(exception);
			}
		}, null, null, "ChooseLogo", null);
	}
}
