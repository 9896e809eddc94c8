/*
 * Edits a SplineSetsWithAxes model through a stack of canvases: a translucent empty canvas showing
 * the model's overall X and Y ranges, then one axis editor per X axis, one per Y axis and one
 * spline set editor per spline set, each tagged with its model key. Assigning the model subscribes
 * to its property changes and rebuilds the stack. The shared context menu is rebuilt on every
 * opening and lists the keys. Picking a key shows that key's canvas as the only enabled one, and
 * the canvas's change events write edited values back to the model under the key.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.WPF.Properties;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Containments;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace LorsaRa.Math.WPF
{
	/// <summary>
	/// Class displaying an editor with empty axes and allowing
	/// to push down modal editors for specific spline sets and linear axes.
	/// </summary>
	public class GraphsSplineSetsWithAxesEditor : Graphs
	{
		// ----- fields -----

		public static readonly DependencyProperty SplineSetsWithAxesProperty =
			DependencyProperty.Register("SplineSetsWithAxes", typeof(SplineSetsWithAxes), typeof(GraphsSplineSetsWithAxesEditor),
				new UIPropertyMetadata(OnSplineSetsWithAxesChanged));

		/// <summary>
		/// Base layer of the stack; it shares the control's own ContextMenu instance, so
		/// right-clicking outside any editor opens the same key menu.
		/// </summary>
		private GraphCanvasEmpty _emptyCanvas;

		// ----- constructors -----

		public GraphsSplineSetsWithAxesEditor()
		{
			// StaysOpen keeps the menu open while the range editors inside it are used;
			// OnContextMenuOpening refills the items each time, so the lists follow the current
			// model.
			ContextMenu = new ContextMenu() { StaysOpen = true };
			ContextMenuOpening += OnContextMenuOpening;

			_emptyCanvas = new GraphCanvasEmpty();
			_emptyCanvas.ContextMenu = ContextMenu;
			// White at 0.1 alpha gives the empty canvas a faint tint; freezing makes the brush
			// unmodifiable.
			_emptyCanvas.Background = new SolidColorBrush(Color.FromScRgb(.1f, 1f, 1f, 1f));
			_emptyCanvas.Background.Freeze();
		}

		// ----- properties -----

		public SplineSetsWithAxes SplineSetsWithAxes
		{
			get { return (SplineSetsWithAxes)GetValue(SplineSetsWithAxesProperty); }
			set { SetValue(SplineSetsWithAxesProperty, value); }
		}

		public GraphCanvasEmpty EmptyCanvas { get { return _emptyCanvas; } }

		// ----- methods -----

		public void EditItem(object itemKey)
		{
			// Order matters: an axis the model holds as null is filled from the editor's current
			// axis before the editor is shown.
			GraphCanvas editor = GetEditor(itemKey);
			if (editor == null)
				throw new ArgumentException("Invalid item key - no editor found for it.", nameof(itemKey));

			EnsureItemValue(itemKey, editor);
			ActivateCanvas(editor);
		}

		public void SynchronizeSplineSetsWithAxes()
		{
			// The stack is rebuilt from scratch; with a null model it stays empty.
			Canvases.Clear();

			if (SplineSetsWithAxes != null)
			{
				// The empty canvas mirrors the model's overall ranges;
				// SplineSetsWithAxes_PropertyChanged keeps them in step afterwards.
				EmptyCanvas.XAxis.Range = SplineSetsWithAxes.XRange;
				EmptyCanvas.YAxis.Range = SplineSetsWithAxes.YRange;

				// add empty
				Canvases.Add(EmptyCanvas);

				// add axes
				foreach (var axis in SplineSetsWithAxes.XAxes)
				{
					GraphCanvas editor = this.CreateAxisEditor(axis, true);
					this.PrepareEditorContextMenu(editor);
					Canvases.Add(editor);
				}
				foreach (var axis in SplineSetsWithAxes.YAxes)
				{
					GraphCanvas editor = this.CreateAxisEditor(axis, false);
					this.PrepareEditorContextMenu(editor);
					Canvases.Add(editor);
				}

				// add spline sets
				foreach (var splineSet in SplineSetsWithAxes.SplineSets)
				{
					GraphCanvas editor = this.CreateSplineSetEditor(splineSet);
					this.PrepareEditorContextMenu(editor);
					Canvases.Add(editor);
				}
			}

			// The empty canvas is added first, so a count of two means the model has exactly one
			// axis or spline set, e.g. [empty, Y axis A], and that editor opens directly; any
			// other count, including zero with a null model, shows the empty canvas.
			if (Canvases.Count == 2)
				ActivateCanvas(Canvases[1]);
			else
				ActivateCanvas(EmptyCanvas);
		}

		protected override bool DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (base.DoReceiveWeakEvent(managerType, sender, e))
				return true;

			if (managerType == typeof(PropertyChangedEventManager))
			{
				// Only events from the currently assigned model are handled here.
				if (sender == SplineSetsWithAxes)
				{
					SplineSetsWithAxes_PropertyChanged(sender, e as PropertyChangedEventArgs);
					return true;
				}
			}

			return false;
		}

		internal static MenuItem CreateRangeEditorMenuItem(XYRangeBase XYRange, bool xRange)
		{
			// StaysOpenOnClick lets the user work in the embedded interval editor without closing
			// the menu; a range not implementing IIntervalWritable<double> leaves the editor's
			// model null through the as cast.
			MenuItem itemEditor = new MenuItem() { StaysOpenOnClick = true };
			DoubleIntervalEditor editor = new DoubleIntervalEditor
				{ ViewModel = new IntervalEditorViewModel<double>() { Model = (xRange ? XYRange.XRange : XYRange.YRange) as IIntervalWritable<double> } };
			itemEditor.Header = new HeaderedContentControl 
				{ Header = xRange ? Properties.Resources.GraphsSplineSetsWithAxesEditor_XRange : Properties.Resources.GraphsSplineSetsWithAxesEditor_YRange, 
				Content = editor };
			return itemEditor;
		}

		protected override void CreateCanvases()
		{
			// skip - canvases (SplineSetsWithAxes) set by SynchronizeSplineSetsWithAxes method
			// (called on SplineSetsWithAxes change)
		}

		protected virtual void ActivateCanvas(GraphCanvas canvas)
		{
			foreach (var c in Canvases)
			{
				// Activating the empty canvas shows every canvas; activating an editor shows only
				// it above the empty canvas. Only the target is enabled. E.g. with [empty, axis A,
				// set S], activating A leaves the empty canvas visible but disabled, A visible and
				// enabled, S hidden.
				bool visible = canvas == EmptyCanvas || c == EmptyCanvas || c == canvas;
				bool enabled = c == canvas;
				c.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
				c.IsEnabled = enabled;
			}

			BringToForeground(canvas);
		}

		protected virtual void PrepareContextMenu()
		{
			// With no model the menu ends up empty.
			ContextMenu.Items.Clear();
			if (SplineSetsWithAxes == null)
				return;

			MenuItem menu;
			// A submenu is created only for a non-empty category; each entry carries its key in
			// Tag.
			if (SplineSetsWithAxes.XAxes.Count > 0)
			{
				menu = new MenuItem() { Header = Properties.Resources.GraphsSplineSetsWithAxesEditor_XAxis };
				ContextMenu.Items.Add(menu);
				foreach (var axis in SplineSetsWithAxes.XAxes)
					AddMenuItem(axis.Key, menu);
			}
			if (SplineSetsWithAxes.YAxes.Count > 0)
			{
				menu = new MenuItem() { Header = Properties.Resources.GraphsSplineSetsWithAxesEditor_YAxis };
				ContextMenu.Items.Add(menu);
				foreach (var axis in SplineSetsWithAxes.YAxes)
					AddMenuItem(axis.Key, menu);
			}
			if (SplineSetsWithAxes.SplineSets.Count > 0)
			{
				menu = new MenuItem() { Header = Properties.Resources.GraphsSplineSetsWithAxesEditor_SplineSet };
				ContextMenu.Items.Add(menu);
				foreach (var splineSet in SplineSetsWithAxes.SplineSets)
					AddMenuItem(splineSet.Key, menu);
			}

			// The separator and the items below are added even when all three categories are
			// empty.
			ContextMenu.Items.Add(new Separator());

			// allow out of range
			menu = new MenuItem() { Header = Properties.Resources.GraphsSplineSetsWithAxesEditor_AllowOutOfRange };
			Binding binding = new Binding("AllowOutOfRange");
			binding.Source = SplineSetsWithAxes;
			menu.SetBinding(MenuItem.IsCheckedProperty, binding);
			menu.IsCheckable = true;
			ContextMenu.Items.Add(menu);

			// x and y range
			ContextMenu.Items.Add(CreateRangeEditorMenuItem(SplineSetsWithAxes, true));
			ContextMenu.Items.Add(CreateRangeEditorMenuItem(SplineSetsWithAxes, false));
		}

		protected MenuItem AddMenuItem(object itemKey, MenuItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Click is attached here after the virtual CreateMenuItem, so overrides of that method
			// still open the editor.
			MenuItem item = CreateMenuItem(itemKey);
			item.Click += MenuItem_Click;
			parent.Items.Add(item);
			return item;
		}

		protected virtual MenuItem CreateMenuItem(object itemKey)
		{
			MenuItem item = new MenuItem();
			// Tag holds the key itself so MenuItem_Click can recover it through GetItemKey.
			item.SetBinding(MenuItem.HeaderProperty, itemKey.ToNameBinding());
			item.Tag = itemKey;
			return item;
		}

		/// <summary>
		/// Reads the model's overall ranges, so a model must be assigned;
		/// SynchronizeSplineSetsWithAxes calls it only inside its null check.
		/// </summary>
		protected virtual GraphCanvas CreateAxisEditor(KeyValuePair<object, Axis> axis, bool xAxis)
		{
			GraphCanvasSplineAxesEditor editor = new GraphCanvasSplineAxesEditor();
			// Tag is the lookup key used by GetEditor and SynchronizeItemValueFromEditor.
			editor.Tag = axis.Key;
			editor.ToolTip = axis.Key;

			if (xAxis)
				editor.XAxisRequiredInverseRange = SplineSetsWithAxes.XRange;
			else
				editor.YAxisRequiredInverseRange = SplineSetsWithAxes.YRange;

			if (xAxis)
			{
				editor.SetBinding(GraphCanvasAxes.XTextProperty, axis.Key.ToNameBinding());
				// A null axis value keeps the editor's own axis; EnsureItemValue copies that axis
				// into the model when the key is first edited.
				if (axis.Value != null)
					editor.XAxis = axis.Value;
				editor.ShowYAxis = false;
				editor.XAxisChanged += OnXAxisChanged;
			}
			else
			{
				editor.SetBinding(GraphCanvasAxes.YTextProperty, axis.Key.ToNameBinding());
				if (axis.Value != null)
					editor.YAxis = axis.Value;
				editor.ShowXAxis = false;
				editor.YAxisChanged += OnYAxisChanged;
			}

			SetBindAxesToFirstCanvas(editor, false);
			return editor;
		}

		protected virtual GraphCanvas CreateSplineSetEditor(KeyValuePair<object, SplineSetInterpolation> splineSet)
		{
			GraphCanvasSplineSetInterpolationEditor editor = new GraphCanvasSplineSetInterpolationEditor()
			{
				SplineSet = splineSet.Value,
				Tag = splineSet.Key
			};
			editor.SplineSetChanged += OnSplineSetChanged;
			return editor;
		}

		protected void PrepareEditorContextMenu(GraphCanvas editor)
		{

			// Assumes the editor already owns a ContextMenu.
			editor.ContextMenu.Items.Add(new Separator());

			MenuItem item = new MenuItem()
			{
				Header = LorsaRa.UI.WPF.Properties.Resources.Back,
				Command = NavigationCommands.BrowseBack,
				CommandTarget = this
			};
			editor.ContextMenu.Items.Add(item);

			// The Back item targets this control, so this binding runs OnDeactivateEditor; one
			// binding is added per prepared editor.
			this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, this.OnDeactivateEditor));
		}

		protected GraphCanvas GetEditor(object itemKey)
		{
			// No search is made when there is no model or the model's GetDictionary gives null for
			// the key.
			if ((SplineSetsWithAxes == null) || (SplineSetsWithAxes.GetDictionary(itemKey) == null))
				return null;

			foreach (var c in Canvases)
			{
				// Comparing two object values is by reference, so a boxed or equal but distinct
				// key finds nothing.
				if (GetItemKey(c) == itemKey)
					return c;
			}

			return null;
		}

		// get item key by editor
		protected virtual object GetItemKey(GraphCanvas editor)
		{
			if (editor == null)
				return null;
			
			return editor.Tag;
		}

		// get item key by menu item
		protected virtual object GetItemKey(MenuItem menuItem)
		{
			if (menuItem == null)
				return null;
			
			return menuItem.Tag;
		}

		/// <summary>
		/// Stores the value under the key read from the editor's Tag; a model must be assigned.
		/// </summary>
		protected void SynchronizeItemValueFromEditor(GraphCanvas editor, object itemValue)
		{
			if (editor == null)
				throw new ArgumentNullException(nameof(editor));

			// get item key
			object itemKey = GetItemKey(editor);

			// set value
			SplineSetsWithAxes.SetValue(itemKey, itemValue);
		}

		protected virtual void EnsureItemValue(object itemKey, GraphCanvas editor)
		{
			if (editor == null)
				throw new ArgumentNullException(nameof(editor));

			bool? isXAxis;
			// isXAxis stays null when the key names no axis, so spline set keys skip the
			// write-back.
			Axis value = SplineSetsWithAxes.GetAxis(itemKey, out isXAxis);
			if (isXAxis.HasValue && (value == null))
			{
				var axesEditor = editor as GraphCanvasSplineAxesEditor;
				this.SynchronizeItemValueFromEditor(editor, isXAxis.Value ?
					axesEditor.XAxis : axesEditor.YAxis);
			}
		}

		/// <summary>
		/// The three change handlers store the sending editor's current value under its key,
		/// keeping the model in step with each edit.
		/// </summary>
		protected virtual void OnXAxisChanged(object sender, EventArgs e)
		{
			var editor = sender as GraphCanvasSplineAxesEditor;
			this.SynchronizeItemValueFromEditor(editor, editor.XAxis);
		}

		protected virtual void OnYAxisChanged(object sender, EventArgs e)
		{
			var editor = sender as GraphCanvasSplineAxesEditor;
			this.SynchronizeItemValueFromEditor(editor, editor.YAxis);
		}

		protected virtual void OnSplineSetChanged(object sender, EventArgs e)
		{
			var editor = sender as GraphCanvasSplineSetInterpolationEditor;
			this.SynchronizeItemValueFromEditor(editor, editor.SplineSet);
		}

		// ----- event handlers -----

		private static void OnSplineSetsWithAxesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Moves the weak subscription from the old model to the new one; String.Empty
			// subscribes to changes of any property.
			var splineSetsWithAxesEditor = d as GraphsSplineSetsWithAxesEditor;

			if (e.OldValue != null)
				PropertyChangedEventManager.RemoveListener(e.OldValue as SplineSetsWithAxes,
					splineSetsWithAxesEditor, String.Empty);

			if (e.NewValue != null)
				PropertyChangedEventManager.AddListener(e.NewValue as SplineSetsWithAxes,
					splineSetsWithAxesEditor, String.Empty);

			// Every assignment, including null, rebuilds the canvas stack.
			splineSetsWithAxesEditor.SynchronizeSplineSetsWithAxes();
		}

		/// <summary>
		/// XRange or YRange changed
		/// </summary>
		private void SplineSetsWithAxes_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only one range is refreshed per event: X when the X test matches, otherwise Y.
			if ((e.PropertyName == "XRange") || (this.SplineSetsWithAxes.XRange == sender))
				this.EmptyCanvas.XAxis.Range = this.SplineSetsWithAxes.XRange;
			else if ((e.PropertyName == "YRange") || (this.SplineSetsWithAxes.YRange == sender))
				this.EmptyCanvas.YAxis.Range = this.SplineSetsWithAxes.YRange;
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			var item = sender as MenuItem;
			// EditItem throws ArgumentException when no canvas carries this key.
			EditItem(GetItemKey(item));
		}

		private void OnDeactivateEditor(object sender, ExecutedRoutedEventArgs e)
		{
			// NOTE: the canvases handle the PreviewMouseRightButtonDown events, which preventsthe GraphsSplineSetsWithAxesEditor
			// handling the event. Theerefore, this handler is attached to particular graph

			ActivateCanvas(EmptyCanvas);
			// Marking it handled stops the BrowseBack command from routing further.
			e.Handled = true;
		}

		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			PrepareContextMenu();
		}
	}
}
