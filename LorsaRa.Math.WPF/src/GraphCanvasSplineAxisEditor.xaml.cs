/*
 * Provides a user control for one axis, opened in the parent's popup, that shows the axis label
 * and its inverse ranges and forwards edits to the parent and the axis. Setting Axis moves the
 * weak PropertyChanged subscription to the new axis and reloads the fields through SetupAxis.
 * After that, axis changes whose name starts with Range refresh the ranges, and changes inside the
 * InverseRange object are pushed to Axis.InverseRange. Its handlers either send the axis to the
 * parent for spline editing or clear the axis function.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Math.Functions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.Math.WPF
{
	////////////////////////////////////////////////////////////////////////////////////

	/// <remarks>
	/// Allows to modify the interpolation function of an axis.
	/// </remarks>
	/// 
	public partial class GraphCanvasSplineAxisEditor : UserControl, IWeakEventListener
	{
		#region Constructors

		/// <summary>
		/// The owner is required because SetupAxis, OnEditFunction and OnAxisChanged call back into
		/// it.
		/// </summary>
		public GraphCanvasSplineAxisEditor(GraphCanvasSplineAxesEditor axesEditor)
		{
			if (axesEditor == null)
				throw new ArgumentNullException("axesEditor") ;
			_axesEditor = axesEditor ;

			InitializeComponent() ;
		}

		#endregion

		#region Properties

		public GraphCanvasSplineAxesEditor AxesEditor
		{
			get
			{
				return _axesEditor ;
			}
		}

		public Axis Axis
		{
			get
			{
				return (Axis)GetValue(AxisProperty) ;
			}
			set
			{
				SetValue(AxisProperty, value) ;
			}
		}

		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty) ;
			}
			set
			{
				SetValue(TextProperty, value) ;
			}
		}

		public IInterval<double> InverseRange
		{
			get
			{
				return (IInterval<double>)GetValue(InverseRangeProperty) ;
			}
			set
			{
				SetValue(InverseRangeProperty, value) ;
			}
		}

		public IInterval<double> RequiredInverseRange
		{
			get
			{
				return (IInterval<double>)GetValue(RequiredInverseRangeProperty) ;
			}
			set
			{
				SetValue(RequiredInverseRangeProperty, value) ;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Dispatches by comparing the sender with the current InverseRange and Axis objects; any
		/// other sender or manager throws InvalidOperationException instead of returning false.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(PropertyChangedEventManager))
			{
				if (sender == InverseRange)
				{
					OnInverseRangeChanged(sender, e as PropertyChangedEventArgs) ;
					return true ;
				}
				if (sender == Axis)
				{
					OnAxisChanged(sender, e as PropertyChangedEventArgs) ;
					return true ;
				}
			}
			throw new InvalidOperationException(
				string.Format("No weak event listener defined for weak event manager of {0} type", managerType)) ;
		}

		#endregion

		#region Event Handlers

		private void OnEditFunction(object sender, RoutedEventArgs e)
		{
			if (Axis == null)
				return ;

			// Passes the range last computed here, so the parent skips its own fallbacks.
			AxesEditor.EditAxisSpline(Axis, RequiredInverseRange) ;
		}

		private void OnSetDefaultFunction(object sender, RoutedEventArgs e)
		{
			if (Axis == null)
				return ;

			// A null function leaves the axis without a spline, the same state SynchronizeAxis
			// stores for an unchanged x = y line.
			Axis.Function = null ;
		}

		/// <summary>
		/// Assigning Axis.InverseRange may make the axis raise a change whose name starts with
		/// Range, which would replace InverseRange in OnAxisChanged; the final line restores the
		/// value read first.
		/// </summary>
		private void OnInverseRangeChanged(object sender, PropertyChangedEventArgs e)
		{
			var inverseRange = InverseRange ;
			Axis.InverseRange = inverseRange ;
			InverseRange = inverseRange ;
		}

		private void OnAxisChanged(object sender, PropertyChangedEventArgs e)
		{
			// Both ranges are reloaded from the axis and the parent only for property names
			// beginning with Range.
			if (e.PropertyName.StartsWith("Range"))
			{
				InverseRange = Axis.InverseRange ;
				RequiredInverseRange = AxesEditor.GetAxisRequiredInverseRange(
					Axis, null) ;
			}
		}

		#endregion

		#region Utilities

		private void SetupAxis()
		{
			// Reset before the check, so a null or non-XY axis leaves the text and both
			// ranges cleared.
			Text = null ;
			RequiredInverseRange = null ;
			InverseRange = null ;
			if (!AxesEditor.IsXYAxis(Axis))
				return ;

			// Text follows the parent's XText or YText, depending on which axis this is.
			var binding = new Binding((Axis == AxesEditor.XAxis) ?
				"XText" : "YText") ;
			binding.Source = AxesEditor ;
			binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged ;
			SetBinding(GraphCanvasSplineAxisEditor.TextProperty, binding) ;

			InverseRange = Axis.InverseRange ;
			RequiredInverseRange = AxesEditor.GetAxisRequiredInverseRange(
				Axis, null) ;
		}
		#endregion

		#region Attached Properties

		private static void OnInverseRangeChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var editor = d as GraphCanvasSplineAxisEditor ;
			// The interval's PropertyChanged subscription moves from the old value to the new one
			// with an empty name, which covers all properties; values without
			// INotifyPropertyChanged are simply not watched.
			if (e.OldValue is INotifyPropertyChanged)
				PropertyChangedEventManager.RemoveListener(
					e.OldValue as INotifyPropertyChanged, editor, string.Empty) ;

			if (e.NewValue is INotifyPropertyChanged)
				PropertyChangedEventManager.AddListener(
					e.NewValue as INotifyPropertyChanged, editor, string.Empty) ;
		}

		private static void OnAxisChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var editor = d as GraphCanvasSplineAxisEditor ;

			if (e.OldValue is INotifyPropertyChanged)
				PropertyChangedEventManager.RemoveListener(
					e.OldValue as INotifyPropertyChanged, editor, string.Empty) ;

			if (e.NewValue is INotifyPropertyChanged)
				PropertyChangedEventManager.AddListener(
					e.NewValue as INotifyPropertyChanged, editor, string.Empty) ;

			// Subscriptions are switched first, and then SetupAxis reloads the text and ranges for
			// the new axis, clearing them when the axis is null.
			editor.SetupAxis() ;
		}

		#endregion

		#region Fields

		public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
			"Axis", typeof(Axis), typeof(GraphCanvasSplineAxisEditor),
			new UIPropertyMetadata(OnAxisChanged)) ;

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(GraphCanvasSplineAxisEditor)) ;

		public static readonly DependencyProperty InverseRangeProperty = DependencyProperty.Register(
			"InverseRange", typeof(IInterval<double>), typeof(GraphCanvasSplineAxisEditor),
			new PropertyMetadata(OnInverseRangeChanged)) ;

		public static readonly DependencyProperty RequiredInverseRangeProperty = DependencyProperty.Register(
			"RequiredInverseRange", typeof(IInterval<double>), typeof(GraphCanvasSplineAxisEditor), null) ;

		#endregion

		/// <summary>
		/// Owner passed to the constructor; it is never null.
		/// </summary>
		readonly GraphCanvasSplineAxesEditor _axesEditor ;
	}
}
