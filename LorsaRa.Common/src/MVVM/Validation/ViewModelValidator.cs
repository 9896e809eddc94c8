/*
 * Keeps a table of error messages per property for a view model by listening to its
 * PropertyChanged events. When a property with a registered validator changes, its new value from
 * the event arguments is validated. Every property registered as depending on it is then
 * revalidated with its current value, read by reflection. After each validation the result is
 * stored or cleared and PropertyChanged is raised for that property name, so bindings can read
 * GetError again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.MVVM.Validation
{
    public class ViewModelValidator : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private INotifyPropertyChanged _viewModel;
        private Dictionary<string, string> _errors;
        private Dictionary<string, List<string>> _dependantProperties;

        public ViewModelValidator(INotifyPropertyChanged viewModel)
        {
            ValidationHelper.ValidateNonNullArgument(viewModel, nameof(viewModel));
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _viewModel = viewModel;
            PropertyValidators = new Dictionary<string, IValueValidator>();
            _errors = new Dictionary<string, string>();
            _dependantProperties = new Dictionary<string, List<string>>();
        }

        public Dictionary<string, IValueValidator> PropertyValidators { get; private set; }

        /// <summary>
        /// Reflects only the properties validated so far, so it is true before any change or any
        /// ValidateAllProperties call.
        /// </summary>
        public bool IsValid()
        {
            return _errors.Count == 0;
        }

        /// <summary>
        /// Validators whose key does not name a property of the view model's runtime type are
        /// skipped.
        /// </summary>
        public void ValidateAllProperties()
        {
            Type T = _viewModel.GetType();
            foreach (var kv in PropertyValidators)
            {
                PropertyInfo pi = T.GetProperty(kv.Key);
                if (pi is object == false)
                    continue;
                object value = pi.GetValue(_viewModel);
                Validate(_viewModel, value, kv.Key, kv.Value);
            }
        }

        public string GetError(string property)
        {
            _errors.TryGetValue(property, out var error);
            return error;
        }

        /// <summary>
        /// When source changes, dependency is revalidated as well. The dependency is added to
        /// source's list through AddNotContained, and null or empty names are rejected.
        /// </summary>
        public void AddDependencies(string source, string dependency)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullOrEmptyArgument(dependency, nameof(dependency));

            _dependantProperties.TryGetValue(source, out var list);
            if (list is object == false)
            {
                list = new List<string>();
                _dependantProperties[source] = list;
            }
            list.AddNotContained(dependency);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string changedProperty = Events.Helper.SinglePropertyName(e);
            PropertyValidators.TryGetValue(changedProperty, out var validator);
            // The new value comes from this library's PropertyChangedEventArgs rather than from
            // reading the property.
            if (validator is object)
                Validate(sender, (e as Events.PropertyChangedEventArgs).NewValue, changedProperty, validator);

            _dependantProperties.TryGetValue(changedProperty, out var dependancies);
            if (dependancies?.IsNullOrEmpty() == false)
            {
                Type T = _viewModel.GetType();
                // Dependent properties without a validator or without a matching public property
                // are skipped.
                foreach (var dependency in dependancies)
                {
                    PropertyValidators.TryGetValue(dependency, out validator);
                    if (validator is object == false)
                        continue;
                    PropertyInfo pi = T.GetProperty(dependency);
                    if (pi is object == false)
                        continue;
                    object value = pi.GetValue(_viewModel);
                    Validate(_viewModel, value, dependency, validator);
                }
            }
        }

        private void Validate(object owner, object value, string propertyName, IValueValidator validator)
        {
            string error = validator.Validate(value, owner);
            if (string.IsNullOrEmpty(error))
                _errors.Remove(propertyName);
            else
                _errors[propertyName] = error;
            // Raised even when the error did not change, so listeners re-read GetError after every
            // validation.
            OnErrorsChanged(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
