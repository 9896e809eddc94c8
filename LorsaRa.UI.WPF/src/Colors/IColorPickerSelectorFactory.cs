/*
 * Contract for a factory that carries a header object, exposes a dependency property for the
 * color, and creates the selector control.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.Colors
{
    public interface IColorPickerSelectorFactory
    {
        object Header { get; set; }
        DependencyProperty ColorProperty { get; }

        Control Create();
    }
}
