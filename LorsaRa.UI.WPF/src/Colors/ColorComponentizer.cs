/*
 * Edits one Color through a list of numeric components, using a pluggable IMultiValueConverter
 * between the two. Setting Color calls ConvertBack and writes every component's Value. An edit of
 * one component comes back through UpdateColor, which calls Convert with all current values and
 * sets Color. The flag _componentsSynchronizationEnabled is cleared while either direction runs,
 * so the write does not bounce back. Each component's index in the collection must match the
 * position the converter reads and writes.
 */
using LorsaRa.Common.Colors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorComponentizer : Control
	{
		/// <summary>
		/// Shares the identity of ColorPad's Color property. This owner adds two-way binding by
		/// default and a change callback that refreshes the components.
		/// </summary>
		public static DependencyProperty ColorProperty;

		static ColorComponentizer ()
		{
			ColorProperty =
				ColorPad.ColorProperty.AddOwner (
					typeof (ColorComponentizer),
					new FrameworkPropertyMetadata (System.Windows.Media.Colors.White, FrameworkPropertyMetadataOptions.AffectsRender |
						FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged)
				);
			ColorComponentsProperty =
				DependencyProperty.Register ("ColorComponents", typeof (ColorComponentCollection),
					typeof (ColorComponentizer),
					new FrameworkPropertyMetadata (null, FrameworkPropertyMetadataOptions.AffectsRender,
						OnColorComponentsDPChanged));
			ColorComponentsConverterProperty =
				DependencyProperty.Register ("ColorComponentsConverter", typeof (IMultiValueConverter),
					typeof (ColorComponentizer),
					new FrameworkPropertyMetadata (null, OnColorComponentsConverterDPChanged));

			DefaultStyleKeyProperty.OverrideMetadata (typeof (ColorComponentizer),
				new FrameworkPropertyMetadata (typeof (ColorComponentizer)));
		}

		public Color Color { get => (Color)GetValue (ColorProperty); set => SetValue (ColorProperty, value); }

		/// <summary>
		/// While false, both UpdateColor and UpdateComponents return at once.
		/// </summary>
		bool _componentsSynchronizationEnabled = true;

		public static DependencyProperty ColorComponentsProperty;
		public ColorComponentCollection ColorComponents { get => (ColorComponentCollection)GetValue (ColorComponentsProperty); set => SetValue (ColorComponentsProperty, value); }

		public static DependencyProperty ColorComponentsConverterProperty;
		public IMultiValueConverter ColorComponentsConverter { get => (IMultiValueConverter)GetValue (ColorComponentsConverterProperty); set => SetValue (ColorComponentsConverterProperty, value); }

		Type[] _colorComponentsConverterTargetTypes;
		object[] _colorComponentsConverterObjects;

		/// <summary>
		/// When true, UpdateColor leaves synchronization on. The new Color is then converted back
		/// and every component is rewritten, the edited one included, which keeps alternative
		/// inputs such as two hue fields in step.
		/// </summary>
		bool _hasDependentComponents;
		public bool HasDependentComponents { get => _hasDependentComponents; set => _hasDependentComponents = value; }

		object _header;
		[Localizability (LocalizationCategory.Label)]
		public object Header { get => _header; set => _header = value; }

		internal void UpdateColor (ColorComponent component)
		{
			if (!_componentsSynchronizationEnabled || ColorComponentsConverter == null)
			{
				return;
			}
			if (!_hasDependentComponents)
			{
				_componentsSynchronizationEnabled = false;
			}
			Color = GetColor (component, null);
			if (!_hasDependentComponents)
			{
				_componentsSynchronizationEnabled = true;
			}
		}

		/// <summary>
		/// Builds the converter input from the components in collection order. When value is set it
		/// replaces the given component's value, so a candidate can be tried without changing the
		/// component. The component is passed as the converter parameter, and the converters in
		/// this folder use it to choose which group of inputs drives the result.
		/// </summary>
		internal Color GetColor (ColorComponent component, double? value)
		{
			object[] converterObjects = ColorComponentsConverterObjects;
			for (int ind = ColorComponents.Count - 1; ind >= 0; ind--)
			{
				ColorComponent curCompoent = ColorComponents[ind];
				double curValue;
				if (object.ReferenceEquals (curCompoent, component) && value.HasValue)
				{
					curValue = value.Value;
				}
				else
				{
					curValue = curCompoent.Value;
				}
				converterObjects[ind] = curValue;
			}
			return (Color)ColorComponentsConverter.Convert (
				converterObjects, typeof (Color), component, null);
		}

		/// <summary>
		/// Reuses one array across calls and reallocates it only when the component count changes.
		/// GetColor overwrites its contents on each call.
		/// </summary>
		object[] ColorComponentsConverterObjects
		{
			get
			{
				if (_colorComponentsConverterObjects == null || _colorComponentsConverterObjects.Length != ColorComponents.Count)
				{
					_colorComponentsConverterObjects = new object[ColorComponents.Count];
				}
				return _colorComponentsConverterObjects;
			}
		}

		/// <summary>
		/// Holds one typeof(double) per component for ConvertBack and is rebuilt when the count
		/// changes.
		/// </summary>
		Type[] ColorComponentsConverterTargetTypes
		{
			get
			{
				if (_colorComponentsConverterTargetTypes == null || _colorComponentsConverterTargetTypes.Length != ColorComponents.Count)
				{
					_colorComponentsConverterTargetTypes = new Type[ColorComponents.Count];
					for (int ind = ColorComponents.Count - 1; ind >= 0; ind--)
					{
						_colorComponentsConverterTargetTypes[ind] = typeof (double);
					}
				}
				return _colorComponentsConverterTargetTypes;
			}
		}

		static void OnColorChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColorComponentizer)d).UpdateComponents ();
		}

		static void OnColorComponentsDPChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ColorComponentizer thisControl = (ColorComponentizer)d;
			// Groups the collection's default view by Name. Init and the first refresh run only
			// for a non-empty collection, so an empty one keeps no parent.
			if (e.NewValue is ColorComponentCollection newColorComponents)
			{
				CollectionViewSource.GetDefaultView (newColorComponents).GroupDescriptions.Add (
					new PropertyGroupDescription ("Name"));
				if (newColorComponents.Count > 0)
				{
					newColorComponents.Init (thisControl);
					thisControl.UpdateComponents ();
				}
			}
		}

		static void OnColorComponentsConverterDPChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColorComponentizer)d).UpdateComponents ();
		}

		void UpdateComponents ()
		{
			if (!_componentsSynchronizationEnabled || ColorComponentsConverter == null ||
				ColorComponents == null || ColorComponents.Count == 0)
			{
				return;
			}
			_componentsSynchronizationEnabled = false;
			object[] values =
				ColorComponentsConverter.ConvertBack (
					Color, ColorComponentsConverterTargetTypes, null, null);
			for (int ind = ColorComponents.Count - 1; ind >= 0; ind--)
			{
				ColorComponents[ind].Value = Convert.ToDouble (values[ind]);
			}
			_componentsSynchronizationEnabled = true;
		}

	}
}
