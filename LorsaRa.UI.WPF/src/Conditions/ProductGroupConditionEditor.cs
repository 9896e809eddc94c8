/*
 * A lookless control for picking a product group in a tree; its default style supplies a template
 * whose part named "Tree" is a TreeViewEx. When the template is applied, the control gives the
 * tree a way to list a group's ancestors and sorts the tree's view by group name when
 * SortGroupsByName is on. It also installs GroupFilter as the tree's item filter and moves the
 * selection when the selected group no longer passes or is gone. Changes to GroupFilter and
 * SortGroupsByName reapply these steps, and a new GroupTemplate is wrapped in a hierarchical
 * template that exposes each group's Children.
 */
using LorsaRa.Common;
using LorsaRa.Common.Conditions;
using LorsaRa.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.UI.WPF.Conditions
{
	public class ProductGroupConditionEditor : Control
	{
		public static readonly DependencyProperty ConditionProperty;
		public static readonly DependencyProperty GroupsProperty;
		public static readonly DependencyProperty GroupTemplateProperty;
		public static readonly DependencyProperty GroupFilterProperty;
		/// <summary>
		/// Defaults to true, so groups are sorted by name unless this is turned off.
		/// </summary>
		public static readonly DependencyProperty SortGroupsByNameProperty =
			DependencyProperty.Register("SortGroupsByName", typeof(bool), typeof(ProductGroupConditionEditor), new PropertyMetadata(true, OnSortGroupsByNameChanged));

		static ProductGroupConditionEditor()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ProductGroupConditionEditor), new FrameworkPropertyMetadata(typeof(ProductGroupConditionEditor)));
			ConditionProperty = DependencyProperty.Register("Condition", typeof(ICondition), typeof(ProductGroupConditionEditor));
			GroupsProperty = DependencyProperty.Register("Groups", typeof(IEnumerable<Group>), typeof(ProductGroupConditionEditor));
			GroupTemplateProperty = DependencyProperty.Register("GroupTemplate", typeof(DataTemplate), typeof(ProductGroupConditionEditor), new PropertyMetadata(OnGroupTemplateChanged));
			GroupFilterProperty = DependencyProperty.Register("GroupFilter", typeof(Predicate<Group>), typeof(ProductGroupConditionEditor), new PropertyMetadata(OnGroupFilterChanged));
		}

		public ProductGroupConditionEditor()
			: base()
		{
			// Tab navigation skips the control itself and reaches the elements of its template
			// instead.
			IsTabStop = false;
		}

		public ICondition Condition
		{
			get
			{
				return (ICondition)GetValue(ConditionProperty);
			}
			set
			{
				SetValue(ConditionProperty, value);
			}
		}

		public IEnumerable<Group> Groups
		{
			get
			{
				return (IEnumerable<Group>)GetValue(GroupsProperty);
			}
			set
			{
				SetValue(GroupsProperty, value);
			}
		}

		public Predicate<Group> GroupFilter
		{
			get
			{ 
				return GetValue(GroupFilterProperty) as Predicate<Group>;
			}
			set
			{ 
				SetValue(GroupFilterProperty, value);
			}
		}

		public DataTemplate GroupTemplate
		{
			get
			{
				return GetValue(GroupTemplateProperty) as DataTemplate;
			}
			set
			{
				SetValue(GroupTemplateProperty, value);
			}
		}

		public bool SortGroupsByName
		{
			get
			{
				return (bool)GetValue(SortGroupsByNameProperty);
			}
			set
			{
				SetValue(SortGroupsByNameProperty, value);
			}
		}

		private HierarchicalDataTemplate _groupHierarchicalTemplate;
		/// <summary>
		/// Built by OnGroupTemplateChanged; it stays null until a GroupTemplate is assigned.
		/// </summary>
		public DataTemplate GroupHierarchicalTemplate
		{
			get
			{
				return _groupHierarchicalTemplate;
			}
		}
		TreeViewEx _treeView;
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_treeView = GetTemplateChild("Tree") as TreeViewEx;
			// Gives the tree FindGroupParents as its way to list a group's ancestors.
			_treeView.FindParents = FindGroupParents;
			// Sort and filter return early while no tree exists, so both are applied now that it
			// does.
			EnsureTreeViewSort();
			UpdateTreeFilter();
		}

		private void UpdateTreeFilter()
		{
			if (_treeView == null)
			{
				return;
			}
			// The tree filters plain objects, so the group predicate is wrapped, and a non-Group
			// item reaches it as null. With no GroupFilter the tree's filter is set to null.
			Predicate<object> sourceItemFilter = null;
			Predicate<Group> groupFilter = GroupFilter;

			if (groupFilter != null)
			{
				sourceItemFilter = (o) => groupFilter(o as Group);
			}

			_treeView.SourceItemFilter = sourceItemFilter;

			// The current selection is kept only if it passes the filter and is still found among
			// the tree's items, nested children included. Otherwise the first top-level item
			// becomes selected, or null when there are none.
			Group selItem = _treeView.SelectedItem as Group;
			if (selItem != null)
			{
				if (groupFilter == null || groupFilter(selItem))
				{
					if (Contains(_treeView.Items, selItem))
					{
						return;
					}
				}
			}
			_treeView.SelectedItem = LorsaRa.Common.Collections.Helper.FirstOrDefault<object>(_treeView.Items, null);
		}

		void EnsureTreeViewSort()
		{
			if (_treeView == null)
			{
				return;
			}
			if (_treeView.Source == null)
			{
				return;
			}
			// Sorting is applied only when the source view is a ListCollectionView, because
			// CustomSort belongs to that type; with any other view nothing changes.
			ListCollectionView dd = _treeView.Source.View as ListCollectionView;

			if (dd == null)
			{
				return;
			}
			// Orders groups by Name through CompareCurrent with CompareOptions.None. Turning the
			// option off clears CustomSort.
			if (SortGroupsByName)
			{
				dd.CustomSort = (IComparer)ComparisonHelper.ToComparer<Group>((a, b) => LorsaRa.Common.Collections.Helper.CompareCurrent(a.Name, b.Name, CompareOptions.None));
			}
			else
			{
				dd.CustomSort = null;
			}
		}

		private static void OnGroupTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ProductGroupConditionEditor)._groupHierarchicalTemplate = new HierarchicalDataTemplate(typeof(Group));
			ProductGroupConditionEditor pge = (d as ProductGroupConditionEditor);
#pragma warning disable CC0021 // Use nameof
			Binding b = new Binding("Children");
#pragma warning restore CC0021 // Use nameof
			pge._groupHierarchicalTemplate.ItemsSource = b;
			pge._groupHierarchicalTemplate.VisualTree = new FrameworkElementFactory(typeof(ContentControl));
			pge._groupHierarchicalTemplate.VisualTree.SetValue(FocusableProperty, false);
			pge._groupHierarchicalTemplate.VisualTree.SetBinding(ContentControl.ContentProperty, new Binding());
			pge._groupHierarchicalTemplate.VisualTree.SetValue(ContentControl.ContentTemplateProperty, e.NewValue);
		}

		private static void OnGroupFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d  as ProductGroupConditionEditor).UpdateTreeFilter();
		}

		private static void OnSortGroupsByNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ProductGroupConditionEditor).EnsureTreeViewSort();
		}

		private static bool Contains(IEnumerable items, Group selectedItem)
		{
			// Depth-first search by Equals: each item is compared first, and then, if it is a
			// Group, its Children are searched.
			foreach (var item in items)
			{
				if (item.Equals(selectedItem))
				{
					return true;
				}
				if (item is Group)
				{
					if (Contains((item as Group).Children, selectedItem))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static List<object> FindGroupParents(object item)
		{
			// Follows Parent links upward and returns the ancestors nearest first, without the
			// item itself; a non-Group item yields an empty list. For C inside B inside A, the
			// result is B, A.
			List<object> parents = new List<object>();
			Group g = item as Group;
			while (g != null)
			{
				g = g.Parent;
				if (g != null)
				{
					parents.Add(g);
				}
			}
			return parents;
		}
	}
}
