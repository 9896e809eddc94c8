/*
 * Event handlers referenced from the generic resource dictionary's XAML adjust standard controls
 * when they load or receive input. They stretch Expander and TreeViewItem headers, make header
 * grids hit-testable with a transparent background, and open a button's ContextMenu on click. They
 * also point context-menu items' commands at the element held in the menu's Tag. No state is kept
 * between calls.
 */
using System;
using System.Diagnostics.Contracts;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorsaRa.UI.WPF
{
  /// <summary>
  /// GenericResourceDictionary.xaml 的交互逻辑
  /// </summary>
  public partial class GenericResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// A right-button press also selects the tab, so anything that click opens sees this tab as the
    /// selected one.
    /// </summary>
    private void OnTabItemMouseRightButtonDownSelectIt(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      TabItem tabItem = sender as TabItem;
      tabItem.IsSelected = true;
    }

    private void OnExpanderLoadedStretchItsHeader(object sender, RoutedEventArgs e)
    {
      // Uses the first ContentPresenter with a non-null Name that Helper.FindChild returns.
      // Stretching it lets the header content fill the row instead of sizing to its content.
      ContentPresenter header = Helper.FindChild(sender as DependencyObject, child => child is ContentPresenter && ((ContentPresenter)child).Name != null) as ContentPresenter;
      if (header != null)
      {
        header.HorizontalAlignment = HorizontalAlignment.Stretch;
      }
    }

    private void OnTreeViewItemLoadedStretchItsHeader(object sender, RoutedEventArgs e)
    {
      Grid content = Helper.FindDirectVisualChild<Grid>(sender as DependencyObject);
      if (content != null)
      {
        // A transparent brush, unlike a null background, takes part in hit testing, so clicks
        // anywhere in the header row reach the item.
        content.Background = Brushes.Transparent;
        // Removing the middle definition shifts the later ones down, so an element in column 1
        // gets what was the third column's width. The count check stops a second Loaded from
        // removing another column.
        if (content.ColumnDefinitions.Count == 3)
        {
          content.ColumnDefinitions.RemoveAt(1);
        }
      }
    }

    private void OnZoomableNavigationWindowSetZoom1(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      ((Slider)sender).Value = 1;
    }

    private void OnPropertiesTreeViewItemLoaded(object sender, EventArgs e)
    {
      UIElement item = sender as UIElement;
      ItemsPresenter content = Helper.FindChild<ItemsPresenter>(item);
      if (content != null)
      {
        // A shared-size scope lets SharedSizeGroup columns inside the child items line up with one
        // another.
        Grid.SetIsSharedSizeScope(content, true);
      }
      Grid header = Helper.FindChild<Grid>(item);
      if (header != null)
      {
        header.Background = Brushes.Transparent;
      }
    }

    /// <summary>
    /// Opens the attached ContextMenu on an ordinary click. A button without a ContextMenu does
    /// nothing.
    /// </summary>
    private void OnDropDownButtonClick(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button != null && button.ContextMenu != null)
      {
        button.ContextMenu.IsOpen = true;
      }
    }

    private void OnMenuItemLoaded(object sender, RoutedEventArgs e)
    {
      MenuItem item = sender as MenuItem;
      ContextMenu menu = item.FindParent<ContextMenu>();
      // Without a CommandTarget, a menu item's command is routed from the element with keyboard
      // focus. Here the ContextMenu's Tag supplies the element, or null when Tag is not an
      // IInputElement.
      item.CommandTarget = menu.Tag as IInputElement;
    }

    /// <summary>
    /// Same behaviour as OnDropDownButtonClick, kept as a separate handler for the report view's
    /// templates.
    /// </summary>
    private void OnReportViewDropDownButtonClick(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button != null && button.ContextMenu != null)
      {
        button.ContextMenu.IsOpen = true;
      }
    }

    /// <summary>
    /// Same behaviour as OnMenuItemLoaded, for report view menus.
    /// </summary>
    private void OnReportViewMenuItemLoaded(object sender, RoutedEventArgs e)
    {
      MenuItem item = sender as MenuItem;
      ContextMenu menu = item.FindParent<ContextMenu>();
      item.CommandTarget = menu.Tag as IInputElement;
    }
  }
}
