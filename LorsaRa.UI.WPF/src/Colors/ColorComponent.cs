/*
 * Models one numeric axis of a color, with a hard range, a recommended range used for the slider
 * and its gradient, step sizes and text formatting. A ColorComponentizer owns these through
 * Parent. When Value changes, the component asks the parent to recompute the color and clears
 * every sibling's gradient, because each gradient is sampled through Parent.GetColor.
 * GradientStops is built lazily and cached until UpdateGradientStops clears it and raises a
 * change, so bound views rebuild it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorComponent : INotifyPropertyChanged
	{
		public ColorComponent()
		{
		}

		public ColorComponent(string name, object header, double value, double minValue, double maxValue, double recommendedMinValue, double recommendedMaxValue, double smallChange, double largeChange, string textValueFormat, CultureInfo textValueCulture)
		{
			Name = name;
			Header = header;
			// The fields are set before the properties because each bound's setter validates
			// against the other. With the defaults 0 and 1, assigning MinValue 5 first would fail
			// against MaxValue 1. The property assignments that follow then only need min <= max.
			_minValue = minValue;
			_maxValue = maxValue;
			MinValue = minValue;
			MaxValue = maxValue;
			RecommendedMinValue = recommendedMinValue;
			RecommendedMaxValue = recommendedMaxValue;
			// Value is assigned after the range so it is validated against the final bounds.
			// Parent is still null here, so no color update runs. A value equal to the current 0
			// returns before validation.
			Value = value;
			SmallChange = smallChange;
			LargeChange = largeChange;
			TextValueFormat = textValueFormat;
			TextValueCulture = textValueCulture;
		}

		/// <summary>
		/// Derives the steps from the recommended range: 0 to 255 gives SmallChange 2.55 and
		/// LargeChange 25.5. An empty recommended range yields 0, which the SmallChange setter
		/// rejects.
		/// </summary>
		public ColorComponent(string name, object header, double value, double minValue, double maxValue, double recommendedMinValue, double recommendedMaxValue, string textValueFormat, CultureInfo textValueCulture)
			: this(name, header, value, minValue, maxValue, recommendedMinValue, recommendedMaxValue, (recommendedMaxValue - recommendedMinValue) / 100, (recommendedMaxValue - recommendedMinValue) / 10, textValueFormat, textValueCulture)
		{
		}

		public ColorComponent(string name, object header, double value, double minValue, double maxValue, string textValueFormat, CultureInfo textValueCulture)
			: this(name, header, value, minValue, maxValue, minValue, maxValue, textValueFormat, textValueCulture)
		{
		}

		/// <summary>
		/// Starts the value at the recommended minimum and builds the format from the decimal
		/// count, for example 2 gives "F2". The header is a panel made by CreateHeader.
		/// </summary>
		public ColorComponent(IColorComponent colorComponent, CultureInfo textValueCulture)
			: this(colorComponent.Name, CreateHeader(colorComponent), Convert.ToDouble(colorComponent.RecommendedMinValue), Convert.ToDouble(colorComponent.MinValue), Convert.ToDouble(colorComponent.MaxValue), Convert.ToDouble(colorComponent.RecommendedMinValue), Convert.ToDouble(colorComponent.RecommendedMaxValue), string.Format("F{0}", colorComponent.RecommendedDecimals), textValueCulture)
		{
			_component = colorComponent;
		}

		private string _name = "ColorComponent";
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				ValidationHelper.ValidateNonNullOrEmptyArgument(value, nameof(Name));
				_name = value;
			}
		}

		private object _header;
		public object Header
		{
			get
			{
				// Falls back to Name, so a component without a header still shows a label.
				if (_header == null)
					return Name;
				return _header;
			}
			set
			{
				_header = value;
			}
		}

		private double _value = 0;
		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				// An equal value returns before validation and notification, so the color is not
				// recomputed and no gradients are rebuilt.
				if (_value == value)
					return;
				ValidationHelper.ValidateArgument(value, MinValue, ComparisonOperators.GreaterThanOrEqual, nameof(Value));
				ValidationHelper.ValidateArgument(value, MaxValue, ComparisonOperators.LessThanOrEqual, nameof(Value));
				_value = value;
				// The parent recomputes its color from this component first. Then every other
				// component's gradient is cleared, since theirs are sampled from the parent after
				// this change. This component's own gradient is left as it is.
				if (Parent != null)
				{
					Parent.UpdateColor(this);
					foreach (var item in Parent.ColorComponents)
					{
						if (item != this)
						{
							item.UpdateGradientStops();
						}
					}
				}
				OnPropertyChanged(nameof(Value));
				OnPropertyChanged(nameof(TextValue));
			}
		}

		private double _minValue = 0;
		public double MinValue
		{
			get
			{
				return _minValue;
			}
			set
			{
				ValidationHelper.ValidateArgument(value, MaxValue, ComparisonOperators.LessThanOrEqual, "MinValue");
				_minValue = value;
			}
		}

		private double _maxValue = 1;
		public double MaxValue
		{
			get
			{
				return _maxValue;
			}
			set
			{
				ValidationHelper.ValidateArgument(value, MinValue, ComparisonOperators.GreaterThanOrEqual, "MaxValue");
				_maxValue = value;
			}
		}

		private double _recommendedMinValue = 0;
		public double RecommendedMinValue
		{
			get
			{
				return _recommendedMinValue;
			}
			set
			{
				// Only the hard MinValue is checked. The text form is notified too, because it is
				// derived from this value.
				ValidationHelper.ValidateArgument(value, MinValue, ComparisonOperators.GreaterThanOrEqual, nameof(RecommendedMinValue));
				_recommendedMinValue = value;
				OnPropertyChanged(nameof(RecommendedMinValue));
				OnPropertyChanged(nameof(TextRecommendedMinValue));
			}
		}

		private double _recommendedMaxValue = 1;
		public double RecommendedMaxValue
		{
			get
			{
				return _recommendedMaxValue;
			}
			set
			{
				ValidationHelper.ValidateArgument(value, MaxValue, ComparisonOperators.LessThanOrEqual, nameof(RecommendedMaxValue));
				_recommendedMaxValue = value;
				OnPropertyChanged(nameof(RecommendedMaxValue));
				OnPropertyChanged(nameof(TextRecommendedMaxValue));
			}
		}

		private double _smallChange = 0.01;
		public double SmallChange
		{
			get
			{
				return _smallChange;
			}
			set
			{
				// Zero or negative steps are rejected; GradientStops advances by SmallChange, so a
				// zero step would never move forward.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(SmallChange), value, "Must be > 0.");
				}

				_smallChange = value;
			}
		}

		private double _largeChange = 0.1;
		public double LargeChange
		{
			get
			{
				return _largeChange;
			}
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(LargeChange), value, "Must be > 0.");
				}

				_largeChange = value;
			}
		}

		private string _textValueFormat = "F";
		public string TextValueFormat
		{
			get
			{
				return _textValueFormat;
			}
			set
			{
				_textValueFormat = value;
			}
		}

		/// <summary>
		/// When this is null, the ToString and Parse calls below use the current culture, as .NET
		/// does for a null format provider.
		/// </summary>
		private CultureInfo _textValueCulture;
		public CultureInfo TextValueCulture
		{
			get
			{
				return _textValueCulture;
			}
			set
			{
				_textValueCulture = value;
			}
		}

		public string TextValue
		{
			get
			{
				// Formats with TextValueFormat in TextValueCulture. The setter parses in the same
				// culture and goes through Value, so unparsable text throws and out-of-range
				// numbers fail validation.
				return Value.ToString(TextValueFormat, TextValueCulture);
			}
			set
			{
				Value = double.Parse(value, TextValueCulture);
			}
		}

		public string TextRecommendedMinValue
		{
			get
			{
				return RecommendedMinValue.ToString(TextValueFormat, TextValueCulture);
			}
		}

		public string TextRecommendedMaxValue
		{
			get
			{
				return RecommendedMaxValue.ToString(TextValueFormat, TextValueCulture);
			}
		}

		private GradientStopCollection _gradientStops;
		public GradientStopCollection GradientStops
		{
			get
			{
				// Returns null while there is no parent, because each stop's color comes from
				// Parent.GetColor.
				if (_gradientStops == null && Parent != null)
				{
					double range = RecommendedMaxValue - RecommendedMinValue;
					// The capacity estimate is the number of SmallChange steps in the range plus
					// 3, which leaves room for the start stop and a clamped end stop.
					int stops = (int)(range / SmallChange) + 3;
					_gradientStops = new GradientStopCollection(stops);
					Color c;
					// Walks from the recommended minimum in SmallChange steps and clamps an
					// overshooting step to the maximum, so the last stop sits at offset 1. For 0
					// to 1 with step 0.3, the stops fall at 0, 0.3, 0.6, 0.9 and then 1.2 clamped
					// to 1; i then becomes 1.3 and the loop ends.
					for (double i = RecommendedMinValue; i < RecommendedMaxValue + SmallChange; i += SmallChange)
					{
						if (i > RecommendedMaxValue)
						{
							i = RecommendedMaxValue;
						}
						c = Parent.GetColor(this, i);
						double offset = (i - RecommendedMinValue) / (range);
						_gradientStops.Add(new GradientStop(c, offset));
					}
				}
				return _gradientStops;
			}
		}

		private ColorComponentizer _parent;
		public ColorComponentizer Parent
		{
			get
			{
				return _parent;
			}
			// Settable only inside this assembly. Value and GradientStops ignore the parent until
			// it is set.
			internal set
			{
				_parent = value;
			}
		}

		private IColorComponent _component;
		public IColorComponent Component
		{
			get
			{
				return _component;
			}
		}

		public void UpdateGradientStops()
		{
			// Clearing the cache and raising GradientStops makes bound views read the property
			// again, which rebuilds the stops from the parent's current state.
			_gradientStops = null;
			OnPropertyChanged(nameof(GradientStops));
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		private static object CreateHeader(IColorComponent colorComponent)
		{
			// Lays the bold name and the description side by side; the leading space separates
			// them.
			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
			TextBlock name= new TextBlock();
			name.Text = colorComponent.Name;
			name.FontWeight = FontWeights.Bold;
			panel.Children.Add(name);
			TextBlock description = new TextBlock();
			description.Text = " " + colorComponent.Description;
			panel.Children.Add(description);
			return panel;
		}
	}
}
