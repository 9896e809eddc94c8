/*
 * Extends the WPF TreeView with a two-way bindable SelectedItem, an optional multi-selection mode
 * backed by the SelectedItems collection and the attached IsMultiSelected flag on containers, and
 * an optional mode that feeds the tree through an internal CollectionViewSource with filtering,
 * sorting and a generated hierarchical template. Selection set from code is pushed into item
 * containers by locating them through the ancestor chain returned by FindParents, expanding
 * ancestors as it goes. When a container does not exist yet, the search subscribes to
 * ItemContainerGenerator.StatusChanged and the work is retried in SetSelectedItems once containers
 * are generated. A DispatcherTimer may also page the ScrollViewer down so virtualized containers
 * get generated. Paired skip flags stop the SelectedItem property, the SelectedItems collection,
 * the base TreeView selection and the container flags from updating each other in loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Printing;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Common.Collections;

namespace LorsaRa.UI.WPF
{
  /// <summary>
  /// Implements IWeakEventListener because the constructor subscribes to SelectedItems through
  /// CollectionChangedEventManager, and those notifications arrive in ReceiveWeakEvent.
  /// </summary>
  public class TreeViewEx : TreeView, IWeakEventListener
  {
    /// <summary>
    /// Hides the read-only TreeView.SelectedItem with a writable data-item property. Coercion is
    /// used to select the matching container through SelectItem, and the changed callback mirrors
    /// the value into SelectedItems.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
      DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TreeViewEx),
      new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback(OnSelectedItemChanged),
        new CoerceValueCallback(CoerceSelectedItem))
      );

    public enum SelectionModes : byte
    {
      Single,
      Multiple
    };

    /// <summary>
    /// Changing the mode adds or removes the mouse-up handler that implements click-based
    /// multi-selection; see OnSelectionModeChanged.
    /// </summary>
    public static readonly DependencyProperty SelectionModeProperty =
      DependencyProperty.Register(nameof(SelectionMode), typeof(SelectionModes), typeof(TreeViewEx),
        new PropertyMetadata(SelectionModes.Single, new PropertyChangedCallback(OnSelectionModeChanged))
      );


    /// <summary>
    /// Defaults to true; when false, selection still expands ancestors but never calls
    /// BringIntoView.
    /// </summary>
    public static readonly DependencyProperty AutoBringSelectedItemIntoViewProperty =
      DependencyProperty.Register(nameof(AutoBringSelectedItemIntoView), typeof(bool), typeof(TreeViewEx),
        new UIPropertyMetadata(true)
        );

    /// <summary>
    /// No default value is given, so this is false until set; each change calls SetupSource, which
    /// binds or clears ItemsSource.
    /// </summary>
    public static readonly DependencyProperty UsesSourceProperty =
        DependencyProperty.Register(nameof(UsesSource), typeof(bool), typeof(TreeViewEx),
          new PropertyMetadata(new PropertyChangedCallback(OnUsesSourceChanged))
        );

    public static readonly DependencyProperty SourceItemTemplateProperty =
    DependencyProperty.Register(nameof(SourceItemTemplate), typeof(DataTemplate), typeof(TreeViewEx)
      );

    public static readonly DependencyProperty SourceItemTemplateSelectorProperty =
    DependencyProperty.Register(nameof(SourceItemTemplateSelector), typeof(DataTemplateSelector), typeof(TreeViewEx)
      );

    public static readonly DependencyProperty SourceItemsSourceProperty =
    DependencyProperty.Register(nameof(SourceItemsSource), typeof(IEnumerable), typeof(TreeViewEx)
      );

    /// <summary>
    /// Any change refreshes the view through RefreshSource, which also moves the selection to the
    /// nearest item that still passes the filter.
    /// </summary>
    public static readonly DependencyProperty SourceItemFilterProperty =
    DependencyProperty.Register(nameof(SourceItemFilter), typeof(Predicate<object>), typeof(TreeViewEx),
      new PropertyMetadata(new PropertyChangedCallback(OnSourceItemFilterChanged))
      );

    /// <summary>
    /// A change builds a plain Binding on the new path and hands it to
    /// SourceHierarchicalItemsBinding, whose setter rebuilds ItemTemplate.
    /// </summary>
    public static readonly DependencyProperty SourceHierarchicalItemsPathProperty =
    DependencyProperty.Register(nameof(SourceHierarchicalItemsPath), typeof(PropertyPath), typeof(TreeViewEx),
        new PropertyMetadata(new PropertyChangedCallback(OnSourceHierarchicalItemsPathChanged))
    );

    /// <summary>
    /// While true, SynchronizeSelectedItem does nothing, so container selection changes made by
    /// SelectItem or by a view refresh are not copied back into SelectedItem.
    /// </summary>
    private bool _skipSelectedItemSynchronization;
    /// <summary>
    /// Set while SynchronizeSelectedItem writes SelectedItem, so coercion does not try to select a
    /// container that is already selected.
    /// </summary>
    private bool _skipCoerceSelectedItem;
    /// <summary>
    /// Set while coercion selects containers, so the base SelectedItemChanged event is not raised
    /// for selection this class made itself.
    /// </summary>
    private bool _skipBaseOnSelectedItemChanged;

    /// <summary>
    /// Generators whose StatusChanged is subscribed while waiting for containers; held weakly and
    /// pruned in AddWatchedGenerator once their generator is collected.
    /// </summary>
    private List<WeakReference<ItemContainerGenerator>> _watchedGenerators;


    public TreeViewEx()
    {
      // SOURCE
      _source = new CollectionViewSource();
      // The internal view asks OnSourceItemFilter for every item, which defers to
      // SourceItemFilter.
      _source.Filter += OnSourceItemFilter;

      // SELECTION
      CollectionChangedEventManager.AddListener(_selectedItems, this);

      _watchedGenerators = new List<WeakReference<ItemContainerGenerator>>();
      // The root generator is watched from the start, so a selection bound before containers exist
      // is applied once they are generated.
      AddWatchedGenerator(ItemContainerGenerator);

      _expandedItems = new List<TreeViewItem>();
      _scrollDownTimer = new DispatcherTimer();
      // Each tick calls PageDown; OnScrollDownTimerTick stops the timer once the bottom is reached
      // or after about a thousand ticks.
      _scrollDownTimer.Interval = new TimeSpan(0, 0, 0, 0, 2); /* 2ms */
      _scrollDownTimer.Tick += OnScrollDownTimerTick;
    }

    /// <summary>
    /// Holds the data item, not the container; the base property is read with a cast to TreeView
    /// where needed.
    /// </summary>
    public object SelectedItem
    {
      get => GetValue(SelectedItemProperty);
      set => SetValue(SelectedItemProperty, value);
    }

    public bool AutoBringSelectedItemIntoView
    {
      get => (bool)GetValue(AutoBringSelectedItemIntoViewProperty);
      set => SetValue(AutoBringSelectedItemIntoViewProperty, value);
    }


    /// <summary>
    /// With canGenerateItems false, only containers that already exist are returned; nothing is
    /// expanded and no generator is watched.
    /// </summary>
    public TreeViewItem FindTreeViewItem(object item, bool canGenerateItems = true)
    {
      return FindTreeViewItem(this, item, GetParents(item), out _, canGenerateItems);
    }

    /// <summary>
    /// Also reports the deepest ancestor container that was reached, which callers pass to
    /// ScrollCloserToSelectedItem when the item itself is not generated.
    /// </summary>
    public TreeViewItem FindTreeViewItem(object item, out TreeViewItem lastFoundParent)
    {
      return FindTreeViewItem(this, item, GetParents(item), out lastFoundParent);
    }

    /// <summary>
    /// Returns an item that already is a TreeViewItem unchanged, otherwise asks parentControl's
    /// generator for the container directly. If that fails, it walks the parents list from its
    /// first entry, which is treated as the outermost ancestor, finding each one inside the
    /// previous and expanding it. The list is consumed (entries are removed), including by the
    /// recursive calls that share it. When a container is missing, a generator is watched and null
    /// is returned; StatusChanged later triggers a retry.
    /// </summary>
    protected TreeViewItem FindTreeViewItem(ItemsControl parentControl, object item, List<object> parents, out TreeViewItem lastFoundParent, bool generateItemsIfNeccessary = true)
    {
      lastFoundParent = null;
      if (parentControl == null ||
          item == null)
        return null;

      TreeViewItem tvi = item as TreeViewItem;
      if (tvi == null && parentControl.HasItems)
      {
        tvi = parentControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
        if (tvi != null)
          return tvi;

        if (!parents.IsNullOrEmpty())
        {
          ItemsControl searchControl = parentControl;
          TreeViewItem lastFoundTreeView = null;
          while (parents.Count > 0)
          {
            // Expanding each ancestor on the way is what causes its children's containers to be
            // generated.
            if (generateItemsIfNeccessary && searchControl is TreeViewItem)
              (searchControl as TreeViewItem).IsExpanded = true;

            object parent = parents.FirstOrDefault();
            // Popping the front keeps the list aligned with depth: after n iterations the first
            // entry is the ancestor expected at depth n + 1.
            parents.RemoveAt(0);

            // The remaining list is passed on, so if this ancestor is not a direct child the
            // recursive call keeps consuming entries to reach it.
            lastFoundTreeView = FindTreeViewItem(searchControl, parent, parents, out _, generateItemsIfNeccessary);
            if (lastFoundTreeView == null)
            {
              // A newly watched generator means its containers are still coming, so the walk stops
              // and waits; if it was already watched, the walk skips this ancestor and tries the
              // next one in the same control.
              if (AddWatchedGenerator(searchControl.ItemContainerGenerator))
                break;

              continue;
            }

            searchControl = lastFoundTreeView;

            if (lastFoundTreeView != null)
              lastFoundParent = lastFoundTreeView;
          }
          if (lastFoundTreeView != null)
          {
            // The parents list is empty here, so this call either finds the container directly or
            // expands searchControl and watches its generator.
            tvi = FindTreeViewItem(searchControl, item, parents, out TreeViewItem parentTVI, generateItemsIfNeccessary);

            if (parentTVI != null)
              lastFoundParent = parentTVI;

            return tvi;
          }
        }
        else if (generateItemsIfNeccessary)
        {
          // Only containers that were collapsed are recorded, so ClearExpandedItems collapses just
          // what this search opened.
          if (parentControl is TreeViewItem parentTVI)
          {
            if (!parentTVI.IsExpanded)
            {
              _expandedItems.Add(parentTVI);
              parentTVI.IsExpanded = true;
            }
          }

          AddWatchedGenerator(parentControl.ItemContainerGenerator);

          return null; // will be notified on StatusChanged
        }
      }
      return tvi;
    }

    /// <summary>
    /// Uses the generating search; on success it sets IsSelected under the synchronization guard,
    /// expands the ancestors in Single mode, then collapses temporary expansions and drops
    /// generator subscriptions. When the container is not found it returns null and the watched
    /// generator drives a later retry.
    /// </summary>
    protected TreeViewItem SelectItem(object item, bool select)
    {
      TreeViewItem tvi = FindTreeViewItem(item);
      if (tvi != null)
      {
        try
        {
          _skipSelectedItemSynchronization = true;

          tvi.IsSelected = select;

          if (select && SelectionMode == SelectionModes.Single)
            ExpandAndBringIntoView(tvi, AutoBringSelectedItemIntoView);

          ClearExpandedItems();
          ClearAllWatchedGenerators();
        }
        finally
        {
          _skipSelectedItemSynchronization = false;
        }
      }
      return tvi;
    }

    /// <summary>
    /// In Multiple mode the base SelectedItemChanged event is not raised at all and SelectedItem is
    /// not copied from the base; SelectedItems governs there.
    /// </summary>
    protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
    {
      if (SelectionMode == SelectionModes.Single)
      {
        SynchronizeSelectedItem();

        BaseOnSelectedItemChanged(e);
      }
    }

    /// <summary>
    /// Skipped while _skipSelectedItemChanged is set, which code does when it writes SelectedItem
    /// as a result of editing SelectedItems. In Single mode SelectedItems becomes exactly the new
    /// item, or empty for null; in Multiple mode a new item is appended if absent and null clears
    /// the collection.
    /// </summary>
    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TreeViewEx tvEx = d as TreeViewEx;
      if (tvEx == null ||
          tvEx._skipSelectedItemChanged)
        return;

      object newItem = tvEx.SelectedItem;
      if (tvEx.SelectionMode == SelectionModes.Single)
      {
        // Suppresses OnSelectedItemsChanged so this rewrite of the collection does not touch
        // container flags or write SelectedItem back.
        tvEx._skipSelectedItemsChanged = true;

        tvEx.SelectedItems.Clear();
        if (newItem != null)
          tvEx.SelectedItems.Add(newItem);

        tvEx._skipSelectedItemsChanged = false;
        // Lets the next generator-driven retry in OnItemContainerGeneratorStatusChanged expand and
        // scroll to the new item.
        tvEx._canBringIntoView = true;
      }
      else
      {
        if (newItem != null)
        {
          if (!tvEx.SelectedItems.Contains(newItem))
          {
            tvEx.SelectedItems.Add(newItem);
          }
        }
        else if (tvEx.SelectedItems.Count > 0)
          tvEx.SelectedItems.Clear();
      }
    }

    /// <summary>
    /// Used to push the value into the containers: null deselects whatever the base TreeView has
    /// selected, anything else is selected through SelectItem. The value is returned unchanged even
    /// when no container was found. Before the control is loaded nothing is touched, and the root
    /// generator watcher applies the selection later.
    /// </summary>
    private static object CoerceSelectedItem(DependencyObject d, object item)
    {
      TreeViewEx tvEx = d as TreeViewEx;
      if (!tvEx._skipCoerceSelectedItem)
      {
        if (!tvEx.IsLoaded)
          return item;

        try
        {
          tvEx._skipBaseOnSelectedItemChanged = true;

          if (item == null)
          {
            // The cast reads the base property, which holds the currently selected data item, not
            // the hiding SelectedItem.
            item = ((TreeView)tvEx).SelectedItem;
            if (item != null)
              tvEx.SelectItem(item, false);
            item = null;
          }
          else
            tvEx.SelectItem(item, true);
        }
        finally
        {
          tvEx._skipBaseOnSelectedItemChanged = false;
        }
      }

      return item;
    }

    /// <summary>
    /// Copies the base TreeView's selection into SelectedItem with coercion skipped, because the
    /// container is already selected.
    /// </summary>
    private void SynchronizeSelectedItem()
    {
      if (_skipSelectedItemSynchronization)
        return;

      try
      {
        _skipCoerceSelectedItem = true;
        SelectedItem = base.SelectedItem;
      }
      finally
      {
        _skipCoerceSelectedItem = false;
      }
    }

    /// <summary>
    /// Only reacts once a generator reports ContainersGenerated. It reapplies the current selection
    /// without first clearing every container's flag; _canBringIntoView decides whether that retry
    /// may generate, expand and scroll. With nothing selected, it stops any scrolling and drops
    /// temporary expansions and subscriptions.
    /// </summary>
    private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
    {
      if ((sender as ItemContainerGenerator).Status != GeneratorStatus.ContainersGenerated)
        return;

      if (SelectedItem != null || SelectedItems.Count > 0)
      {
        SetSelectedItems(false, _canBringIntoView);
        return;
      }
      StopScrollDownTimer();
    }

    private void BaseOnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
    {
      if (_skipBaseOnSelectedItemChanged)
        return;

      base.OnSelectedItemChanged(e);
    }

    public SelectionModes SelectionMode
    {
      get => (SelectionModes)GetValue(SelectionModeProperty);
      set => SetValue(SelectionModeProperty, value);
    }

    /// <summary>
    /// Data items selected in Multiple mode; in Single mode it holds at most the SelectedItem.
    /// </summary>
    private ObservableCollectionEx<object> _selectedItems = new ObservableCollectionEx<object>();

    public ObservableCollectionEx<object> SelectedItems => _selectedItems;

    private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      TreeViewEx tvEx = d as TreeViewEx;
      if (tvEx == null)
        return;

      SelectionModes selectionMode = (SelectionModes)args.NewValue;
      switch (selectionMode)
      {
        case SelectionModes.Single:
          // A new delegate to the same static method compares equal, so this removes the handler
          // added for Multiple mode.
          tvEx.RemoveHandler(
            UIElement.MouseUpEvent,
            new MouseButtonEventHandler(OnItemClicked));
          object selectedItem = tvEx.SelectedItem;
          // Passes a predicate matching every item other than the current SelectedItem to the
          // collection's Remove overload.
          tvEx.SelectedItems.Remove(new Predicate<object>(o => o != selectedItem));
          break;

        case SelectionModes.Multiple:
          // The final argument registers for handledEventsToo, so the handler also sees mouse-up
          // events already marked handled by the time they bubble here.
          tvEx.AddHandler(
            UIElement.MouseUpEvent,
            new MouseButtonEventHandler(OnItemClicked),
            true);
          break;
      }
    }

    /// <summary>
    /// Ignores clicks inside a ButtonBase within the item, and clicks whose nearest TreeViewEx is
    /// not this one, such as a nested tree. Left click: Ctrl toggles the item, Shift selects a
    /// sibling range, Ctrl+Shift together does nothing, and a plain click makes it the only
    /// selected item. Right click without modifiers keeps an existing multi-selection if the item
    /// is part of it.
    /// </summary>
    private static void OnItemClicked(object sender, MouseButtonEventArgs e)
    {
      if (e.Handled)
        return;

      DependencyObject originalSource = e.OriginalSource as DependencyObject;
      if (originalSource == null)
        return;
      if (originalSource.FindParent<ButtonBase>() != null)
        return;

      TreeViewItem tvItem = (FindParentItem(originalSource) as TreeViewItem);
      if (tvItem == null)
        return;

      TreeViewEx tvEx = (TreeViewEx)sender;
      if (tvItem.FindParent<TreeViewEx>() != tvEx)
        return;

      switch (e.ChangedButton)
      {
        case MouseButton.Left:
          if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
            break;

          if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
          {
            MakeToggleSelection(tvEx, tvItem);
          }
          else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift &&
              tvEx.SelectedItems.Count > 0)
          {
            // The last entry of SelectedItems is the range anchor; this search may expand
            // containers to reach it.
            TreeViewItem firstTVI = tvEx.FindTreeViewItem(tvEx.SelectedItems.Last());
            if (firstTVI == null)
              break;

            ItemsControl firstItemsControl = FindParentItem(firstTVI);
            ItemsControl thisItemsControl = FindParentItem(tvItem);
            // Ranges only work between items with the same parent ItemsControl; across different
            // parents Shift-click selects nothing.
            if (firstItemsControl != null && firstItemsControl == thisItemsControl)
            {
              ItemCollection items = firstItemsControl.Items;
              int index = items.IndexOf(firstTVI.DataContext);
              int thisIndex = items.IndexOf(tvItem.DataContext);
              if (index < 0 || thisIndex < 0)
                break;

              // Example: anchor at index 5, clicked item at index 2; after the swap the loop adds
              // items 2 through 5 that are not already in SelectedItems.
              if (index > thisIndex)
                LorsaRa.Common.Helper.Swap(ref index, ref thisIndex);

              for (int i = index; i <= thisIndex; i++)
                tvEx.SelectedItems.AddNotContained(items[i]);
            }
          }
          else
          {
            // first make everything unselected:
            MakeSingleSelection(tvEx, tvItem);
          }
          break;
        case MouseButton.Right:
          if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
          {
            if (GetIsMultiSelected(tvItem))
              return;

            MakeSingleSelection(tvEx, tvItem);
          }
          break;
      }

    }

    /// <summary>
    /// Mirrors a container's flag into SelectedItems by adding or removing its DataContext, unless
    /// the flag was changed by code that is already editing the collection. The resulting
    /// collection notification is what updates SelectedItem.
    /// </summary>
    private static void OnIsMultiSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      TreeViewItem treeViewItem = (TreeViewItem)sender;
      {
        TreeViewEx treeViewEx = treeViewItem.FindParent<TreeViewEx>();
        if (treeViewEx == null ||
            treeViewEx._skipSelectedItemsChanged)
          return;

        treeViewEx._skipSelectedItemChanged = true;

        ObservableCollection<Object> selected = treeViewEx.SelectedItems;
        if (selected != null)
        {
          if (GetIsMultiSelected(treeViewItem))
            selected.Add(treeViewItem.DataContext);
          else
            selected.Remove(treeViewItem.DataContext);
        }

        treeViewEx._skipSelectedItemChanged = false;
      }
    }

    /// <summary>
    /// Returns the ancestors of a data item, outermost first. The search removes entries from the
    /// returned list, so each call should hand out a fresh list. When unset, only containers
    /// reachable directly are found, and ClearExpandedItems forgets temporary expansions without
    /// collapsing them.
    /// </summary>
    public Func<object, List<object>> FindParents
    {
      get => (Func<object, List<object>>)GetValue(FindParentsProperty);
      set => SetValue(FindParentsProperty, value);
    }

    public static readonly DependencyProperty FindParentsProperty =
          DependencyProperty.Register(nameof(FindParents), typeof(Func<object, List<object>>), typeof(TreeViewEx),
            new PropertyMetadata(null, new PropertyChangedCallback(OnFindParentsChanged))
          );

    public static bool GetIsMultiSelected(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsMultiSelectedProperty);
    }

    public static void SetIsMultiSelected(DependencyObject obj, bool value)
    {
      obj.SetValue(IsMultiSelectedProperty, value);
    }

    /// <summary>
    /// Per-container selection flag for Multiple mode; changing it on a container inside this tree
    /// updates SelectedItems through OnIsMultiSelectedChanged.
    /// </summary>
    public static readonly DependencyProperty IsMultiSelectedProperty =
          DependencyProperty.RegisterAttached("IsMultiSelected", typeof(bool), typeof(TreeViewEx),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsMultiSelectedChanged))
          );

    /// <summary>
    /// Yields the data items of generated containers in depth-first pre-order; indices with no
    /// container are skipped together with their subtree.
    /// </summary>
    private static IEnumerable<object> GetAllItems(ItemsControl control)
    {
      for (int i = 0; i < control.Items.Count; i++)
      {
        System.Windows.Controls.TreeViewItem item = (TreeViewItem)control.ItemContainerGenerator.ContainerFromIndex(i);
        if (item != null)
        {
          yield return item.DataContext;

          foreach (System.Windows.Controls.TreeViewItem child in GetAllTreeViewItems(item))
            yield return child.DataContext;
        }
      }
    }

    /// <summary>
    /// Depth-first pre-order over containers that exist; virtualized or never-generated items and
    /// their descendants are not visited.
    /// </summary>
    private static IEnumerable<TreeViewItem> GetAllTreeViewItems(ItemsControl control)
    {
      for (int i = 0; i < control.Items.Count; i++)
      {
        System.Windows.Controls.TreeViewItem item = (TreeViewItem)control.ItemContainerGenerator.ContainerFromIndex(i);
        if (item != null)
        {
          yield return item;

          foreach (System.Windows.Controls.TreeViewItem child in GetAllTreeViewItems(item))
            yield return child;
        }
      }
    }

    /// <summary>
    /// Like GetAllTreeViewItems but only descends into expanded items, giving the items the user
    /// can reach by scrolling.
    /// </summary>
    private static IEnumerable<TreeViewItem> GetExpandedTreeViewItems(ItemsControl control)
    {
      for (int i = 0; i < control.Items.Count; i++)
      {
        System.Windows.Controls.TreeViewItem item = (TreeViewItem)control.ItemContainerGenerator.ContainerFromIndex(i);
        if (item != null)
        {
          yield return item;

          if (item.IsExpanded)
            foreach (System.Windows.Controls.TreeViewItem child in GetExpandedTreeViewItems(item))
              yield return child;
        }
      }
    }

    /// <summary>
    /// Makes item the only selected one. With nothing selected it just sets the flag, and the flag
    /// handler adds the item. With one selected it replaces that entry in place, sets the new flag
    /// and SelectedItem directly, and clears the old container's flag if it exists. With several it
    /// clears every other flag, empties the collection, and sets the clicked flag last so the
    /// handler adds it back.
    /// </summary>
    private static void MakeSingleSelection(TreeViewEx tree, TreeViewItem item)
    {
      if (tree.SelectedItems.Count == 0)
      {
        SetIsMultiSelected(item, true);
        return;
      }
      else if (tree.SelectedItems.Count == 1)
      {
        object firstItem = tree.SelectedItems[0];

        // Keeps OnSelectedItemsChanged and OnIsMultiSelectedChanged out of this in-place
        // replacement, so flags and SelectedItem are set explicitly below.
        tree._skipSelectedItemsChanged = true;

        if (tree.SelectedItems[0] != item.DataContext)
        {
          tree.SelectedItems[0] = item.DataContext;
          SetIsMultiSelected(item, true);

          tree._skipSelectedItemChanged = true;
          tree.SelectedItem = item.DataContext;
          tree._skipSelectedItemChanged = false;

          // Searches without generating, so an old item whose container does not exist is simply
          // left alone.
          item = tree.FindTreeViewItem(tree, firstItem, tree.GetParents(firstItem), out _, false);
          if (item != null)
            SetIsMultiSelected(item, false);
        }

        tree._skipSelectedItemsChanged = false;
        return;
      }

      // Copied first because clearing a container's flag removes its item from SelectedItems while
      // the loop runs.
      object[] items = tree.SelectedItems.ToArray();
      foreach (object itm in items)
      {
        {
          TreeViewItem tvi = tree.FindTreeViewItem(tree, itm, tree.GetParents(itm), out _, false);
          if (item != tvi && tvi != null)
            SetIsMultiSelected(tvi, false);
        }
      }

      if (tree.SelectedItems.Count != 0)
      {
        tree.SelectedItems.Clear();
      }

      SetIsMultiSelected(item, true);
    }

    /// <summary>
    /// Flipping the flag is enough: OnIsMultiSelectedChanged adds or removes the item in
    /// SelectedItems.
    /// </summary>
    private static void MakeToggleSelection(TreeView tree, TreeViewItem item)
    {
      SetIsMultiSelected(item, !GetIsMultiSelected(item));
    }

    /// <summary>
    /// Walks backwards so dead entries can be removed without shifting the indices still to be
    /// visited. Returns false, without subscribing again, when the generator is already watched;
    /// callers read that as already waiting for it.
    /// </summary>
    private bool AddWatchedGenerator(ItemContainerGenerator newGenerator)
    {
      // Cleanups
      for (int i = _watchedGenerators.Count - 1; i >= 0; i--)
      {
        if (!_watchedGenerators[i].TryGetTarget(out ItemContainerGenerator watchedGenerator))
        {
          _watchedGenerators.RemoveAt(i);
          continue;
        }
        if (watchedGenerator == newGenerator)
          return false;
      }

      WeakEventManager<ItemContainerGenerator, EventArgs>.AddHandler(
        newGenerator, nameof(ItemContainerGenerator.StatusChanged), OnItemContainerGeneratorStatusChanged);
      _watchedGenerators.Add(new WeakReference<ItemContainerGenerator>(newGenerator));
      return true;
    }

    /// <summary>
    /// Prunes dead entries in the same way and unsubscribes only when the generator was found in
    /// the list.
    /// </summary>
    private void RemoveWatchedGenerator(ItemContainerGenerator generator)
    {
      int index = -1;
      for (int i = _watchedGenerators.Count - 1; i >= 0; i--)
      {
        if (!_watchedGenerators[i].TryGetTarget(out ItemContainerGenerator watchedGenerator))
        {
          _watchedGenerators.RemoveAt(i);
          continue;
        }
        if (watchedGenerator == generator)
          index = i;
      }
      if (index >= 0)
      {
        WeakEventManager<ItemContainerGenerator, EventArgs>.RemoveHandler(
          generator, nameof(ItemContainerGenerator.StatusChanged), OnItemContainerGeneratorStatusChanged);
        generator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
        _watchedGenerators.RemoveAt(index);
      }
    }

    /// <summary>
    /// Under virtualization, subscriptions are kept, so containers realized later by scrolling
    /// still get the selection reapplied.
    /// </summary>
    private void ClearAllWatchedGenerators()
    {
      if (VirtualizingPanel.GetIsVirtualizing(this))
        return;

      foreach (WeakReference<ItemContainerGenerator> wr in _watchedGenerators)
      {
        if (wr.TryGetTarget(out ItemContainerGenerator itemContainerGenerator))
          WeakEventManager<ItemContainerGenerator, EventArgs>.RemoveHandler(
            itemContainerGenerator, nameof(ItemContainerGenerator.StatusChanged), OnItemContainerGeneratorStatusChanged);
      }

      _watchedGenerators.Clear();
    }

    /// <summary>
    /// Applies SelectedItem or SelectedItems to the containers. It waits, by watching the root
    /// generator, until the root containers exist. The container flags are written with
    /// _skipSelectedItemsChanged set so they do not feed back into the collection. canBringIntoView
    /// also decides whether the searches may expand items and generate containers.
    /// </summary>
    private void SetSelectedItems(bool unselectAll = true, bool canBringIntoView = true)
    {
      if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
      {
        AddWatchedGenerator(ItemContainerGenerator);
        return;
      }

      _skipSelectedItemsChanged = true;

      if (unselectAll)
        foreach (TreeViewItem tvItem in GetAllTreeViewItems(this))
          SetIsMultiSelected(tvItem, false);

      switch (SelectionMode)
      {
        case SelectionModes.Single:
          if (SelectedItem != null)
          {
            // The second argument is canGenerateItems, so a retry that may not bring the item into
            // view also does not expand anything to find it.
            TreeViewItem tvi = FindTreeViewItem(SelectedItem, canBringIntoView);
            if (tvi != null)
            {
              ClearExpandedItems();
              ClearAllWatchedGenerators();

              ExpandAndBringIntoView(tvi, AutoBringSelectedItemIntoView && canBringIntoView);
              tvi.IsSelected = true;
            }
          }
          else
            StopScrollDownTimer();
          break;

        case SelectionModes.Multiple:
          if (SelectedItems.Count > 0)
          {
            TreeViewItem[] tvItems = SelectedItems
              .Select(i => FindTreeViewItem(i, canBringIntoView)).NonNull().ToArray();
            if (!tvItems.IsNullOrEmpty())
            {
              // All items were found, so no more waiting is needed; otherwise the remaining
              // subscriptions stay and later retries no longer expand or scroll.
              if (tvItems.Length == SelectedItems.Count)
              {
                ClearExpandedItems();
                ClearAllWatchedGenerators();

                StopScrollDownTimer();
              }
              else
              {
                _canBringIntoView = false; // after timer
                StopScrollDownTimer();
              }

              foreach (TreeViewItem tvItem in tvItems)
              {
                SetIsMultiSelected(tvItem, true);
                if (canBringIntoView)
                  Expand(tvItem);
              }
              if (canBringIntoView)
                ExpandAndBringIntoView(tvItems.Last(), AutoBringSelectedItemIntoView);
            }
            else
            {
              // None were found; for each item, the deepest ancestor that was reached is scrolled
              // to so its descendants start being generated.
              if (canBringIntoView)
                foreach (object o in SelectedItems)
                {
                  FindTreeViewItem(o, out TreeViewItem lastFound);
                  if (lastFound != null)
                    ScrollCloserToSelectedItem(lastFound);
                }
            }
          }
          else
            StopScrollDownTimer();
          break;

        default:
          break;
      }

      _skipSelectedItemsChanged = false;
    }

    private List<object> GetParents(object item)
    {
      // Returns null when FindParents is unset.
      return FindParents?.Invoke(item);
    }

    /// <summary>
    /// Only acts in Multiple mode. Removed items lose their flag where the container exists; added
    /// items are searched for with generation, get the flag, and the last one is expanded into
    /// view. Missing ones start a scroll toward their deepest found ancestor. A Reset clears every
    /// existing flag and reapplies the whole collection. SelectedItem then becomes the last entry;
    /// for example, after [a, b, c] it is c, and it is null when empty.
    /// </summary>
    private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_skipSelectedItemsChanged)
        return;

      // Marks this as a fresh selection, so generator-driven retries may expand and scroll to it.
      _canBringIntoView = true;
      _skipSelectedItemsChanged = true;

      if (SelectionMode == SelectionModes.Multiple)
      {
        if (e.Action != NotifyCollectionChangedAction.Reset)
        {
          if (e.OldItems != null)
            foreach (object oldItem in e.OldItems)
            {
              // Removal never generates containers: an item whose container does not exist has no
              // flag to clear.
              TreeViewItem tvi = FindTreeViewItem(this, oldItem, GetParents(oldItem), out _, false);
              if (tvi != null)
                SetIsMultiSelected(tvi, false);
            }
          if (!e.NewItems.IsNullOrEmpty())
          {
            for (int i = 0; i < e.NewItems.Count; i++)
            {
              object item = e.NewItems[i];
              TreeViewItem tvi = FindTreeViewItem(item, out TreeViewItem lastFound);
              if (tvi != null)
              {
                StopScrollDownTimer();
                ClearExpandedItems();
                ClearAllWatchedGenerators();

                SetIsMultiSelected(tvi, true);
                if (i == e.NewItems.Count - 1)
                  ExpandAndBringIntoView(tvi, AutoBringSelectedItemIntoView);
              }
              else
                ScrollCloserToSelectedItem(lastFound);
            }
          }
          else
          {
            StopScrollDownTimer();
          }
        }
        else
        {
          foreach (TreeViewItem tvi in GetAllTreeViewItems(this))
            SetIsMultiSelected(tvi, false);

          if (SelectedItems.Count > 0)
          {
            foreach (object o in SelectedItems)
            {
              TreeViewItem tvi = FindTreeViewItem(o, out TreeViewItem lastFound);
              if (tvi != null)
              {
                StopScrollDownTimer();
                SetIsMultiSelected(tvi, true);
                ClearExpandedItems();
                ClearAllWatchedGenerators();
              }
              else
                ScrollCloserToSelectedItem(lastFound);
            }
          }
          else
            StopScrollDownTimer();
        }

        // Writes SelectedItem without running its callback, which would otherwise add the item to
        // SelectedItems again.
        _skipSelectedItemChanged = true;
        if (SelectedItems.Count > 0)
          SelectedItem = SelectedItems[SelectedItems.Count - 1];
        else
          SelectedItem = null;
        _skipSelectedItemChanged = false;
      }

      _skipSelectedItemsChanged = false;
    }

    /// <summary>
    /// Resets the scroll state and also collapses temporary expansions and drops generator
    /// subscriptions.
    /// </summary>
    private void StopScrollDownTimer(bool collapseExpandedItems = true)
    {
      _lastFound = null;
      _scrollDownTimer.Stop();
      _scrollDownTimerCounter = 0;
      ClearExpandedItems();
      ClearAllWatchedGenerators();
    }

    /// <summary>
    /// Takes the deepest ancestor container found for an item that is not generated yet. It expands
    /// that ancestor, brings it into view, and restarts the page-down timer so containers further
    /// down get generated. It does nothing for the same ancestor as last time, or when the previous
    /// ancestor appears among Parents() of this one.
    /// </summary>
    private void ScrollCloserToSelectedItem(TreeViewItem lastFound)
    {
      if (lastFound == null)
        return;

      if (_lastFound == lastFound)
        return;

      if (_lastFound != null && lastFound.Parents().OfType<TreeViewItem>().Contains(_lastFound))
        return;

      _lastFound = lastFound;
      lastFound.IsExpanded = true;
      lastFound.BringIntoView();

      // Stopping first restarts the full interval and resets the tick count for the new target.
      _scrollDownTimer.Stop();
      _scrollDownTimer.Start();
      _scrollDownTimerCounter = 0;
    }

    /// <summary>
    /// Moves keyboard selection to treeViewItem: in Multiple mode, Shift toggles its flag and
    /// anything else makes it the only selected item. It then focuses it and marks the key handled
    /// so the base TreeView does not navigate as well.
    /// </summary>
    private void EnsureSelectedItem(TreeViewItem treeViewItem, KeyEventArgs e)
    {
      if (treeViewItem == null)
        return;

      if (SelectionMode == SelectionModes.Multiple)
      {
        if (IsShiftDown(e.KeyboardDevice))
          MakeToggleSelection(this, treeViewItem);
        else
          MakeSingleSelection(this, treeViewItem);
      }

      if (treeViewItem.Focusable)
        treeViewItem.Focus();

      e.Handled = true;
    }

    /// <summary>
    /// Finds the visually adjacent container for offset -1 (up) or +1 (down). Up from a first child
    /// gives its parent; otherwise it gives the previous sibling, or that sibling's last child when
    /// the sibling is expanded. Down from an expanded item gives its first child, and from a last
    /// child it climbs to the next sibling of the nearest ancestor that has one.
    /// </summary>
    private TreeViewItem FindTreeViewItem(TreeViewItem treeViewItem, int offset)
    {
      ItemsControl parentControl = FindParentItem(treeViewItem);
      if (parentControl == null)
        return null;

      int index = parentControl.Items.IndexOf(treeViewItem.DataContext);
      if (index < 0)
        return null;

      if (offset < 0)
      {
        if (index == 0)
          return parentControl as TreeViewItem;
      }
      else
      {
        if (treeViewItem.IsExpanded && !treeViewItem.Items.IsNullOrEmpty())
          return FindTreeViewItem(treeViewItem, treeViewItem.Items[0], GetParents(treeViewItem.Items[0]), out _);
        else if (index == (parentControl.Items.Count - 1))
        {
          IList childsItemsSource = treeViewItem.ItemsSource as IList;
          if (treeViewItem.IsExpanded && !childsItemsSource.IsNullOrEmpty())
            treeViewItem = FindTreeViewItem(childsItemsSource[0]);
          else
          {
            // Example: moving down from C, the last child of B, where B is the last child of root
            // item A followed by D: TrySelectNext(B) finds nothing, and TrySelectNext(A) returns
            // D. The loop ends at the TreeView, for which FindParentItem returns null.
            for (ItemsControl itemsControl = FindParentItem(treeViewItem); itemsControl != null; itemsControl = FindParentItem(itemsControl))
            {
              TreeViewItem nextItem = TrySelectNext(itemsControl);
              if (nextItem != null)
                return nextItem;
            }
            return null;
          }
        }
      }

      treeViewItem = FindTreeViewItem(parentControl, parentControl.Items[index + offset],
        GetParents(parentControl.Items[index + offset]), out _);
      if (offset < 0 && treeViewItem != null && treeViewItem.IsExpanded && !treeViewItem.Items.IsNullOrEmpty())
        treeViewItem = FindTreeViewItem(treeViewItem, treeViewItem.Items[treeViewItem.Items.Count - 1],
          GetParents(treeViewItem.Items[treeViewItem.Items.Count - 1]), out _);

      return treeViewItem;
    }

    /// <summary>
    /// Looks up the next sibling in the parent's ItemsSource; it needs that source to be an IList,
    /// otherwise it returns null.
    /// </summary>
    private TreeViewItem TrySelectNext(ItemsControl treeViewItem)
    {
      var parentControl = FindParentItem(treeViewItem);
      var parentItemsSource = parentControl?.ItemsSource as IList;
      if (parentItemsSource == null)
        return null;

      int index = parentItemsSource.IndexOf(treeViewItem.DataContext);
      if (parentItemsSource.Count > index + 1)
      {
        object item = parentItemsSource[index + 1];
        return FindTreeViewItem(item);
      }
      return null;
    }

    /// <summary>
    /// Custom navigation only runs in Multiple mode for keys raised on a TreeViewItem: Up and Down
    /// move or extend the selection, Right expands, Left collapses or moves to the parent, and
    /// Ctrl+A flags every generated item reachable through expanded parents. The base handler still
    /// runs afterwards in every case.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      TreeViewItem tvi = e.OriginalSource as TreeViewItem;
      if (SelectionMode == SelectionModes.Multiple && tvi != null)
      {
        if (e.Key == Key.Down || e.Key == Key.Up)
        {
          TreeViewItem nextTVI = FindTreeViewItem(tvi, e.Key == Key.Up ? -1 : 1);
          if (nextTVI != null)
          {
            // Shift onto an item that is already flagged shrinks the range: the current item's
            // flag is cleared and focus moves on without flagging the target again.
            if (GetIsMultiSelected(nextTVI) && IsShiftDown(e.KeyboardDevice))
            {
              MakeToggleSelection(this, tvi);
              nextTVI = FindTreeViewItem(tvi, e.Key == Key.Up ? -1 : 1);
              if (nextTVI != null)
              {
                nextTVI.IsSelected = true;
                nextTVI.Focus();
              }
              e.Handled = true;
            }
            else
              EnsureSelectedItem(nextTVI, e);
          }
        }
        else if (e.Key == Key.Right)
        {
          tvi.IsExpanded = true;
          e.Handled = true;
        }
        else if (e.Key == Key.Left)
        {
          // An item with children that is open is closed first; otherwise focus and selection go
          // to its parent, which is also collapsed.
          if (tvi.IsExpanded && !tvi.ItemsSource.IsNullOrEmpty())
            tvi.IsExpanded = false;
          else
          {
            var tviParent = FindParentItem(tvi) as TreeViewItem;
            if (tviParent != null)
              tviParent.IsExpanded = false;
            EnsureSelectedItem(tviParent, e);
          }
          e.Handled = true;
        }
        else if (e.Key == Key.A && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
        {
          foreach (TreeViewItem item in GetExpandedTreeViewItems(this).OfType<TreeViewItem>())
          {
            item.IsSelected = true;
            SetIsMultiSelected(item, true);
          }

          e.Handled = true;
        }
      }

      base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Always clears _canBringIntoView. It collapses containers this class expanded while
    /// searching, except those that are ancestors of a currently selected container, and only when
    /// FindParents is set. The recorded list is then forgotten in every case.
    /// </summary>
    private void ClearExpandedItems(bool collapseExpandedItems = true)
    {
      _canBringIntoView = false;

      if (_expandedItems.Count == 0)
        return;

      if (collapseExpandedItems && FindParents != null)
      {
        HashSet<TreeViewItem> dontCollapseTVIs = new HashSet<TreeViewItem>();
        foreach (object o in SelectedItems)
        {
          TreeViewItem tvi = FindTreeViewItem(o, false);
          if (tvi != null)
            dontCollapseTVIs.Add(tvi.Parents().OfType<TreeViewItem>());
        }

        // Iterates a copy, so collapsing items cannot disturb the list being walked.
        foreach (TreeViewItem tvi in _expandedItems.ToArray())
        {
          if (!dontCollapseTVIs.Contains(tvi))
            tvi.IsExpanded = false;
        }
      }
      _expandedItems.Clear();
    }

    private void ExpandAndBringIntoView(TreeViewItem item, bool bringIntoView)
    {
      Expand(item);
      if (bringIntoView)
        item.BringIntoView();
    }

    /// <summary>
    /// Expands only the ancestors, not the item itself; the walk stops at the root because the
    /// TreeView is not a TreeViewItem.
    /// </summary>
    private void Expand(TreeViewItem item)
    {
      // maby we need to expand all parents as well
      TreeViewItem parentItem = FindParentItem(item) as TreeViewItem;
      while (parentItem != null)
      {
        parentItem.IsExpanded = true;
        parentItem = FindParentItem(parentItem) as TreeViewItem;
      }
    }

    /// <summary>
    /// The counter caps automatic scrolling. When a page-down no longer moves the offset, the
    /// counter jumps to 1000: the next tick still passes the check (1000 &gt; 1000 is false) and
    /// pages once more, and the tick after that stops the timer.
    /// </summary>
    private void OnScrollDownTimerTick(object sender, EventArgs e)
    {
      if (_scrollDownTimerCounter++ > 1000)
      {
        StopScrollDownTimer();
        return;
      }

      ScrollViewer sw = this.FindChild<ScrollViewer>(null);
      if (sw != null)
      {
        double actualOffset = sw.VerticalOffset;
        sw.PageDown();
        // Forcing layout makes VerticalOffset reflect the page-down right away and lets the newly
        // visible containers be generated.
        sw.UpdateLayout();
        if (sw.VerticalOffset == actualOffset && _scrollDownTimerCounter < 1000)
        {
          // End Of File
          _scrollDownTimerCounter = 1000;
        }
      }
    }

    /// <summary>
    /// Reads the physical Shift keys from the event's keyboard device.
    /// </summary>
    private static bool IsShiftDown(KeyboardDevice keyboard)
    {
      return keyboard.IsKeyDown(Key.LeftShift) || keyboard.IsKeyDown(Key.RightShift);
    }

    /// <summary>
    /// _skipSelectedItemChanged silences the SelectedItem changed callback;
    /// _skipSelectedItemsChanged silences OnSelectedItemsChanged and OnIsMultiSelectedChanged.
    /// </summary>
    bool _skipSelectedItemChanged, _skipSelectedItemsChanged;
    private DispatcherTimer _scrollDownTimer;
    private int _scrollDownTimerCounter;
    /// <summary>
    /// Containers expanded only to reach an item during a search; ClearExpandedItems collapses them
    /// again.
    /// </summary>
    private List<TreeViewItem> _expandedItems;
    /// <summary>
    /// A new ancestor function drops the record of temporary expansions without collapsing them.
    /// </summary>
    private static void OnFindParentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TreeViewEx)._expandedItems.Clear();
    }

    #region HELPERS

    /// <summary>
    /// Returns the nearest ItemsControl ancestor, either the parent TreeViewItem or the tree
    /// itself. For the TreeView it returns null, so upward walks stop at the root.
    /// </summary>
    private static ItemsControl FindParentItem(DependencyObject control)
    {
      if (control is TreeView)
        return null;

      return control.FindParent<ItemsControl>();
    }

    /// <summary>
    /// Anything that is not a TreeViewItem, such as the tree itself, counts as expanded.
    /// </summary>
    private static bool IsExpanded(ItemsControl itemsControl)
    {
      var tvItem = itemsControl as TreeViewItem;
      if (tvItem == null)
        return true;

      return tvItem.IsExpanded;
    }
    #endregion

    #region SOURCE
    /// <summary>
    /// Its View becomes ItemsSource in source mode; filtering and the SortDescription are applied
    /// here.
    /// </summary>
    private CollectionViewSource _source;
    private BindingBase _sourceHierarchicalItemsBinding;

    public bool UsesSource
    {
      get => (bool)GetValue(UsesSourceProperty);
      set => SetValue(UsesSourceProperty, value);
    }

    public IEnumerable SourceItemsSource
    {
      get => (IEnumerable)GetValue(SourceItemsSourceProperty);
      set => SetValue(SourceItemsSourceProperty, value);
    }

    public CollectionViewSource Source => _source;

    public DataTemplate SourceItemTemplate
    {
      get => (DataTemplate)GetValue(SourceItemTemplateProperty);
      set => SetValue(SourceItemTemplateProperty, value);
    }

    public DataTemplateSelector SourceItemTemplateSelector
    {
      get => (DataTemplateSelector)GetValue(SourceItemTemplateSelectorProperty);
      set => SetValue(SourceItemTemplateSelectorProperty, value);
    }

    /// <summary>
    /// Not a dependency property: each new value rebuilds ItemTemplate, and null clears it.
    /// </summary>
    public BindingBase SourceHierarchicalItemsBinding
    {
      get => _sourceHierarchicalItemsBinding;
      set
      {
        if (_sourceHierarchicalItemsBinding == value)
          return;

        _sourceHierarchicalItemsBinding = value;
        ItemTemplate = CreateSourceHierarchicalItemTemplate(_sourceHierarchicalItemsBinding, Source, this);
      }
    }

    public PropertyPath SourceHierarchicalItemsPath
    {
      get => GetValue(SourceHierarchicalItemsPathProperty) as PropertyPath;
      set => SetValue(SourceHierarchicalItemsPathProperty, value);
    }

    public Predicate<object> SourceItemFilter
    {
      get => (Predicate<object>)GetValue(SourceItemFilterProperty);
      set => SetValue(SourceItemFilterProperty, value);
    }

    /// <summary>
    /// Before refreshing, it moves the selection up to the nearest ancestor that passes the filter.
    /// For example, if leaf L under B under A is selected and the filter rejects L and B but
    /// accepts A, A becomes selected; it becomes null if a container along the way cannot be found.
    /// The refresh runs with synchronization suppressed, so container changes it causes do not
    /// overwrite SelectedItem before the chosen item is set.
    /// </summary>
    public void RefreshSource()
    {
      if (Source.View == null)
        return;

      object newItem = SelectedItem;
      if (newItem != null)
      {
        Predicate<object> sourceItemFilter = SourceItemFilter;
        if (sourceItemFilter != null)
        {
          while (!sourceItemFilter(newItem))
          {
            // This search may expand ancestors in order to find the container.
            TreeViewItem tvItem = FindTreeViewItem(newItem);
            if (tvItem == null)
            {
              newItem = null;
              break;
            }
            tvItem = FindParentItem(tvItem) as TreeViewItem;
            if (tvItem == null)
            {
              newItem = null;
              break;
            }
            newItem = tvItem.DataContext;
          }
        }
      }

      _skipSelectedItemSynchronization = true;
      Source.View.Refresh();
      _skipSelectedItemSynchronization = false;

      SelectedItem = newItem;
    }

    private static void OnUsesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TreeViewEx).SetupSource();
    }
    private static void OnSourceItemFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TreeViewEx).RefreshSource();
    }
    private static void OnSourceHierarchicalItemsPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var us = d as TreeViewEx;
      us.SourceHierarchicalItemsBinding = (e.NewValue as PropertyPath) is PropertyPath path ? new Binding { Path = path } : null;
    }

    private void OnSourceItemFilter(object sender, FilterEventArgs e)
    {
      // With no filter set, every item is accepted.
      e.Accepted = SourceItemFilter == null ? true : SourceItemFilter(e.Item);
    }

    /// <summary>
    /// The view is bound through the path Source.View, so replacing SourceItemsSource, which
    /// creates a new view, updates ItemsSource automatically. Turning the mode off removes both
    /// bindings and empties the tree.
    /// </summary>
    private void SetupSource()
    {
      if (UsesSource)
      {
        BindingOperations.SetBinding(_source, CollectionViewSource.SourceProperty, new Binding(nameof(SourceItemsSource)) { Source = this });
        SetBinding(ItemsSourceProperty, new Binding("Source.View") { Source = this });
      }
      else
      {
        BindingOperations.ClearBinding(_source, CollectionViewSource.SourceProperty);
        ItemsSource = null;
      }
    }

    /// <summary>
    /// Last ancestor passed to ScrollCloserToSelectedItem; cleared when scrolling stops, so the
    /// same ancestor can start scrolling again later.
    /// </summary>
    private TreeViewItem _lastFound;
    /// <summary>
    /// Whether generator-driven retries may expand and scroll. Selection changes set it to true;
    /// ClearExpandedItems and partial matches in Multiple mode set it to false.
    /// </summary>
    private bool _canBringIntoView;

    public SortDescription SortDescription
    {
      get => (SortDescription)GetValue(SortDescriptionProperty);
      set => SetValue(SortDescriptionProperty, value);
    }


    public static readonly DependencyProperty SortDescriptionProperty =
          DependencyProperty.Register(nameof(SortDescription), typeof(SortDescription), typeof(TreeViewEx),
          new PropertyMetadata(new PropertyChangedCallback(OnSortDescriptionChanged)));

    /// <summary>
    /// Replaces the previous sort description with the new one in the view, so only this property's
    /// own entry changes.
    /// </summary>
    private static void OnSortDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var us = d as TreeViewEx;

      if (e.OldValue is SortDescription oldSortDescription)
        us.Source.SortDescriptions.Remove(oldSortDescription);
      if (e.NewValue is SortDescription newSortDescription)
        us.Source.SortDescriptions.Add(newSortDescription);
    }

    /// <summary>
    /// Only CollectionChangedEventManager is subscribed, in the constructor; any other manager
    /// throws.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof(CollectionChangedEventManager))
      {
        OnSelectedItemsChanged(sender, e as NotifyCollectionChangedEventArgs);
        return true;
      }
      else
        throw new InvalidCastException($"No weak event listener defined for weak event manager of {managerType} type");
    }
    #endregion


    #region METHODS

    public void ExpandAll()
    {
      ExpandAll(this, true);
    }

    public void CollapseAll()
    {
      ExpandAll(this, false);
    }

    /// <summary>
    /// Every container generated by the tree itself is a TreeViewItemEx.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
      return new TreeViewItemEx();
    }
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseLeftButtonDown(e);
      // Any user click cancels automatic page-down scrolling and discards temporary expansions.
      StopScrollDownTimer(false);
    }

    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
      base.OnPreviewMouseWheel(e);
      StopScrollDownTimer(false);
    }

    #endregion
    #region HELPERS
    /// <summary>
    /// Recurses into children before setting the item's own state, and only reaches levels whose
    /// containers already exist.
    /// </summary>
    private void ExpandAll(ItemsControl items, bool expand)
    {
      foreach (object obj in items.Items)
      {
        ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
        if (childControl != null)
        {
          ExpandAll(childControl, expand);
        }
        TreeViewItem item = childControl as TreeViewItem;
        if (item != null) item.IsExpanded = expand;
      }
    }
    #endregion
    #region HELPERS
    /// <summary>
    /// Builds a template whose children come from a MultiBinding of the item's hierarchical binding
    /// and the CollectionViewSource, passed through ItemsToCollectionViewSourceConverter. Each row
    /// is a ContentPresenter that shows the item with the tree's SourceItemTemplate or
    /// SourceItemTemplateSelector. It returns null when no binding is given.
    /// </summary>
    private static HierarchicalDataTemplate CreateSourceHierarchicalItemTemplate(BindingBase sourceHierarchicalItemsBinding, object source, TreeViewEx treeViewEx)
    {
      if (sourceHierarchicalItemsBinding == null)
        return null;

      var template = new HierarchicalDataTemplate
      {
        ItemsSource = new MultiBinding
        {
          Converter = ItemsToCollectionViewSourceConverter.Instance,
          ConverterParameter = true,
          Bindings = { sourceHierarchicalItemsBinding, new Binding { Source = source } }
        },
        VisualTree = new FrameworkElementFactory(typeof(ContentPresenter))
      };

      // An empty Binding makes the presenter's content the row's data item itself.
      template.VisualTree.SetBinding(ContentPresenter.ContentProperty, new Binding());
      template.VisualTree.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding(nameof(SourceItemTemplate)) { Source = treeViewEx });
      template.VisualTree.SetBinding(ContentPresenter.ContentTemplateSelectorProperty, new Binding(nameof(SourceItemTemplateSelector)) { Source = treeViewEx });
      return template;
    }
    #endregion
  }
}
