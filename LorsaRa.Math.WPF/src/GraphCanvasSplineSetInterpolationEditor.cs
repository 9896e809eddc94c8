using System;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using LorsaRa.Common.Events;
using LorsaRa.Common.Collections;
using LorsaRa.UI.WPF;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using System.Windows.Controls.Primitives;

namespace LorsaRa.Math.WPF;

/// <summary>
/// An editor for multiple spline interpolations
/// </summary>
public class GraphCanvasSplineSetInterpolationEditor : GraphCanvasSplineInterpolationsEditor
{
	/// <summary>
	/// Gets or sets a SplineSetInterpolation
	/// </summary>
	public static readonly DependencyProperty SplineSetProperty = DependencyProperty.Register("SplineSet", typeof(SplineSetInterpolation), typeof(GraphCanvasSplineSetInterpolationEditor), new UIPropertyMetadata(null, OnSplineSetChanged));

	/// <summary>
	/// Command to add a set of splines to existing splines
	/// </summary>
	public static readonly RoutedUICommand AddInterpolatedSplineCommand = new RoutedUICommand(LorsaRa.Math.WPF.Properties.Resources.GraphCanvasSplineSetInterpolationEditor_AddInterpolatedSpline, "AddInterpolatedSpline", typeof(GraphCanvasSplineSetInterpolationEditor));

	/// <summary>
	/// Static ctor, adds input bindings
	/// </summary>
	static GraphCanvasSplineSetInterpolationEditor()
	{
		AddInterpolatedSplineCommand.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));
		AddInterpolatedSplineCommand.InputGestures.Add(new MouseGesture(MouseAction.LeftClick, ModifierKeys.Control));
	}

	#region ctor

	/// <summary>
	/// Creates the GraphCanvasSplineSetInterpolationEditor
	/// </summary>
	public GraphCanvasSplineSetInterpolationEditor() : base()
	{
		PointsEditor.IsVisibleChanged += PointsEditor_IsVisibleChanged;

		_addInterpolatedSplineEditor = new GraphCanvasSplineSetInterpolationAddItemEditor(this);
		_addInterpolatedSplineEditorPopup = _addInterpolatedSplineEditor.ToPopup(null, false, null, false, true, true);
		_addInterpolatedSplineEditorPopup.Placement = PlacementMode.Relative;

		CommandBindings.Add(new CommandBinding(AddInterpolatedSplineCommand, OnAddInterpolatedSpline, OnCanAddInterpolatedSpline));
	}

	#endregion

	#region Public

	/// <summary>
	/// Is raised when SplineSet changed
	/// </summary>
	public event EventHandler? SplineSetChanged;

	/// <summary>
	/// Raises the SplineSetChanged event
	/// </summary>
	protected virtual void OnSplineSetChanged()
	{
		SplineSetChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Gets the dependency values collection
	/// </summary>
	public SplineSetInterpolation? SplineSet
	{
		get { return (SplineSetInterpolation )GetValue(SplineSetProperty); }
		set { SetValue(SplineSetProperty, value); }
	}

	/// <summary>
	/// Adds a spline based on function value
	/// </summary>
	public void AddInterpolatedSpline(double value)
	{
		IsSplineSetValid(true);
		// The cast selects the value-based Evaluate overload of the set.
		SplineSet!.Items.Add(((Function1<double, SplineSetItem>)SplineSet).Evaluate(value));
	}

	/// <summary>
	/// Adds a spline based on a point coordinates
	/// </summary>
	public void AddInterpolatedSpline(Vector2 point)
	{
		IsSplineSetValid(true);
		SplineSet!.Items.Add(SplineSet.Evaluate(point));
	}

	/// <summary>
	/// Adds a spline based on the values in AddInterpolatedSplineEditor
	/// </summary>
	public void AddInterpolatedSpline(double? value, Vector2? point)
	{
		// Throws NotSupportedException when there is no set or it has too few items; otherwise
		// only pre-fills and opens the popup, and the spline is added from there.
		IsSplineSetValid(true);
		if (value.HasValue)
			_addInterpolatedSplineEditor.Value = value.Value;
		if (point.HasValue)
			_addInterpolatedSplineEditor.Point = point.Value;
		AddInterpolatedSplineEditorPopup.IsOpen = true;
	}

	/// <summary>
	/// Sets AllowSplineExtrapolation of the spline set from the user/UI values.
	/// </summary>
	public override void SetAllowExtrapolation()
	{
		if(SplineSet != null)
		{
			bool oldValue = _skipSynchronization;
			try
			{
				// Setting the set's flag raises a property change that would call
				// SynchronizeAllowExtrapolation back into this editor; the flag and the deferred
				// item creation stop that loop and a rebuild on every change.
				_skipSynchronization = true;
				using (DeferCreateItems())
				{
					SplineSet.AllowSplineExtrapolation = AllowExtrapolation;
				}
			}
			finally
			{
				_skipSynchronization = oldValue;
			}
		}
	}

	#endregion
	#region Protected

	/// <summary>
	/// Receives weak events
	/// </summary>
	/// <remarks>
	/// This method is defined by the <see cref="IWeakEventListener"/> interface.
	/// </remarks>
	protected override bool DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
	{
		if (base.DoReceiveWeakEvent(managerType, sender, e))
			return true;
		if (managerType == typeof(PropertyChangedEventManager))
		{
			if (sender == SplineSet)
			{
				SplineSet_PropertyChanged(sender, e as PropertyChangedEventArgs);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the add interpolated spline popup instance
	/// </summary>
	protected Popup AddInterpolatedSplineEditorPopup
	{
		get
		{
			// The popup is attached to Children lazily, on first use.
			if (!Children.Contains(_addInterpolatedSplineEditorPopup))
				Children.Add(_addInterpolatedSplineEditorPopup);
			return _addInterpolatedSplineEditorPopup;
		}
	}

	/// <summary>
	/// Responds to the event of mouse is up
	/// </summary>
	protected override void OnMouseUp(MouseButtonEventArgs e)
	{
		base.OnMouseUp(e);
	}

	/// <summary>
	/// Prepares context menu
	/// </summary>
	protected override void DoPrepareContextMenu()
	{
		base.DoPrepareContextMenu();

		MenuItem addInterpolatedSpline = new MenuItem();
		addInterpolatedSpline.Command = AddInterpolatedSplineCommand;
		addInterpolatedSpline.CommandTarget = this;
		// The new items are placed right after their related base menu items, which must be
		// present in the menu prepared by the base class.
		ContextMenu!.Items.Insert(ContextMenu.Items.IndexOf(_newSplineMenuItem) + 1, addInterpolatedSpline);

		MenuItem splineSetExtrapolation = new MenuItem();
		splineSetExtrapolation.IsCheckable = true;
		splineSetExtrapolation.Header = LorsaRa.Math.WPF.Properties.Resources.GraphCanvasSplineSetInterpolationEditor_AllowExtrapolation;
		Binding binding = new Binding("SplineSet.AllowSplineSetExtrapolation");
		binding.Source = this;
		splineSetExtrapolation.SetBinding(MenuItem.IsCheckedProperty, binding);
		ContextMenu!.Items.Insert(ContextMenu.Items.IndexOf(_allowExtrapolationMenuItem) + 1, splineSetExtrapolation);
	}

	/// <summary>
	/// Creates the items of the control
	/// </summary>
	protected override void DoCreateItems()
	{
		base.DoCreateItems();

		if(SplineSet != null)
			SynchronizeSplines(false);
	}

	/// <summary>
	/// Creates the spline factories objects
	/// </summary>
	protected override void CreateSplineFactories()
	{
		// The handler is detached while factories are replaced so the assignments below do not
		// re-enter this method through SplineFactories_Changed.
		SplineFactories.PropertyChanged -= SplineFactories_Changed;
		base.CreateSplineFactories();
		// Each factory not already of the set type is wrapped in a SplineSetGraphItemFactory; the
		// check keeps a second call from wrapping them again.
		for (int fi = SplineFactories.Count - 1; fi >= 0; fi--)
		{
			if (!(SplineFactories[fi] is SplineSetGraphItemFactory))
				SplineFactories[fi] = new SplineSetGraphItemFactory(SplineFactories[fi], 1);
		}
		SplineFactories.PropertyChanged += SplineFactories_Changed;
	}

	/// <summary>
	/// Whether the SplineSet is valid
	/// </summary>
	protected bool IsSplineSetValid(bool throwException)
	{
		if (SplineSet == null)
		{
			if (throwException)
				throw new NotSupportedException("SplineSet must be non-null.");
			return false;
		}

		// Reading HasEnoughItems runs with synchronization suppressed, so change notifications it
		// may raise do not trigger a resync during validation.
		bool oldSkip = _skipSynchronization;
		_skipSynchronization = true;
		// Adding an interpolated spline requires the set to have enough items to interpolate from;
		// the command is disabled otherwise.
		bool isValid = SplineSet.HasEnoughItems;
		_skipSynchronization = oldSkip;

		if (!isValid)
		{
			if (throwException)
				throw new NotSupportedException("SplineSet does not have enough items.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recreates the specified function
	/// </summary>
	protected override void RecreateFunction(GraphItemFunction function)
	{
		base.RecreateFunction(function);
		SynchronizeSplines(false);
	}

	#endregion
	#region Private

	/// <summary>
	/// Raised when the SplineSet property value changed
	/// </summary>
	private static void OnSplineSetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		GraphCanvasSplineSetInterpolationEditor? cse = d as GraphCanvasSplineSetInterpolationEditor;

		// The handlers move from the old set to the new one so only the current set drives this
		// editor; property changes use a weak listener, item changes a strong handler.
		if (e.OldValue is SplineSetInterpolation)
		{
			SplineSetInterpolation oldValue = (e.OldValue as SplineSetInterpolation)!;
			oldValue.Items.PropertyChanged -= cse!.SplineSet_ItemsChanged;
			PropertyChangedEventManager.RemoveListener(oldValue, cse, string.Empty);
		}

		if (e.NewValue is SplineSetInterpolation)
		{
			SplineSetInterpolation newValue = (e.NewValue as SplineSetInterpolation)!;
			newValue.Items.PropertyChanged += cse!.SplineSet_ItemsChanged;
			PropertyChangedEventManager.AddListener(newValue, cse, string.Empty);
		}

		// Extrapolation is synced before the splines so the functions rebuilt next see the new
		// set's setting.
		cse!.SynchronizeAllowExtrapolation();
		// A new set always replaces the editor's functions (set to editor), unless the points
		// editor is visible or synchronization is suppressed.
		cse.SynchronizeSplines(true);
		cse.OnSplineSetChanged();
	}

	/// <summary>
	/// Responds to the event of Add interpolated spline command
	/// </summary>
	private void OnAddInterpolatedSpline(object sender, ExecutedRoutedEventArgs e)
	{
		// The location of the last mouse-up, converted to axes coordinates, pre-fills the add
		// editor; with no such point only the popup opens.
		Point? firstInterestingPoint = MouseUpPoint;
		Point? axesPoint = firstInterestingPoint == null ? null : GetAxesPointFromCanvas(firstInterestingPoint.Value);
		Vector2? point = axesPoint == null ? null : new Vector2(axesPoint.Value.X, axesPoint.Value.Y);
		AddInterpolatedSpline(null, point);
	}

	/// <summary>
	/// Checks whether the Add interpolated spline command can execute
	/// </summary>
	private void OnCanAddInterpolatedSpline(object sender, CanExecuteRoutedEventArgs e)
	{
		e.CanExecute = IsSplineSetValid(false);
	}

	/// <summary>
	/// Raised when the splines items changed
	/// </summary>
	private void SplineSet_ItemsChanged(object? sender, EventArgs e)
	{
		// Only indexed item changes trigger a resync from the set to the editor; other
		// notifications from the collection are ignored.
		if (e is IndexedItemsChangedEventArgs<int>)
			SynchronizeSplines(true);
	}

	/// <summary>
	/// Raised when a property of the spline set object changed
	/// </summary>
	private void SplineSet_PropertyChanged(object sender, PropertyChangedEventArgs? e)
	{
		if (e!.PropertyName == nameof(SplineSetInterpolation.AllowSplineExtrapolation))
			SynchronizeAllowExtrapolation();
	}

	/// <summary>
	/// Raised when a property of the spline factories collection changed
	/// </summary>
	private void SplineFactories_Changed(object? sender, EventArgs e)
	{
		if (e is IndexedItemsChangedEventArgs<int>)
			CreateSplineFactories();
	}

	/// <summary>
	/// Raised when a property of the points editor changed
	/// </summary>
	private void PointsEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (!PointsEditor.IsVisible)
			SynchronizeSplines(false);
	}

	/// <summary>
	/// Synchronizes the spline editor with the spline set or vice versa.
	/// </summary>
	/// <param name="toSplinesEditor">True, if we are synchronizing from the set to the editor. False, if we are synchronizing from the editor to the set.</param>
	private void SynchronizeSplines(bool toSplinesEditor)
	{
		// Synchronization is skipped while the points editor is visible, so edits in progress are
		// not overwritten; PointsEditor_IsVisibleChanged syncs editor to set once it hides.
		if (_skipSynchronization || PointsEditor.IsVisible)
			return;
		try
		{
			_skipSynchronization = true;
			if (toSplinesEditor)
			{
				using (DeferCreateItems())
				{
					// The editor's functions are rebuilt from scratch, so any function that is not
					// a set item is dropped when syncing from the set.
					Functions.Clear();
					if (SplineSet != null)
					{
						foreach (SplineSetItem item in SplineSet.Items)
						{
							GraphItemFunction f = new GraphItemFunction(item.Spline, item, null);
							Functions.Add(f);
						}
					}
				}
				return;
			}

			// to the set
			if (SplineSet == null)
				SplineSet = new SplineSetInterpolation();
			// Detaching the handler while the set is rebuilt keeps the Clear and Add calls below
			// from firing SplineSet_ItemsChanged, which would otherwise push the half-rebuilt set
			// back into the editor.
			SplineSet.Items.PropertyChanged -= SplineSet_ItemsChanged;
			SplineSet.Items.Clear();
			// Only functions whose Function is a SplineInterpolation become set items; any other
			// function stays on the canvas but is absent from the set.
			foreach (GraphItemFunction f in Functions)
			{
				if (f.Function is SplineInterpolation)
				{
					// Functions created in the editor carry no SplineSetItem yet; wrapping them
					// here and storing the item in Info lets the next sync reuse the same item
					// instead of creating a new one.
					if (!(f.Info is SplineSetItem))
						f.Info = new SplineSetItem(f.Function as SplineInterpolation, 0.0);
					SplineSetItem item = (f.Info as SplineSetItem)!;
					SplineSet.Items.Add(item);
				}
			}
			SplineSet.Items.PropertyChanged += SplineSet_ItemsChanged;
		}
		finally
		{
			// The flag is reset to false, not restored, so a caller that had already set it finds
			// it cleared after this returns.
			_skipSynchronization = false;
		}
	}

	/// <summary>
	/// Synchronizes the Allow extrapolation setting from the set to the editor or vice versa.
	/// </summary>
	private void SynchronizeAllowExtrapolation()
	{
		if (SplineSet != null)
		{
			bool oldValue = _skipSynchronization;
			_skipSynchronization = true;
			AllowExtrapolation = SplineSet.AllowSplineExtrapolation;
			_skipSynchronization = oldValue;
		}
	}

	/// <summary>
	/// Whether synchronization between the editor and the spline set is suppressed
	/// </summary>
	private bool _skipSynchronization = false;

	/// <summary>
	/// The add interpolated spline editor
	/// </summary>
	private GraphCanvasSplineSetInterpolationAddItemEditor? _addInterpolatedSplineEditor = null;

	/// <summary>
	/// The add interpolated spline popup
	/// </summary>
	private Popup? _addInterpolatedSplineEditorPopup = null;

	#endregion
}
