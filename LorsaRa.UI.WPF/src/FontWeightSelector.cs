/*
 * Provides a font weight picker that keeps SelectedFontWeight and the IsBold flag in step, each
 * change callback setting the other property while _skipWeightChange blocks the echo back. ToText
 * and the nested converter give localized labels for the ten standard weights. When FontWeights is
 * set to a non-null collection, that collection's default view is sorted by weight, so items show
 * lightest to heaviest whatever their order in the source.
 */
using LorsaRa.Common;
using LorsaRa.Common.WPF.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.UI.WPF
{
	public class FontWeightSelector : Control
	{
		/// <summary>
		/// Display-only: ConvertBack throws NotSupportedException.
		/// </summary>
		public class FontWeightToTextConverter : IValueConverter
		{
			public static readonly FontWeightToTextConverter Instance = new FontWeightToTextConverter();
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return ToText((FontWeight)value);
			}
			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Already ordered from lightest to heaviest; as the property default it never raises
		/// OnFontWeightsChanged, so its view relies on this declared order rather than the custom
		/// sort.
		/// </summary>
		public static readonly FontWeight[] DefaultFontWeights = new FontWeight[]
		{
			System.Windows.FontWeights.Thin, System.Windows.FontWeights.UltraLight, System.Windows.FontWeights.Light, System.Windows.FontWeights.Normal,
			System.Windows.FontWeights.Medium, System.Windows.FontWeights.SemiBold, System.Windows.FontWeights.Bold, System.Windows.FontWeights.UltraBold, System.Windows.FontWeights.Black, System.Windows.FontWeights.UltraBlack
		};

		public static DependencyProperty SelectedFontWeightProperty = DependencyProperty.Register(
		  "SelectedFontWeight", typeof(FontWeight), typeof(FontWeightSelector), new FrameworkPropertyMetadata(SystemFonts.MessageFontWeight, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedFontWeightChanged));

		public FontWeight SelectedFontWeight
		{
			get { return (FontWeight)GetValue(SelectedFontWeightProperty); }
			set { SetValue(SelectedFontWeightProperty, value); }
		}

		/// <summary>
		/// The default is read once from SystemFonts at registration, and is true only if the
		/// system message font weight is exactly Bold.
		/// </summary>
		public static DependencyProperty IsBoldProperty = DependencyProperty.Register(
		  "IsBold", typeof(bool), typeof(FontWeightSelector), new FrameworkPropertyMetadata(SystemFonts.MessageFontWeight == System.Windows.FontWeights.Bold, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsBoldChanged));

		public bool IsBold
		{
			get { return (bool)GetValue(IsBoldProperty); }
			set { SetValue(IsBoldProperty, value); }
		}

		public static DependencyProperty FontWeightsProperty = DependencyProperty.Register(
		  "FontWeights", typeof(IEnumerable<FontWeight>), typeof(FontWeightSelector), new PropertyMetadata(DefaultFontWeights, OnFontWeightsChanged));

		public IEnumerable<FontWeight> FontWeights
		{
			get { return (IEnumerable<FontWeight>)GetValue(FontWeightsProperty); }
			set { SetValue(FontWeightsProperty, value); }
		}

		/// <summary>
		/// FontStyleSelector shares this property via AddOwner, so this default of true applies to
		/// both controls.
		/// </summary>
		public static DependencyProperty IsSimpleProperty = DependencyProperty.Register(
		  "IsSimple", typeof(bool), typeof(FontWeightSelector), new PropertyMetadata(true));

		public bool IsSimple
		{
			get { return (bool)GetValue(IsSimpleProperty); }
			set { SetValue(IsSimpleProperty, value); }
		}

		static FontWeightSelector()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FontWeightSelector), new FrameworkPropertyMetadata(typeof(FontWeightSelector)));
		}

		/// <summary>
		/// Any weight outside the ten listed, such as one built with
		/// FontWeight.FromOpenTypeWeight(450), returns null.
		/// </summary>
		public static string ToText(FontWeight value)
		{
			string text = null;
			if (value == System.Windows.FontWeights.Thin)
				text = Properties.Resources.FontWeightSelector_Thin;
			else if (value == System.Windows.FontWeights.UltraLight)
				text = Properties.Resources.FontWeightSelector_UltraLight;
			else if (value == System.Windows.FontWeights.Light)
				text = Properties.Resources.FontWeightSelector_Light;
			else if (value == System.Windows.FontWeights.Normal)
				text = Properties.Resources.FontWeightSelector_Normal;
			else if (value == System.Windows.FontWeights.Medium)
				text = Properties.Resources.FontWeightSelector_Medium;
			else if (value == System.Windows.FontWeights.SemiBold)
				text = Properties.Resources.FontWeightSelector_SemiBold;
			else if (value == System.Windows.FontWeights.Bold)
				text = Properties.Resources.FontWeightSelector_Bold;
			else if (value == System.Windows.FontWeights.UltraBold)
				text = Properties.Resources.FontWeightSelector_UltraBold;
			else if (value == System.Windows.FontWeights.Black)
				text = Properties.Resources.FontWeightSelector_Black;
			else if (value == System.Windows.FontWeights.UltraBlack)
				text = Properties.Resources.FontWeightSelector_UltraBlack;
			return text;
		}

		private bool _skipWeightChange = false;

		private static void OnSelectedFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var owner = d as FontWeightSelector;
			if (owner._skipWeightChange)
				return;

			try
			{
				owner._skipWeightChange = true;

				// Only exact Bold counts: SemiBold, UltraBold and Black all make IsBold false.
				owner.IsBold = (FontWeight)e.NewValue == System.Windows.FontWeights.Bold;
			}
			finally { owner._skipWeightChange = false; }
		}

		private static void OnIsBoldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var owner = d as FontWeightSelector;
			if (owner._skipWeightChange)
				return;

			try
			{
				owner._skipWeightChange = true;

				// Toggling loses the original weight: with SemiBold selected, IsBold true gives
				// Bold and then false gives Normal, not SemiBold.
				owner.SelectedFontWeight = ((bool)e.NewValue) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
			}
			finally { owner._skipWeightChange = false; }
		}
		private static void OnFontWeightsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var owner = d as FontWeightSelector;

			// A null collection is skipped because there is no view to sort.
			if (e.NewValue != null)
				owner.SetFontWeightsCustomSort();
		}

		private void SetFontWeightsCustomSort()
		{
			// GetDefaultView gives a ListCollectionView for IList sources such as arrays; other
			// view types are left unsorted. Comparing with FontWeight.Compare orders {Bold, Thin,
			// Normal} as Thin, Normal, Bold.
			if (CollectionViewSource.GetDefaultView(this.FontWeights) is ListCollectionView collection)
				collection.CustomSort = ComparisonHelper.ToComparer<FontWeight>((w1, w2) => FontWeight.Compare(w1, w2)) as System.Collections.IComparer;
		}
	}
}
