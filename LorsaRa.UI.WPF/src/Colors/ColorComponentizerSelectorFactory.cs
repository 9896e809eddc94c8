/*
 * Builds componentizer controls of a settable type for a color picker. When the factory has no
 * Header, it takes the created control's Header.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorComponentizerSelectorFactory : ColorPickerSelectorFactory<ColorComponentizer>
	{
		Type _type;

		public ColorComponentizerSelectorFactory () : base (null, ColorComponentizer.ColorProperty)
		{
		}

		public ColorComponentizerSelectorFactory (Type type) : base(null, ColorComponentizer.ColorProperty)
		{
			Type = type;
		}

		public Type Type
		{
			get => _type;
			set
			{
				// IsAssignableFrom returns false for null, so assigning null also throws.
				if (!typeof (ColorComponentizer).IsAssignableFrom (value))
				{
					throw new ArgumentException ("Type must be or derived from ColorComponentizer.", nameof (Type));
				}
				_type = value;
			}
		}

		public override Control Create ()
		{
			if (Type == null)
			{
				throw new InvalidOperationException ("Type cannot be null.");
			}
			// Needs a public parameterless constructor. The parameterless factory constructor
			// leaves Type null, so Create throws until Type is set.
			ColorComponentizer c = Activator.CreateInstance (Type) as ColorComponentizer;
			if (Header == null)
			{
				Header = c.Header;
			}
			return c;
		}
	}
}
