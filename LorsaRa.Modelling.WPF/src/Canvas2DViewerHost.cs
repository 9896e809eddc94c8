using System.Windows.Controls;

namespace LorsaRa.Modelling.WPF
{
  /// <summary>
  /// A canvas on which the 2D WPF views (<see cref="Views.D2.Mesh"/>) place their shapes.
  /// </summary>
  public class Canvas2DViewerHost : Canvas
  {
    public UIElementCollection UIElements => Children;
  }
}
