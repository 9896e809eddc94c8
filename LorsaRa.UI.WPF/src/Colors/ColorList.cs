/*
 * Offers a fixed palette of the named WPF colors as a list to pick from. The palette is built once
 * by reflection into a static cache, filtered to opaque and distinct colors, and ordered by HSL.
 * Each control then gets its own ObservableCollection holding those colors. Color shares
 * ColorPad's property and binds two-way by default.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorList : Control
	{
		public static DependencyProperty ColorProperty;
		public Color Color { get => (Color)GetValue (ColorProperty); set => SetValue (ColorProperty, value); }

		public static DependencyProperty ColorsProperty;
		public IList<Color> Colors { get => (IList<Color>)GetValue (ColorsProperty); set => SetValue (ColorsProperty, value); }

		/// <summary>
		/// Shared by all instances and filled on the first constructor call.
		/// </summary>
		static List<Color> _allColors;

		static ColorList ()
		{
			ColorProperty =
				ColorPad.ColorProperty.AddOwner (
					typeof (ColorList),
					new FrameworkPropertyMetadata (System.Windows.Media.Colors.White, FrameworkPropertyMetadataOptions.AffectsRender |
						FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
				);
			ColorsProperty =
				DependencyProperty.Register ("Colors", typeof (IList<Color>), typeof (ColorList),
					new FrameworkPropertyMetadata (null, FrameworkPropertyMetadataOptions.AffectsRender));

			DefaultStyleKeyProperty.OverrideMetadata (typeof (ColorList),
				new FrameworkPropertyMetadata (typeof (ColorList)));
		}

		public ColorList ()
		{
			if (_allColors == null)
			{
				_allColors = new List<Color> ();
				FillColors (_allColors);
			}
			var combined = new ObservableCollection<Color> ();
			// Each control gets its own collection, so the shared static list is never assigned to
			// Colors directly.
			combined.Add (_allColors);
			Colors = combined;
		}

		private static void FillColors (List<Color> colors)
		{
			// Reads every public static property of System.Windows.Media.Colors.
			foreach (PropertyInfo prop in typeof (System.Windows.Media.Colors)
				.GetProperties (BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty))
			{
				object obj = prop.GetValue (null, null);
				// Skips any color with alpha below 1, such as Transparent. It also skips any color
				// that AreClose finds equal to one already kept, so names that share a value
				// appear once.
				if (obj is Color color && !(color.ScA < 1.0f))
				{
					bool exists = false;
					foreach (Color processed in colors)
					{
						if (Color.AreClose (color, processed))
						{
							exists = true;
							break;
						}
					}
					if (!exists)
					{
						colors.Add (color);
					}
				}
			}
			if (colors.Count <= 1)
			{
				return;
			}
			ColorHSL keyHSLX = new ColorHSL (), keyHSLY = new ColorHSL ();
			// Negating the comparison sorts in descending order by hue, then saturation, then
			// lightness. Both ColorHSL objects are reused for every comparison by assigning
			// ColorScRGB.
			colors.Sort ((Color x, Color y) =>
			{
				keyHSLX.ColorScRGB = ColorConverter.ConvertToScRGB (x);
				keyHSLY.ColorScRGB = ColorConverter.ConvertToScRGB (y);
				int result = keyHSLX.H.CompareTo (keyHSLY.H);
				if (result == 0)
				{
					result = keyHSLX.S.CompareTo (keyHSLY.S);
				}
				if (result == 0)
				{
					result = keyHSLX.L.CompareTo (keyHSLY.L);
				}
				return -result;
			});
			// The sorted list is cut into consecutive runs of 11. Each run is sorted again,
			// descending by lightness then saturation, and written back in place. With 23 colors
			// the runs start at 0, 11 and 22, and the last one holds one color.
			int step = 11;
			for (int ind = 0; ind < colors.Count; ind += step)
			{
				var range = colors.Skip (ind).Take (step).ToList ();
				range.Sort ((Color x, Color y) =>
				{
					keyHSLX.ColorScRGB = ColorConverter.ConvertToScRGB (x);
					keyHSLY.ColorScRGB = ColorConverter.ConvertToScRGB (y);
					int result = keyHSLX.L.CompareTo (keyHSLY.L);
					if (result == 0)
					{
						result = keyHSLX.S.CompareTo (keyHSLY.S);
					}
					return -result;
				});
				for (int rangeInd = 0; rangeInd < range.Count; rangeInd++)
				{
					colors[ind + rangeInd] = range[rangeInd];
				}
			}
		}
	}
}
