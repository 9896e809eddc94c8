/*
 * Provides a font size picker whose template holds a ComboBox; SelectedFontSize binds two-way by
 * default and FontSizes supplies the offered sizes. When the template is applied and whenever
 * FontSizes changes, the control rebuilds the validation rule on the ComboBox's Text binding,
 * using a RangeValidationRule built from the first and last listed sizes.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.UI.WPF
{
	public class FontSizeSelector : Control
	{
		public static readonly double[] DefaultFontSizes = new double[]
		{
			3, 4, 5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12, 12.5, 13, 13.5, 14, 15, 16, 17, 18, 19, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 44, 48, 52, 56, 60, 64, 68, 72, 76, 80, 88, 96, 104, 112, 120, 128, 136, 144
		};

		public static DependencyProperty SelectedFontSizeProperty = DependencyProperty.Register(
		  "SelectedFontSize", typeof(double), typeof(FontSizeSelector), new FrameworkPropertyMetadata(SystemFonts.MessageFontSize, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double SelectedFontSize
		{
			get { return (double)GetValue(SelectedFontSizeProperty); }
			set { SetValue(SelectedFontSizeProperty, value); }
		}

		public static DependencyProperty FontSizesProperty = DependencyProperty.Register(
		  "FontSizes", typeof(IEnumerable<double>), typeof(FontSizeSelector), new PropertyMetadata(DefaultFontSizes, OnFontSizesChanged));

		public IEnumerable<double> FontSizes
		{
			get { return (IEnumerable<double>)GetValue(FontSizesProperty); }
			set { SetValue(FontSizesProperty, value); }
		}

		static FontSizeSelector()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FontSizeSelector), new FrameworkPropertyMetadata(typeof(FontSizeSelector)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			UpdateValidationRule();
		}

		/// <summary>
		/// Runs both from OnApplyTemplate and from the FontSizes callback, so whichever happens
		/// last leaves the current rule in place; with no ComboBox or no Text binding there is
		/// nothing to update.
		/// </summary>
		private void UpdateValidationRule()
		{
			var combo = this.FindChild<ComboBox>(false);
			if (combo == null)
				return;
			var binding = BindingOperations.GetBinding(combo, ComboBox.TextProperty);
			if (binding == null)
				return;
			// Cleared before the empty check, so a null or empty FontSizes leaves the binding with
			// no rule rather than a stale one.
			binding.ValidationRules.Clear();

			var sizes = this.FontSizes;
			if (sizes.IsNullOrEmpty())
				return;

			// Bounds come from position, not from Min/Max: the defaults give 3 to 144, but an
			// unsorted list such as {12, 8, 20} gives 12 to 20.
			var rule = new RangeValidationRule<double>(sizes.FirstOrDefault(), sizes.LastOrDefault(), true, true);
			rule.ValueConverter = new DelegateConverter(v =>
			{
				try
				{
					return Convert.ToDouble(v);
				}
				catch
				{
					return Binding.DoNothing;
				}
			},
			v =>
			{
				return Convert.ToString(v);
			});
			binding.ValidationRules.Add(rule);
		}

		private static void OnFontSizesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as FontSizeSelector).UpdateValidationRule();
		}
	}
}
