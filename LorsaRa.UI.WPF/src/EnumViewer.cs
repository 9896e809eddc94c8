/*
 * Shows an enum Value as DisplayValue, taken from ValueToDisplayValue when the map has an entry
 * and otherwise the value itself. Changes to Value or to the map recompute DisplayValue, but only
 * after initialization. OnInitialized performs the first computation, so values set while the
 * control is being loaded are still reflected.
 */
using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
	public class EnumViewer
		: Control
	{
		#region public
		#region Constructors  

		static EnumViewer()
		{
			ValueProperty =
					DependencyProperty.Register("Value",
							typeof(Enum), typeof(EnumViewer),
							new FrameworkPropertyMetadata(null, OnChanged));

			DisplayValueTemplateProperty =
					DependencyProperty.Register("DisplayValueTemplate",
							typeof(DataTemplate), typeof(EnumViewer));

			ValueToDisplayValueProperty =
					DependencyProperty.Register("ValueToDisplayValue",
							typeof(Dictionary<Enum, object>), typeof(EnumViewer),
							new PropertyMetadata(OnChanged));

			DisplayValueProperty =
					DependencyProperty.Register("DisplayValue",
							typeof(object), typeof(EnumViewer),
							new PropertyMetadata());

			DefaultStyleKeyProperty.OverrideMetadata(typeof(EnumViewer), new FrameworkPropertyMetadata(typeof(EnumViewer)));
		}

		public EnumViewer()
		{
			// The control only displays a value, so it is left out of keyboard tab navigation.
			IsTabStop = false;
		}

		#endregion //Constructors
		#region Dependency properties

		public static DependencyProperty ValueProperty;
		public static DependencyProperty DisplayValueTemplateProperty;
		public static DependencyProperty ValueToDisplayValueProperty;
		public static DependencyProperty DisplayValueProperty;

		#endregion //Dependency properties
		#region Properties  

		public Enum Value
		{
			get { return (Enum)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public DataTemplate DisplayValueTemplate
		{
			get { return (DataTemplate)GetValue(DisplayValueTemplateProperty); }
			set { SetValue(DisplayValueTemplateProperty, value); }
		}

		public Dictionary<Enum, object> ValueToDisplayValue
		{
			get { return GetValue(ValueToDisplayValueProperty) as Dictionary<Enum, object>; }
			set { SetValue(ValueToDisplayValueProperty, value); }
		}

		public object DisplayValue
		{
			get { return GetValue(DisplayValueProperty); }
			set { SetValue(DisplayValueProperty, value); }
		}

		#endregion //Properties
		#region Methods  

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			EnsureDisplayValue();
		}

		#endregion //Methods  
		#endregion //public
		#region ---------- private -----------
		#region Methods  

		private void EnsureDisplayValue()
		{
			// A null Value maps straight to a null DisplayValue, because a dictionary lookup with
			// a null key would throw.
			Enum value = Value;
			if (value != null)
				DisplayValue = Convert(value);
			else
				DisplayValue = null;
		}

		/// <summary>
		/// With a map {Red: "Stop"}, Red shows "Stop" and an unmapped Green shows Green itself.
		/// </summary>
		private object Convert(Enum value)
		{
			object item;
			Dictionary<Enum, object> valueToItem = ValueToDisplayValue;
			if (valueToItem == null || !valueToItem.TryGetValue(value, out item))
				item = value;
			return item;
		}

		/// <summary>
		/// Shared callback for Value and ValueToDisplayValue. The map is compared by reference, so
		/// adding entries to the same dictionary does not refresh DisplayValue.
		/// </summary>
		private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EnumViewer viewer = d as EnumViewer;

			// Before initialization the update is skipped; OnInitialized then computes
			// DisplayValue once.
			if (!viewer.IsInitialized)
				return;

			viewer.EnsureDisplayValue();
		}

		#endregion //Methods  
		#endregion //private
	}
}
