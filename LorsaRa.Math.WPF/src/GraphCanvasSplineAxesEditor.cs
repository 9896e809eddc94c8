/*
 * Extends an axes canvas so the X or Y axis's mapping function can be edited as a spline.
 * Right-click commands act on the axis under the mouse: Properties opens a popup holding a
 * GraphCanvasSplineAxisEditor, and the spline command loads the axis's spline into a
 * GraphCanvasSplineInterpolationsEditor sub-canvas that has its own axes canvas. SynchronizeAxis
 * copies in both directions: into the editor when editing starts, and back to the axis whenever
 * the editor finishes syncing its points or its function reports a change. _edittedItem marks the
 * axis being edited, and while it is null the editor's events leave every axis alone. The Back
 * command hides the editor and ends editing.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Math.Functions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;
using System.Windows.Controls.Primitives;

namespace LorsaRa.Math.WPF
{
	////////////////////////////////////////////////////////////////////////////////////
	/// <remarks>
	/// Convenience implementation of GraphCanvasAxes that allows an axis to become
	/// spline interpolation editable.
	/// The editing is based by computing a GraphCanvasSplineAxisEditor and 
	/// a GraphCanvasAxes that works with it to display and edit an axis's spline Points.
	/// This means that
	/// - multiple GraphCanvasSplineAxesEditors referencing the same axis will probably not
	/// work fine
	/// - the GraphCanvasAxes image corresponding to the axis should be removed while
	/// editting an axis spline because its spline is changing and its image not
	/// updated.
	/// - an axis's spline editor GraphCanvasAxes is only visible when
	/// the image corresponding to the axis is editable
	/// </remarks>
	/// 
	public class GraphCanvasSplineAxesEditor : GraphCanvasAxes
	{
		#region Constructors

		public GraphCanvasSplineAxesEditor()
		{
			_axisEditor = new GraphCanvasSplineAxisEditor(this) ;
			_axisEditorPopup = _axisEditor.ToPopup(null, false, null, false, true, true) ;
			_axisEditorPopup.Placement = PlacementMode.Mouse ;

			_axisSplineEditorAxes = new GraphCanvasAxes() ;
			_axisSplineEditor = new GraphCanvasSplineInterpolationsEditor() ;
			// Synchronizing clears the edited axis's function and Synchronized writes the editor's
			// spline back, so the axis has no function for the duration of each sync.
			_axisSplineEditor.EdittedSplinePointsSynchronizing +=
				OnAxisSplineEditorEdittedSplinePointsSynchronizing ;
			_axisSplineEditor.EdittedSplinePointsSynchronized +=
				OnAxisSplineEditorEdittedSplinePointsSynchronized ;

			_axisSplineEditor.Visibility = Visibility.Collapsed ;

			// The axes canvas takes its Visibility from the spline editor through this binding, so
			// collapsing the editor above also hides the axes, and later showing or hiding the
			// editor toggles both together.
			var axisSplineEditorAxesBinding = new Binding("Visibility") ;
			axisSplineEditorAxesBinding.Source = _axisSplineEditor ;
			_axisSplineEditorAxes.SetBinding(UIElement.VisibilityProperty, axisSplineEditorAxesBinding) ;
			_axisSplineEditorAxes.BindAxes(_axisSplineEditor) ;
			_axisSplineEditorAxes.IsVisibleChanged +=
				OnAxisSplineEditorAxesIsVisibleChanged ;

			// The Back item sends BrowseBack to this control, whose command binding below ends
			// spline editing.
			_axisSplineEditor.ContextMenu.Items.Add(new Separator()) ;

			var gotoParentMenuItem = new MenuItem() ;
			gotoParentMenuItem.Header = ResourceValue<string>.GetValue("Back") ;
			gotoParentMenuItem.Command = NavigationCommands.BrowseBack ;
			gotoParentMenuItem.CommandTarget = this ;
			_axisSplineEditor.ContextMenu.Items.Add(gotoParentMenuItem) ;

			CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack,
				OnEndAxisSplineEditting)) ;
			// Properties and the spline command share OnCanEditItem, so both are disabled unless
			// an axis lies under the last mouse-up point.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties,
				OnEditItem, OnCanEditItem)) ;
			CommandBindings.Add(new CommandBinding(EditAxisSplineCommand,
				OnEditAxisSpline, OnCanEditItem)) ;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns a new array on each call, with the spline editor's axes first and the editor
		/// second.
		/// </summary>
		public override GraphCanvas[] SubCanvases
		{
			get
			{
				return new GraphCanvas[] { AxisSplineEditorAxes, AxisSplineEditor } ;
			}
		}

		/// <summary>
		/// Inverse range for the X axis used when spline editing starts without an explicit range;
		/// if null, GetAxisRequiredInverseRange falls through to the axis's own InverseRange.
		/// </summary>
		public IInterval<double> XAxisRequiredInverseRange
		{
			get
			{
				return (IInterval<double>)GetValue(XAxisRequiredInverseRangeProperty) ;
			}
			set
			{
				SetValue(XAxisRequiredInverseRangeProperty, value) ;
			}
		}

		public IInterval<double> YAxisRequiredInverseRange
		{
			get
			{
				return (IInterval<double>)GetValue(YAxisRequiredInverseRangeProperty) ;
			}
			set
			{
				SetValue(YAxisRequiredInverseRangeProperty, value) ;
			}
		}

		/// <summary>
		/// Defaults to true; each change rebuilds the items, adding or dropping the tick points
		/// taken from the axes' splines.
		/// </summary>
		public bool ShowAxesPointsDefinedBySpline
		{
			get
			{
				return (bool)GetValue(ShowAxesPointsDefinedBySplineProperty) ;
			}
			set
			{
				SetValue(ShowAxesPointsDefinedBySplineProperty, value) ;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Points the popup editor at the axis and opens it; only XAxis or YAxis is accepted.
		/// </summary>
		public void EditAxis(Axis axis)
		{
			if (axis == null)
				throw new ArgumentNullException("axis") ;
			if (!IsXYAxis(axis))
				throw new ArgumentException(
					"Axis is neither XAxis nor YAxis.", "axis") ;

			_axisEditor.Axis = axis ;
			AxisEditorPopup.OpenAndFocus() ;
		}

		/// <summary>
		/// _edittedItem is cleared before synchronizing so any sync or property-change events
		/// raised while the spline is loaded are ignored rather than written back to the axis. Only
		/// after that is the axis marked as edited and the editor shown. A null or non-XY axis
		/// throws from SynchronizeAxis with editing still off.
		/// </summary>
		public void EditAxisSpline(Axis axis, IInterval<double> requiredInverseRange)
		{
			_edittedItem = null ;
			SynchronizeAxis(axis, requiredInverseRange, true) ;
			_edittedItem = axis ;
			AxisSplineEditor.Visibility = Visibility.Visible ;
		}

		/// <summary>
		/// Picks the range in this order: the argument if not null, else XAxisRequiredInverseRange
		/// or YAxisRequiredInverseRange for the matching axis, else axis.InverseRange. For example,
		/// YAxis with no argument and YAxisRequiredInverseRange unset yields YAxis.InverseRange.
		/// </summary>
		public IInterval<double> GetAxisRequiredInverseRange(Axis axis,
			IInterval<double> requiredInverseRange)
		{
			if (axis == null)
				throw new ArgumentNullException("axis") ;
			if (!IsXYAxis(axis))
				throw new ArgumentException(
					"Axis is neither XAxis nor YAxis.", "axis") ;

			var isAxisX = (axis == XAxis) ;
			if (requiredInverseRange == null)
			{
				requiredInverseRange = isAxisX ?
					XAxisRequiredInverseRange : YAxisRequiredInverseRange ;

				if (requiredInverseRange == null)
					requiredInverseRange = axis.InverseRange ;
			}
			return requiredInverseRange ;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs for the Back item; collapsing the editor also hides its axes through the visibility
		/// binding, and clearing _edittedItem stops later editor events from touching the axis.
		/// </summary>
		private void OnEndAxisSplineEditting(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true ;

			AxisSplineEditor.Visibility = Visibility.Collapsed ;
			_edittedItem = null ;
		}

		/// <summary>
		/// Inserts three items at positions 0, 1 and 2, ahead of whatever the menu already holds.
		/// The spline item has no Header, so the MenuItem shows the command's text.
		/// </summary>
		protected override void DoPrepareContextMenu()
		{
			int index = 0 ;

			var propertiesMenuItem = new MenuItem() ;
			propertiesMenuItem.Header = ResourceValue<string>.GetValue("Properties") ;
			propertiesMenuItem.Command = ApplicationCommands.Properties ;
			propertiesMenuItem.CommandTarget = this ;
			ContextMenu.Items.Insert(index++, propertiesMenuItem) ;

			var editAxisSplineMenuItem = new MenuItem() ;
			editAxisSplineMenuItem.Command = EditAxisSplineCommand ;
			editAxisSplineMenuItem.CommandTarget = this ;
			ContextMenu.Items.Insert(index++, editAxisSplineMenuItem) ;

			var showAxesPointsDefinedBySplineMenuItem = new MenuItem() ;
			showAxesPointsDefinedBySplineMenuItem.Header = ResourceValue<string>.GetValue("GraphCanvasSplineAxesEditor_ShowAxisPointsDefinedBySpline") ;
			showAxesPointsDefinedBySplineMenuItem.IsCheckable = true ;
			var showAxesPointsDefinedBySplineBinding = new Binding("ShowAxesPointsDefinedBySpline") ;
			showAxesPointsDefinedBySplineBinding.Source = this ;
			// IsChecked binds two-way by default, so ticking the item sets
			// ShowAxesPointsDefinedBySpline, whose change callback rebuilds the items.
			showAxesPointsDefinedBySplineMenuItem.SetBinding(MenuItem.IsCheckedProperty, showAxesPointsDefinedBySplineBinding) ;
			ContextMenu.Items.Insert(index++, showAxesPointsDefinedBySplineMenuItem) ;
		}

		/// <summary>
		/// XPoints and YPoints are cleared on every rebuild, so they stay empty when the flag is
		/// off. When it is on, they hold the first coordinate of each spline point of each axis
		/// before the base class creates its items.
		/// </summary>
		protected override void DoCreateItems()
		{
			XPoints.Clear() ;
			YPoints.Clear() ;

			if (ShowAxesPointsDefinedBySpline)
			{
				AddAxisPoints(XAxis) ;
				AddAxisPoints(YAxis) ;
			}

			base.DoCreateItems() ;
		}

		/// <summary>
		/// Returns XText or YText for the matching axis, or null for any other axis; it supplies
		/// the labels of the spline editor's axes.
		/// </summary>
		protected virtual object GetAxisSplineAxesText(Axis axis)
		{
			object text = null ;
			if (XAxis == axis)
				text = XText ;
			if (YAxis == axis)
				text = YText ;
			return text ;
		}

		/// <summary>
		/// After the base class, this handles property changes from the GraphItemFunction
		/// registered in SynchronizeAxis; all other events return false.
		/// </summary>
		protected override bool DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (base.DoReceiveWeakEvent(managerType, sender, e))
				return true ;

			if (managerType == typeof(PropertyChangedEventManager))
			{
				if (sender is GraphItemFunction)
				{
					OnFunctionPropertyChanged(sender, e as PropertyChangedEventArgs) ;
					return true ;
				}

			}
			return false ;
		}

		private void OnEditItem(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true ;

			var axis = GetAxis(MouseUpElement, MouseUpPoint) ;
			EditAxis(axis) ;
		}

		/// <summary>
		/// Uses the same axis lookup as the execute handlers, so those handlers only run when the
		/// axis is non-null.
		/// </summary>
		private void OnCanEditItem(object sender, CanExecuteRoutedEventArgs e)
		{
			var axis = GetAxis(MouseUpElement, MouseUpPoint) ;

			e.CanExecute = (axis != null) ;
			e.Handled = true ;
		}

		private void OnEditAxisSpline(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true ;

			var axis = GetAxis(MouseUpElement, MouseUpPoint) ;
			// Passing null makes the range come from GetAxisRequiredInverseRange's fallbacks.
			EditAxisSpline(axis, null) ;
		}

		/// <summary>
		/// Setting the axis function to null here also makes OnFunctionPropertyChanged ignore
		/// changes until Synchronized writes the spline back.
		/// </summary>
		private void OnAxisSplineEditorEdittedSplinePointsSynchronizing(object sender, EventArgs e)
		{
			if (_edittedItem != null)
				_edittedItem.Function = null ;
		}

		private void OnAxisSplineEditorEdittedSplinePointsSynchronized(object sender, EventArgs e)
		{
			if (_edittedItem != null)
				SynchronizeAxis(_edittedItem, null, false) ;
		}

		private void OnFunctionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change named Function is copied, and only while an axis is edited and still
			// has a function, which excludes the span between the Synchronizing and Synchronized
			// events.
			if ((_edittedItem != null) &&
				(_edittedItem.Function != null) &&
				(e.PropertyName == "Function"))
				SynchronizeAxis(_edittedItem, null, false) ;
		}

		/// <summary>
		/// When the spline axes become visible during editing, both of their labels take the edited
		/// axis's text. Any visibility change then rebuilds the items of all canvases in Graphs.
		/// </summary>
		private void OnAxisSplineEditorAxesIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((_edittedItem != null) && (AxisSplineEditorAxes.IsVisible))
			{
				AxisSplineEditorAxes.XText = AxisSplineEditorAxes.YText =
					GetAxisSplineAxesText(_edittedItem) ;
			}
			if (Graphs != null)
				Graphs.CreateCanvasesItems() ;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Copies an axis's spline into the editor when toAxisSplineEditor is true, and otherwise
		/// copies the editor's spline back to the axis. For XAxis the editor's horizontal range is
		/// the required inverse range and its vertical range is the axis range, with the spline
		/// inverted; for YAxis it is the other way round, with the spline as is. Throws for a null
		/// or non-XY axis, or for a function that is not a SplineInterpolation. A
		/// NotSupportedException during copying is shown in an error box instead of being thrown.
		/// </summary>
		private void SynchronizeAxis(Axis axis, IInterval<double> requiredInverseRange,
			bool toAxisSplineEditor)
		{
			if (axis == null)
				throw new ArgumentNullException("axis") ;
			if (!IsXYAxis(axis))
				throw new ArgumentException(
					"Axis is neither XAxis nor YAxis.", "axis") ;
			if ((axis.Function != null) &&
				(!(axis.Function is SplineInterpolation)))
				throw new ArgumentException(
					"Axis.Function must be SplineInterpolation.", "axis") ;

			try
			{
				var isAxisX = (axis == XAxis) ;
				if (toAxisSplineEditor)
				{
					requiredInverseRange = GetAxisRequiredInverseRange(axis, requiredInverseRange) ;

					// The old function's weak listener is removed before clearing, so a discarded
					// function no longer reaches OnFunctionPropertyChanged.
					if (AxisSplineEditor.Functions.Count > 0)
						PropertyChangedEventManager.RemoveListener(
							AxisSplineEditor.Functions[0], this, string.Empty) ;

					AxisSplineEditor.Functions.Clear() ;
					AxisSplineEditor.XAxis.Range = isAxisX ?
						requiredInverseRange : axis.Range ;
					AxisSplineEditor.YAxis.Range = isAxisX ?
						axis.Range : requiredInverseRange ;

					// For YAxis the editor receives the axis's own spline object; for XAxis it
					// receives the result of Invert.
					var spline = axis.Function as SplineInterpolation ;
					var axisHasNoSpline = (spline == null) ;
					if (spline == null)
						spline = CreateAxisSplineFromAxisSplineEditorAxesRanges() ;
					else
						spline = isAxisX ?
							spline.Invert() as SplineInterpolation : spline ;

					spline.Prepare() ;

					var function2D = new GraphItemFunction(spline) ;
					PropertyChangedEventManager.AddListener(function2D, this, string.Empty) ;

					AxisSplineEditor.Functions.Add(function2D) ;

					// A newly created spline is written straight back through the other branch.
					// When the required inverse range and the axis range share endpoints, that
					// line equals the axis's x = y line, and the axis function stays null.
					if (axisHasNoSpline)
						SynchronizeAxis(axis, null, false) ;
				}

				else
				{
					SplineInterpolation spline = null ;
					GraphItemFunction function2D = null ;

					if (AxisSplineEditor.Functions.Count > 0)
					{
						function2D = AxisSplineEditor.Functions[0] ;
						// The listener is detached while the axis is written and reattached at the
						// end, so notifications from function2D in between are not handled here.
						PropertyChangedEventManager.RemoveListener(function2D, this, string.Empty) ;

						spline = function2D.Function as SplineInterpolation ;

						// A two-point linear spline equal to the x = y line over the axis range is
						// stored as null, leaving the axis with no function. For example, if the
						// axis range yields 0 and 10, points (0,0) and (10,10) clear the function.
						if (spline is LinearSplineInterpolation)
						{
							if (spline.Points.Count == 2)
							{
								var axisXIsYLine = CreateAxisXEqualsYSpline(axis) ;
								if ((spline.Points[0] == axisXIsYLine.Points[0]) &&
									(spline.Points[1] == axisXIsYLine.Points[1]))
									spline = null ;
							}
						}

						if (spline != null)
						{
							// Undoes the inversion applied when the X axis spline was loaded.
							if (isAxisX)
							{
								spline = spline.Invert() as SplineInterpolation ;
							}

							spline.Prepare() ;
						}
					}
					// If the editor holds no function, spline stays null and the axis function is
					// cleared.
					axis.Function = spline ;

					if (function2D != null)
						PropertyChangedEventManager.AddListener(
							function2D, this, string.Empty) ;
				}
			}
			catch (NotSupportedException e)
			{
				var text = e.Message ;
				MessageBox.Show(text, null, MessageBoxButton.OK, MessageBoxImage.Error) ;
			}
		}

		/// <summary>
		/// Builds the line y = x through the axis range's lower and upper values; it is used only
		/// to recognise an unchanged default spline.
		/// </summary>
		private LinearSplineInterpolation CreateAxisXEqualsYSpline(Axis axis)
		{
			var min = axis.Range.GetFromValue(double.Epsilon, false) ;
			var max = axis.Range.GetToValue(double.Epsilon, false) ;

			return new LinearSplineInterpolation(new Vector2[]
				{
					new Vector2(min, min),
					new Vector2(max, max)
				}) ;
		}

		/// <summary>
		/// Builds the diagonal of the editor's current ranges, from (x from, y from) to (x to, y
		/// to), as the starting spline for an axis without one.
		/// </summary>
		private LinearSplineInterpolation CreateAxisSplineFromAxisSplineEditorAxesRanges()
		{
			return new LinearSplineInterpolation(new Vector2[]
				{
					new Vector2(AxisSplineEditor.XAxis.Range.GetFromValue(double.Epsilon, false),
						AxisSplineEditor.YAxis.Range.GetFromValue(double.Epsilon, false)),
					new Vector2(AxisSplineEditor.XAxis.Range.GetToValue(double.Epsilon, false),
						AxisSplineEditor.YAxis.Range.GetToValue(double.Epsilon, false))
				}) ;
		}

		/// <summary>
		/// Orders the axis spline's point list in place and returns each point's first coordinate.
		/// Returns null for a non-XY axis, an axis with no spline, or a spline with no points.
		/// </summary>
		private IList<double> GetAxisPointsDefinedBySpline(Axis axis)
		{
			if (!IsXYAxis(axis))
				return null ;

			var spline = axis.Function as SplineInterpolation ;
			if (spline == null)
				return null ;

			spline.Points.Order(true) ;
			if (spline.Points.Count == 0)
				return null ;

			var points = new List<double>(spline.Points.Count) ;
			foreach (var point in spline.Points)
				points.Add(point.X1) ;
			return points ;
		}

		/// <summary>
		/// Appends to XPoints or YPoints, and adds nothing for a non-XY axis or one without spline
		/// points.
		/// </summary>
		private void AddAxisPoints(Axis axis)
		{
			if (!IsXYAxis(axis))
				return ;

			var points = GetAxisPointsDefinedBySpline(axis) ;

			IList<double> axisPoints ;
			if (axis == XAxis)
				axisPoints = XPoints ;
			else
				axisPoints = YPoints ;

			if (points != null)
			{
				foreach (var point in points)
					axisPoints.Add(point) ;
			}
		}

		#endregion

		#region Attached Properties

		/// <summary>
		/// Rebuilds the items so DoCreateItems refills XPoints and YPoints for the new value.
		/// </summary>
		private static void OnShowAxesPointsDefinedBySplineChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			((d as GraphCanvasSplineAxesEditor)).CreateItems() ;
		}

		#endregion

		#region Fields

		public static readonly DependencyProperty XAxisRequiredInverseRangeProperty = DependencyProperty.Register(
			"XAxisRequiredInverseRange", typeof(IInterval<double>), typeof(GraphCanvasSplineAxesEditor), null) ;

		public static readonly DependencyProperty YAxisRequiredInverseRangeProperty = DependencyProperty.Register(
			"YAxisRequiredInverseRange", typeof(IInterval<double>), typeof(GraphCanvasSplineAxesEditor), null) ;

		public static readonly DependencyProperty ShowAxesPointsDefinedBySplineProperty = DependencyProperty.Register(
			"ShowAxesPointsDefinedBySpline", typeof(bool), typeof(GraphCanvasSplineAxesEditor),
			new UIPropertyMetadata(true, OnShowAxesPointsDefinedBySplineChanged)) ;

		/// <summary>
		/// Command for the edit-spline menu item; its text comes from resources and serves as the
		/// item's header.
		/// </summary>
		public static readonly RoutedUICommand EditAxisSplineCommand =
			new RoutedUICommand(ResourceValue<string>.GetValue("GraphCanvasSplineAxesEditor_EditAxisSpline"),
				"EditAxisSpline", typeof(GraphCanvasSplineAxesEditor)) ;

        private Popup _axisEditorPopup ;
        private GraphCanvasSplineAxisEditor _axisEditor ;
        private GraphCanvasAxes _axisSplineEditorAxes ;
        private GraphCanvasSplineInterpolationsEditor _axisSplineEditor ;
        /// <summary>
        /// Holds the axis whose spline is in the editor. It is null when not editing and during
        /// loading in EditAxisSpline, which keeps the editor's events from writing to any axis.
        /// </summary>
        private Axis _edittedItem ;

        #endregion

        #region Protected Properties

        protected Popup AxisEditorPopup
		{
			get
			{
				return _axisEditorPopup ;
			}
		}

		protected GraphCanvasAxes AxisSplineEditorAxes
		{
			get
			{
				return _axisSplineEditorAxes ;
			}
		}

		protected GraphCanvasSplineInterpolationsEditor AxisSplineEditor
		{
			get
			{
				return _axisSplineEditor ;
			}
		}

		#endregion
	}
}
