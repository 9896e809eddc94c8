/*
 * Exposes a selectable font family and a list of families to choose from, for the control's
 * template to present. SelectedFontFamily binds two-way by default and starts as the system
 * message font. FontFamilies defaults to the installed system fonts. The nested converter maps
 * between a family's Source name and a FontFamily object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace LorsaRa.UI.WPF
{
	public class FontFamilySelector
		: System.Windows.Controls.Control
	{
		#region public

		#region Constructors

		static FontFamilySelector()
		{
			SelectedFontFamilyProperty =
					DependencyProperty.Register("SelectedFontFamily",
							typeof(FontFamily), typeof(FontFamilySelector),
							new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

			// The default list is a single collection held in metadata and shared by every
			// selector that does not set FontFamilies.
			FontFamiliesProperty =
					DependencyProperty.Register("FontFamilies",
							typeof(IEnumerable<FontFamily>), typeof(FontFamilySelector),
							new PropertyMetadata(Fonts.SystemFontFamilies));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(FontFamilySelector), new FrameworkPropertyMetadata(typeof(FontFamilySelector)));
		}

		#endregion //Constructors
		#region Properties

		#region SelectedFontFamily

		/// <summary>
		/// Identifies the <see cref="SelectedFontFamily"/> Dependency Property
		/// </summary>
		public static DependencyProperty SelectedFontFamilyProperty;

		public FontFamily SelectedFontFamily
		{
			get { return (FontFamily)GetValue(SelectedFontFamilyProperty); }
			set { SetValue(SelectedFontFamilyProperty, value); }
		}

		#endregion SelectedFontFamily

		#region FontFamilies

		/// <summary>
		/// Identifies the <see cref="FontFamilies"/> Dependency Property
		/// </summary>
		public static DependencyProperty FontFamiliesProperty;

		public IEnumerable<FontFamily> FontFamilies
		{
			get { return (IEnumerable<FontFamily>)GetValue(FontFamiliesProperty); }
			set { SetValue(FontFamiliesProperty, value); }
		}

		#endregion FontFamilies

		#endregion //Properties

		#region TextToFontFamilyConverter

		public class TextToFontFamilyConverter : IValueConverter
		{
			public static readonly TextToFontFamilyConverter Instance = new TextToFontFamilyConverter();

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// A string is matched exactly and case-sensitively against the Source of system
				// fonts; an unknown name gives null.
				if (value is string)
					return Fonts.SystemFontFamilies.FirstOrDefault(f => f.Source == (value as string));

				// Non-string values, including FontFamily objects, pass through unchanged.
				return value;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Returns the family's Source name, so converting that name again looks up the
				// system family with the same Source; other values pass through.
				if (value is FontFamily)
					return (value as FontFamily).Source;

				return value;
			}
		}

		#endregion //TextToFontFamilyConverter

		#endregion //public
	}
}
