/*
 * Fixed-size, bordered control that shows type-label data for a switchgear item. Setting
 * SwitchgearItem derives CabinetType and AllNorms from that item. Static converters let the
 * template show or hide per-norm content and format an address.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using LorsaRa.Data;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF.Converters;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Project;
using System.Collections.Generic;

namespace CalreLor.Core.WPF
{
	public class TypeLabel : Control
	{
		#region properties

		/// <summary>
		/// Project has no change callback; it is only stored for template bindings.
		/// </summary>
		public static readonly DependencyProperty ProjectProperty =
		   DependencyProperty.Register
			("Project",
			typeof(Project.Project),
			typeof(TypeLabel),
			new PropertyMetadata(null));

		public Project.Project Project
		{
			get { return (Project.Project)GetValue(ProjectProperty); }
			set { SetValue(ProjectProperty, value); }
		}

		public static readonly DependencyProperty SwitchgearItemProperty =
		   DependencyProperty.Register
			("SwitchgearItem",
			typeof(SwitchgearItem),
			typeof(TypeLabel),
			new PropertyMetadata(null, OnSwitchgearItemChanged));

		public SwitchgearItem SwitchgearItem
		{
			get { return (SwitchgearItem)GetValue(SwitchgearItemProperty); }
			set { SetValue(SwitchgearItemProperty, value); }
		}

		public static readonly DependencyProperty CabinetTypeProperty =
		   DependencyProperty.Register
			("CabinetType",
			typeof(string),
			typeof(TypeLabel),
			new PropertyMetadata(null));

		public string CabinetType
		{
			get => (string)GetValue(CabinetTypeProperty);
			set => SetValue(CabinetTypeProperty, value);
		}

		public static readonly DependencyProperty AllNormsProperty =
			DependencyProperty.Register
			("AllNorms",
			typeof(IList<string>),
			typeof(TypeLabel),
			new PropertyMetadata(null));

		public IList<string> AllNorms
		{
			get => (IList<string>)GetValue(AllNormsProperty);
			set => SetValue(AllNormsProperty, value);
		}

		/// <summary>
		/// Takes the current norm and the list of selected norms, in that order. It returns Visible
		/// when the list contains the norm and Collapsed when it does not. It returns null when
		/// there are not exactly two values or when the second is not a string list.
		/// </summary>
		public static IMultiValueConverter NormReportConverter = new DelegateMultiConverter((v) =>
		{
			if (v == null || v.Length != 2)
				return null;

			var currentNorm = v[0] as string;
			var allSelectedNorms = v[1] as IList<string>;
			if (allSelectedNorms == null)
				return null;

			if (allSelectedNorms.Contains(currentNorm))
				return Visibility.Visible;
			else
				return Visibility.Collapsed;
		});

		/// <summary>
		/// Joins zip code, city and street with single spaces, skipping null parts. Any value that
		/// is not an Address gives null.
		/// </summary>
		public static IValueConverter AddressToTextConverter = new DelegateConverter((v) =>
		{
			var address = v as Address;
			if (address == null)
				return null;

			var text = new string[]
			{
				address.ZipCode,
				address.City.CurrentOrDefault(),
				address.Street.CurrentOrDefault(),
			}.NonNull().ToText(null, " ");

			return text;
		});

		/// <summary>
		/// CabinetType is cleared for a null item or for one with multiple cabinets; otherwise it
		/// is copied from CabinetTypes. AllNorms is rebuilt from the new item's Cabinet, but keeps
		/// its previous value when the item is cleared.
		/// </summary>
		private static void OnSwitchgearItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var typeLabel = d as TypeLabel;
			var switchGearItemNew = e.NewValue as SwitchgearItem;
			if (switchGearItemNew == null || switchGearItemNew.HasMultipleCabinets)
			{
				typeLabel.CabinetType = null;
			}
			else
			{
				typeLabel.CabinetType = typeLabel.SwitchgearItem.CabinetTypes;
			}

			if (switchGearItemNew != null)
			{
				typeLabel.AllNorms = NormListViewModel.CreateAllNormsList(switchGearItemNew.Cabinet);
			}
		}

		#endregion

		/// <summary>
		/// Overriding the default style key lets a theme style keyed to TypeLabel supply this
		/// control's template.
		/// </summary>
		static TypeLabel()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TypeLabel), new FrameworkPropertyMetadata(typeof(TypeLabel)));
		}

		public TypeLabel()
		{
			// The black 2-pixel border and the 415 by 300 size are local values, so they take
			// precedence over style setters.
			this.BorderBrush = Brushes.Black;
			this.BorderThickness = new Thickness(2);

			this.Width = 415;
			this.Height = 300;
		}
	}
}
