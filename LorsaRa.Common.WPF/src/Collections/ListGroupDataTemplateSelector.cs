namespace LorsaRa.Common.WPF.Collections
{
  #region Using Directives

  using System.Windows;
  using System.Windows.Controls;
  using LorsaRa.Common.Collections;

  #endregion

  /// <summary>
  /// Represents a data template selector for <see cref="IListGroup"/>s.
  /// </summary>
  public class ListGroupDataTemplateSelector : DataTemplateSelector
  {
    #region Fields

    /// <summary>
    /// Represents the key of the data template used for rendering list groups.
    /// </summary>
    public static readonly DataTemplateKey ListGroupDataTemplateKey = new DataTemplateKey(typeof(IListGroup));
    #endregion

    #region Methods & Properties

    #region Select()

    /// <summary>
    /// Selects the custom data template for the specified algorithm and object.
    /// </summary>
    /// <param name="item">The data object to format.</param>
    /// <param name="container">The container for which the template is being chosen.</param>
    /// <returns>
    /// A data template. This can be null if no matching template is found.
    /// </returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      FrameworkElement element = container as FrameworkElement;
      if (null == element)
      {
        // Needed because only a FrameworkElement can look up resources in its tree.
        throw new System.ArgumentException("Must be FrameworkElement.", "container");
      }

      if (item is IListGroup)
      {
        // FindResource throws if the key is missing from the resource scope; the result is null
        // only if the resource is not a DataTemplate.
        return element.FindResource(ListGroupDataTemplateKey) as DataTemplate;
      }

      return null;
    }
    #endregion
    #endregion
  }
}
