/*
 * Provides a font style picker that keeps SelectedFontStyle and the IsItalic flag in step:
 * changing either one sets the other from inside its change callback, and the _skipStyleChange
 * field stops the second callback from writing back. The nested converter and ToText turn a style
 * into its localized label for display. IsSimple is the same property FontWeightSelector
 * registers, shared through AddOwner.
 */
using LorsaRa.Common.WPF.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.UI.WPF
{
	public class FontStyleSelector : Control
	{
		/// <summary>
		/// One-way only, since ConvertBack throws, so it suits display bindings, not editable ones;
		/// Instance lets templates reuse one object.
		/// </summary>
		public class FontStyleToTextConverter : IValueConverter
		{
			public static readonly FontStyleToTextConverter Instance = new FontStyleToTextConverter();
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return ToText((FontStyle)value);
			}
			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException();
			}
		}

		public static readonly FontStyle[] DefaultFontStyles = new FontStyle[]
		{
			System.Windows.FontStyles.Normal, System.Windows.FontStyles.Italic, System.Windows.FontStyles.Oblique
		};

		public static DependencyProperty SelectedFontStyleProperty = DependencyProperty.Register(
		  "SelectedFontStyle", typeof(FontStyle), typeof(FontStyleSelector), new FrameworkPropertyMetadata(SystemFonts.MessageFontStyle, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedFontStyleChanged));

		public FontStyle SelectedFontStyle
		{
			get { return (FontStyle)GetValue(SelectedFontStyleProperty); }
			set { SetValue(SelectedFontStyleProperty, value); }
		}

		public static DependencyProperty IsItalicProperty = DependencyProperty.Register(
		  "IsItalic", typeof(bool), typeof(FontStyleSelector), new FrameworkPropertyMetadata(SystemFonts.MessageFontStyle == System.Windows.FontStyles.Italic, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsItalicChanged));

		public bool IsItalic
		{
			get { return (bool)GetValue(IsItalicProperty); }
			set { SetValue(IsItalicProperty, value); }
		}

		public static DependencyProperty FontStylesProperty = DependencyProperty.Register(
		  "FontStyles", typeof(IEnumerable<FontStyle>), typeof(FontStyleSelector), new PropertyMetadata(DefaultFontStyles));

		public IEnumerable<FontStyle> FontStyles
		{
			get { return (IEnumerable<FontStyle>)GetValue(FontStylesProperty); }
			set { SetValue(FontStylesProperty, value); }
		}

		/// <summary>
		/// AddOwner shares FontWeightSelector's IsSimple property, so it keeps that registration's
		/// default of true.
		/// </summary>
		public static DependencyProperty IsSimpleProperty = FontWeightSelector.IsSimpleProperty.AddOwner(typeof(FontStyleSelector));
		public bool IsSimple
		{
			get { return (bool)GetValue(IsSimpleProperty); }
			set { SetValue(IsSimpleProperty, value); }
		}

		static FontStyleSelector()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FontStyleSelector), new FrameworkPropertyMetadata(typeof(FontStyleSelector)));
		}

		/// <summary>
		/// Returns null for any style other than the three listed, so a caller must handle a
		/// missing label.
		/// </summary>
		public static string ToText(FontStyle value)
		{
			string text = null;
			if (value == System.Windows.FontStyles.Normal)
				text = Properties.Resources.FontStyleSelector_Normal;
			else if (value == System.Windows.FontStyles.Italic)
				text = Properties.Resources.FontStyleSelector_Italic;
			else if (value == System.Windows.FontStyles.Oblique)
				text = Properties.Resources.FontStyleSelector_Oblique;
			return text;
		}

		/// <summary>
		/// Set only while one of the two callbacks is writing the other property; both callbacks
		/// check it first, which keeps them from calling each other in a loop.
		/// </summary>
		private bool _skipStyleChange = false;

		private static void OnSelectedFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var owner = d as FontStyleSelector;
			if (owner._skipStyleChange)
				return;

			try
			{
				owner._skipStyleChange = true;

				// Only Italic counts: Oblique and Normal both give false, so selecting Oblique
				// while IsItalic is true clears the flag.
				owner.IsItalic = (FontStyle)e.NewValue == System.Windows.FontStyles.Italic;
			}
			finally { owner._skipStyleChange = false; }
		}

		private static void OnIsItalicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var owner = d as FontStyleSelector;
			if (owner._skipStyleChange)
				return;

			try
			{
				owner._skipStyleChange = true;

				// False maps to Normal, so turning italic off after Oblique was selected leaves
				// Normal, not Oblique.
				owner.SelectedFontStyle = ((bool)e.NewValue) ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
			}
			finally { owner._skipStyleChange = false; }
		}
	}
}
