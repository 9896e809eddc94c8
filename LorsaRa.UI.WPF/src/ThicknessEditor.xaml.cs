/*
 * Edits a Thickness held in DataContext through four text boxes, one per side. DataContext is
 * registered as two-way by default. After a side's binding transfers data, the editor reassigns
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LorsaRa.Common;

namespace LorsaRa.UI.WPF
{
  public partial class ThicknessEditor : UserControl
  {
    static ThicknessEditor()
    {
      FrameworkElement.DataContextProperty.AddOwner(typeof(ThicknessEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
    public ThicknessEditor()
    {
      InitializeComponent();

      // The side bindings are attached only on Loaded, after InitializeComponent has created the
      // four boxes.
      this.Loaded += OnLoaded;
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
      _top.SetValueBinding(TextBox.TextProperty, "Top");
      _left.SetValueBinding(TextBox.TextProperty, "Left");
      _right.SetValueBinding(TextBox.TextProperty, "Right");
      _bottom.SetValueBinding(TextBox.TextProperty, "Bottom");
    }

    /// <summary>
    /// Handles a binding data-transfer event from the side boxes.
    /// </summary>
    private void OnThicknessUpdated(object sender, System.Windows.Data.DataTransferEventArgs args)
    {
      // force the main data context to re-evaluate its thickness value
      this.DataContext = this.DataContext;
    }
  }
}
