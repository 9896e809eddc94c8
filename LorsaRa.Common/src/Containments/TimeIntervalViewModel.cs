/*
 * Edits an interval of doubles counted as seconds, showing each bound as TimeSpan text through a
 * private converter. A set of candidate seconds, either built from a range and step or assigned
 * directly, is turned by Update into two string lists: values offered for the lower bound and
 * values offered for the upper bound. Update runs again whenever the candidates change, the model
 * is replaced, or one of the model's four bound properties changes, so the lists follow the
 * current interval. A new StringFormat is passed on to the converter and applies to later
 * conversions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LorsaRa.Common.Containments
{
    public class TimeIntervalViewModel : IntervalViewModel<double, string>
    {
        #region Private inner classes

        /// <summary>
        /// Maps between seconds and TimeSpan strings. Text that does not parse becomes
        /// double.MinValue for a lower bound and double.MaxValue for an upper bound.
        /// </summary>
        private class TimeIntervalValueConverter : IIntervalValueConverter<double, string>
        {
            #region IIntervalValueConverter<double,string> Members

            public string StringFormat { get; set; }

            public bool AreEquals(string x, string y)
            {
                // A null x is never equal to anything, not even to another null.
                return x?.Equals(y) ?? false;
            }
            public double Convert(string plainValue, bool isFromValue, bool including, System.Globalization.CultureInfo formatProvider)
            {
                // Example: "01:30:00" parses to one and a half hours, which is 5400 seconds, when
                // the culture accepts that form.
                if (TimeSpan.TryParse(plainValue, formatProvider, out var ts))
                {
                    return ts.TotalSeconds;
                }
                if (isFromValue)
                {
                    return double.MinValue;
                }
                return double.MaxValue;
            }
            public string ConvertBack(double value, bool isFromValue, bool including, System.Globalization.CultureInfo formatProvider)
            {
                // Without a format, TimeSpan's default text is used, so 90 seconds becomes
                // 00:01:30. The value must fit in a TimeSpan, because TimeSpan.FromSeconds throws
                // OverflowException otherwise.
                if (string.IsNullOrEmpty(StringFormat))
                {
                    return TimeSpan.FromSeconds(value).ToString();
                }
                return TimeSpan.FromSeconds(value).ToString(StringFormat, formatProvider);
            }

            #endregion
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Candidate bound values in seconds; Update derives AvailableFromValues and
        /// AvailableToValues from this array.
        /// </summary>
        private double[] _availableValues;
        private string[] _availableToValues;
        private string[] _availableFromValues;
        private string _stringFormat;

        #endregion

        public TimeIntervalViewModel()
            : base(new TimeIntervalValueConverter())
        {
        }
        /// <summary>
        /// Steps from 'from' by 'step' and always ends with 'to' itself. Example: from 0, to 10,
        /// step 4 gives 0, 4, 8, 10. A step of zero or less leaves AvailableValues unset, and equal
        /// bounds give an empty array because the loop never runs.
        /// </summary>
        public TimeIntervalViewModel(double from, double to, double step, string stringFormat)
            : this()
        {
            StringFormat = stringFormat;
            if (step > 0)
            {
                // The capacity is the count of whole steps plus one and only presizes the list.
                var values = new List<double>((int)((to - from) / step) + 1);
                var value = from;
                while (value < to)
                {
                    values.Add(value);
                    value += step;

                    // As soon as the next value reaches or passes 'to', 'to' is added in its
                    // place, so a final partial step lands exactly on 'to' and never beyond it.
                    if (value >= to)
                    {
                        values.Add(to);
                        break;
                    }
                }
                this.AvailableValues = values.ToArray();
            }
        }

        public double[] AvailableValues
        {
            get => _availableValues;
            // Arrays are compared by reference, so assigning a new array with the same contents
            // still counts as a change and triggers Update.
            set => this.SetValue(nameof(AvailableValues), _availableValues != value, value, ref _availableValues);
        }
        public string[] AvailableFromValues
        {
            get => _availableFromValues;
            private set => this.SetValue(nameof(AvailableFromValues), _availableFromValues != value, value, ref _availableFromValues);
        }
        public string[] AvailableToValues
        {
            get => _availableToValues;
            private set => this.SetValue(nameof(AvailableToValues), _availableToValues != value, value, ref _availableToValues);
        }
        public string StringFormat
        {
            get => _stringFormat;
            set => this.SetValue(nameof(StringFormat), _stringFormat != value, value, ref _stringFormat);
        }
    
        /// <summary>
        /// Reacts to its own property changes: new candidates rebuild the lists, and a new
        /// StringFormat is copied into the converter from newValue.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(AvailableValues))
            {
                Update();
            }
            else if (propertyName == nameof(StringFormat))
            {
                ((this.Converter) as TimeIntervalValueConverter).StringFormat = (string)newValue;
            }
        }
        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so changes to
        /// the old model no longer drive Update after it is replaced. Then the lists are rebuilt
        /// once for the new model.
        /// </summary>
        protected override void OnModelChanged(IIntervalWritable<double> newValue, IIntervalWritable<double> oldValue)
        {
            base.OnModelChanged(newValue, oldValue);
            if (oldValue is INotifyPropertyChanged oldNotifier)
            {
                oldNotifier.PropertyChanged -= OnModelPropertyChanged;
            }
            if (newValue is INotifyPropertyChanged newNotifier)
            {
                newNotifier.PropertyChanged += OnModelPropertyChanged;
            }

            Update();
        }
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.FromValue) || e.PropertyName == nameof(Model.ToValue) ||
                e.PropertyName == nameof(Model.IncludingTo) || e.PropertyName == nameof(Model.IncludingFrom))
            {
                Update();
            }
        }

        /// <summary>
        /// A candidate that model.Contains accepts is offered on both sides. A candidate outside
        /// the interval is offered as a lower bound only if it stays below the upper bound, and as
        /// an upper bound only if it stays above the lower bound, honouring inclusiveness. Example:
        /// model [10, 20) with candidates 0, 15, 20, 30 gives From choices 0 and 15, and To choices
        /// 15, 20 and 30.
        /// </summary>
        private void Update()
        {
            var model = Model;
            var values = AvailableValues;
            // With no model or no candidates, both lists become null rather than empty.
            if (model == null || values == null || values.Length == 0)
            {
                AvailableFromValues = null;
                AvailableToValues = null;
            }
            else
            {
                var availableFromValues = new List<string>(values.Length);
                var availableToValues = new List<string>(values.Length);

                foreach (var value in values)
                {
                    {
                        var shoudAddFrom = true;
                        var shouldAddTo = true;

                        if (!model.Contains(value))
                        {
                            shoudAddFrom = ShouldAddFrom(value, model.ToValue, model.IncludingTo);
                            shouldAddTo = ShouldAddTo(value, model.FromValue, model.IncludingFrom);
                        }

                        if (shoudAddFrom)
                        {
                            // The inclusiveness passed here belongs to this view model, not to the
                            // model, and TimeIntervalValueConverter does not use it when
                            // formatting.
                            availableFromValues.Add(Converter.ConvertBack(value, true, this.IncludingFrom, Culture));
                        }

                        if (shouldAddTo)
                        {
                            availableToValues.Add(Converter.ConvertBack(value, false, this.IncludingTo, Culture));
                        }                      
                    }
                }

                AvailableFromValues = availableFromValues.ToArray();
                AvailableToValues = availableToValues.ToArray();
            }
        }
        /// <summary>
        /// True when value lies above the lower bound, or equals it when that bound is included, so
        /// the value can serve as an upper bound.
        /// </summary>
        private bool ShouldAddTo(double value, double fromValue, bool includingFrom)
        {
            return includingFrom ? value >= fromValue : value > fromValue;
        }
        /// <summary>
        /// True when value lies below the upper bound, or equals it when that bound is included, so
        /// the value can serve as a lower bound.
        /// </summary>
        private bool ShouldAddFrom(double value, double toValue, bool includingTo)
        {
            return includingTo ? value <= toValue : value < toValue;
        }
    }
}
