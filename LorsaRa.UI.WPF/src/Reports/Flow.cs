/*
 * Attached properties let flow-document elements be filled from data in XAML, and RunText lets a
 * Run's text be set through an attached property. Setting ItemsSource registers an
 * ItemsSourceControl with Report. When the report signals that the flow document is ready,
 * GenerateItemContainers creates one element per item from ItemTemplate or ItemTemplateSelector,
 * flags it IsCreatedByFlow and adds it, inserting page breaks if asked. Setting Flow.IsEnabled to
 * false only queues the element in a static set. RemoveDisabledItems or
 * RemoveGeneratedDisabledItems later detach the queued elements from their parents.
 */
using LorsaRa.Common.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace LorsaRa.UI.WPF.Reports
{
    public class Flow
    {
        #region Class Variables

        /// <summary>
        /// Set while the removal methods run, so OnIsEnabledChanged ignores changes then and
        /// _itemsToRemove is not altered while it is being enumerated.
        /// </summary>
        private static bool _skipIsEnabledChange = false;
		#endregion

		#region DependencyObjects

		/// <summary>
		/// RunText is never stored. The coerce callback writes the incoming value to Run.Text and
		/// returns UnsetValue, which makes WPF drop the new value, so setting or binding this
		/// attached property effectively drives the Run's text. Only Run targets work, as the
		/// accessors cast to Run.
		/// </summary>
		public static readonly DependencyProperty RunTextProperty = DependencyProperty.RegisterAttached("RunText", typeof(string), typeof(Flow), new PropertyMetadata(null, null, CoerceRunText));
		public static string GetRunText(DependencyObject obj) => (obj as Run).Text;
		public static void SetRunText(DependencyObject obj, string value) => (obj as Run).Text = value;
		private static object CoerceRunText(DependencyObject d, object baseValue) 
		{
			SetRunText(d, baseValue as string);
			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Only a non-null new value triggers registration in ItemsSourceChanged; the items
		/// themselves are generated later, when the document is ready.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached("ItemsSource", typeof(IEnumerable), typeof(Flow), new UIPropertyMetadata(null, ItemsSourceChanged));
		public static IEnumerable ItemsSource(DependencyObject obj) => (IEnumerable)obj.GetValue(ItemsSourceProperty);
		public static void SetItemsSource(DependencyObject obj, IEnumerable value) => obj.SetValue(ItemsSourceProperty, value);

		public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.RegisterAttached("ItemTemplate", typeof(DataTemplate), typeof(Flow), new UIPropertyMetadata(null));
		public static DataTemplate ItemTemplate(DependencyObject obj) => (DataTemplate)obj.GetValue(ItemTemplateProperty);
		public static void SetItemTemplate(DependencyObject obj, DataTemplate value) => obj.SetValue(ItemTemplateProperty, value);

		public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.RegisterAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Flow), new UIPropertyMetadata(null));
		public static DataTemplateSelector ItemTemplateSelector(DependencyObject obj) => (DataTemplateSelector)obj.GetValue(ItemTemplateSelectorProperty);
		public static void SetItemTemplateSelector(DependencyObject obj, DataTemplateSelector value) => obj.SetValue(ItemTemplateSelectorProperty, value);

		/// <summary>
		/// Inherits, so every descendant of a generated element also reads true; generation uses
		/// this flag to find and clear its own earlier output.
		/// </summary>
		public static readonly DependencyProperty IsCreatedByFlowProperty = DependencyProperty.RegisterAttached("IsCreatedByFlow", typeof(bool), typeof(Flow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
		public static bool IsCreatedByFlow(DependencyObject obj) => (bool)obj.GetValue(IsCreatedByFlowProperty);
		public static void SetIsCreatedByFlow(TextElement obj, bool value) => obj.SetValue(IsCreatedByFlowProperty, value);

		/// <summary>
		/// Default true. Switching to false only queues the element in _itemsToRemove; removal
		/// happens when one of the Remove methods is called.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(Flow), new FrameworkPropertyMetadata(true, OnIsEnabledChanged));
		public static bool IsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);
		public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

		/// <summary>
		/// Default int.MaxValue, so the counter in GenerateItemContainers never reaches it in
		/// practice and no breaks are inserted.
		/// </summary>
		public static readonly DependencyProperty BreakPageAfterProperty = DependencyProperty.RegisterAttached("BreakPageAfter", typeof(int), typeof(Flow), new FrameworkPropertyMetadata(int.MaxValue));
		public static int BreakPageAfter(DependencyObject obj) => (int)obj.GetValue(BreakPageAfterProperty);
		public static void SetBreakPageAfter(DependencyObject obj, int value) => obj.SetValue(BreakPageAfterProperty, value);

		#endregion

	    #region Static Interface

	    /// <summary>
	    /// Static, so pending removals from all documents collect in one set; the HashSet keeps
	    /// each element once, however often it is disabled.
	    /// </summary>
	    private static HashSet<DependencyObject> _itemsToRemove = new HashSet<DependencyObject>();
	    public static bool HasItemsToRemove()
	    {
		    return _itemsToRemove.Count > 0;
	    }
	    /// <summary>
	    /// Detaches every queued element from its parent, then empties the queue.
	    /// </summary>
	    public static void RemoveDisabledItems()
	    {
		    _skipIsEnabledChange = true;

		    foreach (var i in _itemsToRemove)
		    {
			    RemoveFromParent(i);
		    }
		    _itemsToRemove.Clear();

		    _skipIsEnabledChange = false;
	    }
	    /// <summary>
	    /// Before detaching the queued elements, also drops report controls in [from, to] whose
	    /// element sits beneath any queued element. Example: with four controls, from = -2 and to =
	    /// 10 are clamped to 0..3.
	    /// </summary>
	    public static void RemoveGeneratedDisabledItems(IList<IReportControl> reportControl, int from, int to)
	    {
		    _skipIsEnabledChange = true;

		    if (from < 0)
		    {
			    from = 0;
		    }
		    if (to > reportControl.Count - 1)
		    {
			    to = reportControl.Count - 1;
		    }

		    foreach (var id in _itemsToRemove)
		    {
			    // Walks backwards so RemoveAt does not shift indices not yet visited. The range is
			    // rescanned for each queued element, so the Count check guards indices that
			    // earlier removals have pushed past the end.
			    for (int i = to; i >= from; i--)
			    {
				    if (reportControl.Count > i)
				    {
					    var generatedItem = reportControl[i] as FrameworkContentElement;
					    if (generatedItem != null)
					    {
						    // A control is dropped if any of its ancestors is queued; it is
						    // matched against the whole set, not just id.
						    foreach (var parent in generatedItem.Parents())
						    {
							    if (_itemsToRemove.Contains(parent))
							    {
								    reportControl.RemoveAt(i);
								    break;
							    }
						    }
					    }
				    }
			    }

			    RemoveFromParent(id);
		    }

		    _skipIsEnabledChange = false;
	    }

	    #endregion
	    #region Flow
	    /// <summary>
	    /// Report-side handle for one ItemsSource container. Only the document-ready signal does
	    /// any work, and it does so by regenerating the container's children.
	    /// </summary>
	    private class ItemsSourceControl : IReportControl
	    {
		    private TextElement _container;

		    public ItemsSourceControl(TextElement container)
		    {
			    _container = container;
		    }
		    public TextElement Container => _container;
		    public void OnPageConnected()
		    {
		    }
		    public void OnPageDisconnected()
		    {
		    }
		    public void OnFlowDocumentReady()
		    {
			    GenerateItemContainers(_container, null);
		    }
	    }
	    #endregion
	    #region ItemsSource

	    /// <summary>
	    /// Order: return if the container is disabled, clear earlier generated children, then
	    /// return quietly when there is no source or no template at all. This means clearing still
	    /// happens for an enabled container whose source or templates are missing.
	    /// </summary>
	    private static void GenerateItemContainers(TextElement container, NotifyCollectionChangedEventArgs e)
	    {
		    if (container == null)
		    {
			    throw new ArgumentNullException("container");
		    }

		    if (IsEnabled(container) == false)
		    {
			    return;
		    }

		    // Only List and Section have their earlier generated children cleared; other
		    // containers keep them, and new items are appended after them.
		    if (container is List)
		    {
			    (container as List).ListItems.Remove(i => IsCreatedByFlow(i as ListItem));
		    }
		    else if (container is Section)
		    {
			    (container as Section).Blocks.Remove(i => IsCreatedByFlow(i as Block));
		    }

		    var adder = (IAddChild)container;

		    var itemsSource = ItemsSource(container);
		    if (itemsSource == null)
		    {
			    return;
		    }

		    var itemTemplate = ItemTemplate(container);
		    var templateSelector = ItemTemplateSelector(container);
		    if (itemTemplate == null && templateSelector == null)
		    {
			    return;
		    }

		    int breakPageAfter = BreakPageAfter(container);

		    var breakPageAfterCount = 0;
		    foreach (object obj in itemsSource)
		    {
			    DataTemplate selectedTemplate = null;
			    // The selector wins. If it returns null, ItemTemplate is used; an item with
			    // neither template, or whose template does not produce a TextElement, is skipped.
			    if (templateSelector != null)
			    {
				    selectedTemplate = templateSelector.SelectTemplate(obj, container);
			    }
			    if (selectedTemplate == null)
			    {
				    selectedTemplate = itemTemplate;
			    }

			    if (selectedTemplate != null)
			    {
				    if (Helper.LoadTemplatedContentWithBindings(selectedTemplate, obj, true) is TextElement newItem)
				    { 
					    // The counter counts every added element, but only Blocks receive the
					    // break. Example with BreakPageAfter = 3: items 1–3 raise the count to 3,
					    // item 4 matches, gets BreakPageBefore and restarts the count at 1, so
					    // item 7 breaks next, giving three items per page.
					    if (breakPageAfter == breakPageAfterCount)
					    {
							if (newItem is Block)
						    {
							    (newItem as Block).BreakPageBefore = true;
						    }

							breakPageAfterCount = 0;
					    }
					    breakPageAfterCount++;

					    // Flagged so that the next regeneration removes it instead of duplicating
					    // it.
					    SetIsCreatedByFlow(newItem, true);
					    adder.AddChild(newItem);
				    }
			    }
		    }
	    }
	    /// <summary>
	    /// Registers at most one ItemsSourceControl per element, matched by reference. Nothing
	    /// happens if Report has no control list yet, or when the value is cleared to null; in that
	    /// case earlier generated items stay.
	    /// </summary>
	    private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (e.NewValue != null)
		    {
			    var reportControls = Report.ReportControls;
			    if (reportControls == null)
			    { 
				    return; 
			    }
			    foreach (var rc in reportControls)
			    {
				    var itemSourceControl = rc as ItemsSourceControl;
				    if (itemSourceControl != null && itemSourceControl.Container == d)
				    {
					    return;
				    }
			    }

				Report.AddReportControl(new ItemsSourceControl(d as TextElement));
		    }
	    }

		#endregion

	    #region IsEnabled

	    /// <summary>
	    /// Enabling the element again before a Remove call takes it back out of the queue.
	    /// </summary>
	    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (_skipIsEnabledChange)
		    {
			    return;
		    }

		    if ((bool)e.NewValue == false)
		    {
			    _itemsToRemove.Add(d);
		    }
		    else
		    {
			    _itemsToRemove.Remove(d);
		    }
	    }
	    /// <summary>
	    /// Returns true when the element was removed or already had no parent. Returns false for
	    /// items that are not FrameworkContentElement, for parent kinds not listed below, or when
	    /// the parent's collection did not hold the element.
	    /// </summary>
	    private static bool RemoveFromParent(DependencyObject item)
	    {
		    if (!(item is FrameworkContentElement f))
			    return false;

		    if (f.Parent == null)
			    return true;

		    var p = f.Parent;

		    // Each branch casts the child to the type that the parent's collection holds; the Span
		    // branch also covers subclasses such as Bold and Hyperlink.
		    if (p is FlowDocument)
		    {
			    return (p as FlowDocument).Blocks.Remove(f as Block);
		    }
		    else if (p is Section)
		    {
			    return (p as Section).Blocks.Remove(f as Block);
		    }
		    else if (p is Paragraph)
		    {
			    return (p as Paragraph).Inlines.Remove(f as Inline);
		    }
		    else if (p is List)
		    {
			    return (p as List).ListItems.Remove(f as ListItem);
		    }
		    else if (p is ListItem)
		    {
			    return (p as ListItem).Blocks.Remove(f as Block);
		    }
		    else if (p is TableRow)
		    {
			    return (p as TableRow).Cells.Remove(f as TableCell);
		    }
		    else if (p is TableRowGroup)
		    {
			    return (p as TableRowGroup).Rows.Remove(f as TableRow);
		    }
		    else if (p is Table)
		    {
			    return (p as Table).RowGroups.Remove(f as TableRowGroup);
		    }
		    else if (p is TableCell)
		    {
			    return (p as TableCell).Blocks.Remove(f as Block);
		    }
		    else if (p is Figure)
		    {
			    return (p as Figure).Blocks.Remove(f as Block);
		    }
		    else if (p is Floater)
		    {
			    return (p as Floater).Blocks.Remove(f as Block);
		    }
		    else if (p is Span)
		    {
			    return (p as Span).Inlines.Remove(f as Inline);
		    }

			return false;
	    }
	    
		#endregion

		/// <summary>
		/// Throws ArgumentException naming the actual and the expected type when obj is not an
		/// instance of type.
		/// </summary>
		protected static void ValidateType(DependencyObject obj, Type type)
		{
			if (!type.IsInstanceOfType(obj))
			{
				throw new ArgumentException(string.Format("{0} is not {1}.", obj.GetType(), type), "obj");
			}
		}
    }
}
