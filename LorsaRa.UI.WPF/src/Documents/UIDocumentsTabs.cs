/*
 * A TabControlEx subclass that takes its default style from a theme style keyed to its own type.
 * It exposes a Documents dependency property that holds a DocumentsViewModel, with no default
 * value and no change callback.
 */
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common.Documents;
using LorsaRa.UI.WPF.Containments;

namespace LorsaRa.UI.WPF.Documents
{
  public class UIDocumentsTabs : TabControlEx
  {
    #region Constructors

    static UIDocumentsTabs()
    {
      // Without this override, the control would keep the base type's default style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(UIDocumentsTabs), new FrameworkPropertyMetadata(typeof(UIDocumentsTabs)));
    }

    #endregion

    #region Public Properties

    #region Documents

    public static readonly DependencyProperty DocumentsProperty = DependencyProperty.Register("Documents", typeof(DocumentsViewModel), typeof(UIDocumentsTabs), new UIPropertyMetadata());
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public DocumentsViewModel Documents
    {
      get { return ((DocumentsViewModel)this.GetValue(UIDocumentsTabs.DocumentsProperty)); }
      set { this.SetValue(UIDocumentsTabs.DocumentsProperty, value); }
    }
    #endregion

    #endregion
  }
}
