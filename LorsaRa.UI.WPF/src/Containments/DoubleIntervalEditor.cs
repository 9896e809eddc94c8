/*
 * A ViewHost whose constructor sets its ContentTemplate from the application resource keyed by
 * ValueControl and "DefaultIntervalView".
 */
using System.Windows;
using LorsaRa.UI.WPF.MVVM;

namespace LorsaRa.UI.WPF.Containments
{
  public class DoubleIntervalEditor : ViewHost
  {
    public DoubleIntervalEditor()
    {
      this.ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(ValueControl), "DefaultIntervalView")) as DataTemplate;
    }
  }
}
