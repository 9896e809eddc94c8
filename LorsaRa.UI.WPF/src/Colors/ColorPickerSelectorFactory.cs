/*
 * Creates a control of type T through its parameterless constructor on each Create call, and
 * carries a pane header and T's colour property.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.Colors
{
	/// <summary>Creates a new T for each picker pane.</summary>
	public class ColorPickerSelectorFactory<T> : IColorPickerSelectorFactory where T : Control, new()
	{
		public ColorPickerSelectorFactory(object header, DependencyProperty colorProperty)
		{
			Header = header;
			ColorProperty = colorProperty;
		}

		public object Header { get; set; }

		/// <summary>
		/// Fixed at construction; only Header can be changed later.
		/// </summary>
		public DependencyProperty ColorProperty { get; }

		public virtual Control Create()
		{
			return new T();
		}
	}
}
