using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.UI;
using LorsaRa.UI.WPF.MVVM;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace LorsaRa.UI.WPF.Containments
{
	/// <summary>
	/// Represents the view model of the interval editor.
	/// </summary>
	/// <typeparam name="T">The type of the value within the Range.</typeparam>
	public class IntervalEditorViewModel<T> : ViewModelBase<IIntervalWritable<T>>
	{
		/// <summary>
		/// Gets the command for toggling IncludingFrom state of the current Range.
		/// </summary>
		public ICommand IncludingFromCommand
		{
			get
			{
				return this["IncludingFromCommand"];
			}
		}

		/// <summary>
		/// Gets the command for toggling IncludingTo state of the current Range.
		/// </summary>
		public ICommand IncludingToCommand
		{
			get
			{
				return this["IncludingToCommand"];
			}
		}

		public static DependencyProperty ValueConverterProperty = DependencyProperty.Register("ValueConverter", typeof(IValueConverter), typeof(IntervalEditorViewModel<T>), new PropertyMetadata(OnValueConverterChanged));
		public IValueConverter ValueConverter
		{
			get
			{
				return (IValueConverter)GetValue(ValueConverterProperty);
			}
			set
			{
				SetValue(ValueConverterProperty, value);
			}
		}

		/// <summary>
		/// Holds the lower bound as shown in the editor, bound two-way to Model.FromValue through
		/// the converter.
		/// </summary>
		public static readonly DependencyProperty FromValueProperty = DependencyProperty.Register("FromValue", typeof(object), typeof(IntervalEditorViewModel<T>));
		public object FromValue
		{
			get
			{
				return GetValue(FromValueProperty);
			}
			set
			{
				SetValue(FromValueProperty, value);
			}
		}

		public static readonly DependencyProperty ToValueProperty = DependencyProperty.Register("ToValue", typeof(object), typeof(IntervalEditorViewModel<T>));
		public object ToValue
		{
			get
			{
				return GetValue(ToValueProperty);
			}
			set
			{
				SetValue(ToValueProperty, value);
			}
		}

		/// <summary>
		/// Adds the commands for toggling the including states of the current Range.
		/// </summary>
		protected override void InitCommands()
		{
			// Both toggles are enabled only while a model is present, and both use the same label
			// resource.
			Commands.Add(() => Model.IncludingFrom = !Model.IncludingFrom, () => HasModel, "IncludingFromCommand", ResourceValue<string>.GetValue("IntervalEditor_Including"), null);
			Commands.Add(() => Model.IncludingTo = !Model.IncludingTo, () => HasModel, "IncludingToCommand", ResourceValue<string>.GetValue("IntervalEditor_Including"), null);
		}

		/// <summary>
		/// Replaces both value bindings with ones that use the current ValueConverter. It runs
		/// whenever ValueConverter changes.
		/// </summary>
		protected virtual void UpdateBindings()
		{
			// ConverterParameter tells the converter which bound it handles: false for the upper
			// bound, true for the lower one.
			BindingOperations.SetBinding(this, ToValueProperty, new Binding("Model.ToValue") { Converter = ValueConverter, ConverterParameter = false, Source = this, Mode = BindingMode.TwoWay });
			BindingOperations.SetBinding(this, FromValueProperty, new Binding("Model.FromValue") { Converter = ValueConverter, ConverterParameter = true, Source = this, Mode = BindingMode.TwoWay });
		}

		private static void OnValueConverterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as IntervalEditorViewModel<T>).UpdateBindings();
		}
	}
}
