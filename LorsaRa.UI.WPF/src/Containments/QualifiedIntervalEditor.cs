/*
 * Hosts an interval editor whose bounds are stored in one quality and shown in another. The
 * editor's Quality and DisplayQuality properties both feed OnQualityChanged, which copies them
 * into the nested QualifiedIntervalModel. The model rebuilds its FromValue and ToValue bindings so
 * that values moving between Model and view pass through a unit conversion between the two
 * qualities, chained with any ValueConverter set on the model. When no display quality is given,
 * one is looked up from the quality's context.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;
using LorsaRa.UI.WPF.MVVM;
using System;
using System.Windows;
using System.Windows.Data;
using LorsaRa.UI.WPF.Containments;

namespace LorsaRa.UI.WPF.Containments
{
	public class QualifiedIntervalEditor<T> : ViewHost
	{
		public static readonly DependencyProperty DisplayQualityProperty = DependencyProperty.Register("DisplayQuality", typeof(IQuality), typeof(QualifiedIntervalEditor<T>), new PropertyMetadata(null, OnQualityChanged));
		public IQuality DisplayQuality
		{
			get
			{
				return (IQuality)GetValue(DisplayQualityProperty);
			}
			set
			{
				SetValue(DisplayQualityProperty, value);
			}
		}


		public static readonly DependencyProperty QualityProperty = DependencyProperty.Register(
			"Quality", typeof(IQuality), typeof(QualifiedIntervalEditor<T>), new UIPropertyMetadata(null, OnQualityChanged)
		);
		public IQuality Quality
		{
			get
			{
				return (IQuality)this.GetValue(QualityProperty);
			}
			set
			{
				this.SetValue(QualityProperty, value);
			}
		}

		/// <summary>
		/// DisplayQuality is assigned before Quality because the Quality setter rebuilds the
		/// bindings, and the rebuild reads the display quality.
		/// </summary>
		protected override void OnViewModelChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnViewModelChanged(e);
			// Only a QualifiedIntervalModel receives the qualities; any other view model is left
			// as it is.
			QualifiedIntervalModel model = e.NewValue as QualifiedIntervalModel;
			if (model != null)
			{
				model.DisplayQuality = DisplayQuality;
				model.Quality = Quality;
			}
		}

		private static void OnQualityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			QualifiedIntervalEditor<T> qualifiedIntervalEditor = sender as QualifiedIntervalEditor<T>;
			QualifiedIntervalModel qim = qualifiedIntervalEditor.ViewModel as QualifiedIntervalModel;
			if (qim != null)
			{
				// Without an explicit display quality, the quality's context selects one from the
				// application's mapping. If the quality has no context or the mapping has no
				// entry, the model keeps the display quality it had.
				if (qualifiedIntervalEditor.DisplayQuality.IsNull())
				{
					if (qualifiedIntervalEditor.Quality is IHaveContext<Guid>)
					{
						IContext<Guid> context = (qualifiedIntervalEditor.Quality as IHaveContext<Guid>).Context;
						IQuality cq;
						if (AppInitialization.Instance.ContextToDisplayQuality.TryGetValue(context, out cq))
						{
							qim.DisplayQuality = cq;
						}
					}
				}
				else
				{
					qim.DisplayQuality = qualifiedIntervalEditor.DisplayQuality;
				}
				// An unchanged quality triggers no rebuild here, but the DisplayQuality setter has
				// already rebuilt if the display quality changed and a quality was set.
				qim.Quality = qualifiedIntervalEditor.Quality;
			}
		}

		public class QualifiedIntervalModel : IntervalEditorViewModel<T>
		{
			private IQuality _quality;
			internal IQuality Quality
			{
				get
				{
					return _quality;
				}
				set
				{
					// Compared by reference; the same instance leaves the bindings as they are.
					if (value == _quality)
						return;
					_quality = value;
					UpdateBindings();
				}
			}

			private IQuality _displayQuality;
			internal IQuality DisplayQuality
			{
				get
				{
					return _displayQuality;
				}
				set
				{
					if (value == _displayQuality)
						return;
					_displayQuality = value;
					// While no quality is set there is nothing to convert from, so the rebuild
					// waits for the Quality setter.
					if (!_quality.IsNull())
						UpdateBindings();
				}
			}

			/// <summary>
			/// Replaces the base bindings entirely. Because the base calls this override when
			/// ValueConverter changes, a new converter is chained in here as well.
			/// </summary>
			protected override void UpdateBindings()
			{
				IQuality originalQuality = Quality;
				// With no display quality, values convert from the quality to itself.
				IQuality displayQuality = _displayQuality.IsNull() ? _quality : _displayQuality;
				IValueConverter converter = ValueConverter;
				if (converter == null)
				{
					converter = new Converter(originalQuality, displayQuality);
				}
				else
				{
					// Toward the view, the ValueConverter runs first and the quality conversion
					// runs second; toward the model, the order is reversed.
					converter = new SequentialConverter(new Converter(originalQuality, displayQuality), converter);
				}
				// ConverterParameter tells the converters which end is bound: false for To and
				// true for From.
				BindingOperations.SetBinding(this, ToValueProperty, new Binding("Model.ToValue") { Converter = converter, ConverterParameter = false, Source = this, Mode = BindingMode.TwoWay });
				BindingOperations.SetBinding(this, FromValueProperty, new Binding("Model.FromValue") { Converter = converter, ConverterParameter = true, Source = this, Mode = BindingMode.TwoWay });
			}

			private class Converter : IValueConverter
			{
				private IQuality _originalQuality;
				private IQuality _displayQuality;

				public Converter(IQuality originalQuality, IQuality displayQuality)
				{
					_originalQuality = originalQuality;
					_displayQuality = displayQuality;
				}

				public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
				{
					// Only strings that parse as numbers in the binding culture are converted;
					// anything else passes through unchanged, including non-string values. A
					// parsed number goes from the original quality to the display quality and
					// returns as a string in the same culture.
					if (!Double.TryParse(value as string, System.Globalization.NumberStyles.Any, culture, out double dblValue))
					{
						return value;
					}

					dblValue = Common.Qualities.Helper.Convert<double>(dblValue, _originalQuality, _displayQuality);
					return dblValue.ToString(culture);
				}

				public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
				{
					Double dblValue;
					// Strings are parsed as in Convert and returned unchanged when they don't
					// parse; other values are turned into a double by TypeHelper. The number then
					// goes from the display quality back to the original one, again as a
					// culture-formatted string.
					if (value is string)
					{
						if (!Double.TryParse(value as string, System.Globalization.NumberStyles.Any, culture, out dblValue))
						{
							return value;
						}
					}
					else
					{
						dblValue = (Double)TypeHelper.ConvertTo(value, typeof(Double), null, null, culture);
					}
					dblValue = Common.Qualities.Helper.Convert<double>(dblValue, _displayQuality, _originalQuality);
					return dblValue.ToString(culture);
				}
			}

			private class SequentialConverter : IValueConverter
			{
				private IValueConverter _converterA, _converterB;

				/// <summary>
				/// The arguments are stored crossed. Convert runs the second argument's Convert and
				/// then the first's, while ConvertBack runs the first's ConvertBack and then the
				/// second's.
				/// </summary>
				public SequentialConverter(IValueConverter converterA, IValueConverter converterB)
				{
					_converterB = converterA;
					_converterA = converterB;
				}

				public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
				{
					value = _converterA.Convert(value, targetType, parameter, culture);
					return _converterB.Convert(value, targetType, parameter, culture);
				}

				public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
				{
					value = _converterB.ConvertBack(value, targetType, parameter, culture);
					return _converterA.ConvertBack(value, targetType, parameter, culture);
				}
			}
		}
	}
}
