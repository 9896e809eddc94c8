/*
 * Header control for one property column: from an IProperty, an optional context string and an
 * owner type, it resolves the display name, condition, quality, mask and extra resources from the
 * property's metadata. It publishes them through read-only dependency properties for its template.
 * Setup does this work on Loaded and again whenever Property or Context changes, but does nothing
 * until the control is initialized. A weak PropertyChanged listener on the resolved condition
 * recomputes ConditionIsAlwaysSatified, so the header does not keep the condition alive.
 */
using LorsaRa.Common;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.WPF;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public class PropertyColumnHeader : Control, IWeakEventListener
    {
        /// <summary>
        /// The context that the property's name, condition, mask and resources are resolved for.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register(nameof(Context), typeof(string), typeof(PropertyColumnHeader),
                new PropertyMetadata(OnPropertyContextChanged));

        /// <summary>
        /// Changing the property reruns Setup through OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register(nameof(Property), typeof(IProperty), typeof(PropertyColumnHeader),
                new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Defaults to true; the header only stores it for its template.
        /// </summary>
        public static readonly DependencyProperty ShowPropertyConditionEditorProperty =
            DependencyProperty.Register(nameof(ShowPropertyConditionEditor), typeof(bool), typeof(PropertyColumnHeader),
                new PropertyMetadata(true));

        /// <summary>
        /// Read-only from outside; Setup writes it, and it can carry a unit suffix for
        /// double-valued qualities.
        /// </summary>
        private static readonly DependencyPropertyKey PropertyNamePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(PropertyName), typeof(string), typeof(PropertyColumnHeader),
                new PropertyMetadata());

        /// <summary>
        /// Its change callback moves the weak PropertyChanged listener from the old condition to
        /// the new one.
        /// </summary>
        private static readonly DependencyPropertyKey PropertyConditionPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(PropertyCondition), typeof(ICondition), typeof(PropertyColumnHeader),
                new PropertyMetadata(OnPropertyConditionChanged));

        private static readonly DependencyPropertyKey PropertyQualityPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(PropertyQuality), typeof(IQuality), typeof(PropertyColumnHeader),
                new PropertyMetadata());

        /// <summary>
        /// Registered without a callback, so changing OwnerType alone does not rerun Setup; the new
        /// owner type takes effect at the next Property or Context change.
        /// </summary>
        public static readonly DependencyProperty OwnerTypeProperty =
            DependencyProperty.Register(nameof(OwnerType), typeof(Type), typeof(PropertyColumnHeader),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Defaults to true, the same value used when there is no condition.
        /// </summary>
        public static readonly DependencyProperty ConditionIsAlwaysSatifiedProperty =
            DependencyProperty.Register(nameof(ConditionIsAlwaysSatified), typeof(bool), typeof(PropertyColumnHeader),
                new PropertyMetadata(true));

        static PropertyColumnHeader()
        {
            // Points the default style lookup at this type so a theme style keyed by
            // PropertyColumnHeader is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyColumnHeader), new FrameworkPropertyMetadata(typeof(PropertyColumnHeader)));
        }

        public PropertyColumnHeader()
        {
            // Headers are skipped by keyboard tab navigation.
            this.IsTabStop = false;
            Loaded += OnLoaded;
        }

        public PropertyColumnHeader(IProperty property, string propertyContext = null)
            : this()
        {
            // Both assignments fire change callbacks, but Setup returns early because the control
            // is not initialized yet; the real setup happens on Loaded.
            this.Property = property;
            this.Context = propertyContext;
        }

        public IProperty Property
        {
            get => (IProperty)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }

        public ICondition PropertyCondition
        {
            get => (ICondition)GetValue(PropertyConditionPropertyKey.DependencyProperty);
            private set => SetValue(PropertyConditionPropertyKey, value);
        }

        public string Context
        {
            get => (string)GetValue(ContextProperty);
            set => SetValue(ContextProperty, value);
        }

        public string PropertyName
        {
            get => (string)GetValue(PropertyNamePropertyKey.DependencyProperty);
            private set => SetValue(PropertyNamePropertyKey, value);
        }

        public IQuality PropertyQuality
        {
            get => (IQuality)GetValue(PropertyQualityPropertyKey.DependencyProperty);
            private set => SetValue(PropertyQualityPropertyKey, value);
        }

        public bool ShowPropertyConditionEditor
        {
            get => (bool)GetValue(ShowPropertyConditionEditorProperty);
            set => SetValue(ShowPropertyConditionEditorProperty, value);
        }

        public Type OwnerType
        {
            get => (Type)GetValue(OwnerTypeProperty);
            set => SetValue(OwnerTypeProperty, value);
        }

        public bool ConditionIsAlwaysSatified
        {
            get => (bool)GetValue(ConditionIsAlwaysSatifiedProperty);
            set => SetValue(ConditionIsAlwaysSatifiedProperty, value);
        }

        /// <summary>
        /// Called by PropertyChangedEventManager for any property change on the current condition;
        /// returning true reports the event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            UpdateConditionIsSatisfied();
            return true;
        }

        private void Setup()
        {
            // Before initialization the metadata lookups are skipped; the Loaded handler runs
            // Setup again later.
            if (!IsInitialized)
                return;

            IProperty property = Property;

            ICondition condition = null;
            string name = null;
            IQuality quality = null;

            if (!TypeHelper.IsNull(property))
            {
                string context = Context;
                Type ownerType = OwnerType;
                MetadataCollection metadata = property.Metadata;

                // The condition, name and quality are all resolved for the current owner type and
                // context, so one property can show differently in different contexts.
                condition = LorsaRa.Common.Metadata<object>.Condition.GetValueForType(metadata, ownerType, context);
                name = LorsaRa.Common.Metadata.Name.GetValueForType(metadata, ownerType, context);
                quality = LorsaRa.Common.Metadata.Quality.GetValueForType(metadata, ownerType, context);

                // Only double-valued qualities add a unit suffix. The display quality comes first
                // from metadata, then from the application map keyed by the quality's context, and
                // finally falls back to the quality itself. Name "N" and formatted shortcut "S"
                // become "N [S]".
                if (quality is Quality<double>)
                {
                    var dispQuality = LorsaRa.Common.Metadata.DisplayQuality.GetValueForType(metadata, ownerType, context);
                    if (dispQuality == null)
                        AppInitialization.Instance.ContextToDisplayQuality.TryGetValue((quality as Quality<double>).Context, out dispQuality);

                    if (dispQuality == null)
                        dispQuality = quality;

                    name = $"{name} [{LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(dispQuality.Shortcut)}]";
                }

                string mask = LorsaRa.Common.Metadata.Mask.GetValueForType(metadata, ownerType, context);

                // The mask is stored on the header as a MaskedTextBoxHelper attached value.
                MaskedTextBoxHelper.SetMask(this, mask);

                ResourceDictionary res = LorsaRa.Common.WPF.Metadata.Resources.GetValueForType(metadata, ownerType, context);

                if (res != null)
                {
                    // Entries overwrite same-named keys in the header's own resources, where
                    // elements in its template find them through resource lookup.
                    foreach (var key in res.Keys)
                        this.Resources[key] = res[key];
                }
            }

            // All three are assigned even when the property is null, which clears values from a
            // previous property. Setting PropertyCondition also moves the weak listener through
            // OnPropertyConditionChanged.
            PropertyCondition = condition;
            PropertyName = name;
            PropertyQuality = quality;

            UpdateConditionIsSatisfied();
        }

        private void UpdateConditionIsSatisfied()
        {
            // A missing condition counts as always satisfied.
            if (PropertyCondition == null)
                ConditionIsAlwaysSatified = true;
            else
                ConditionIsAlwaysSatified = PropertyCondition.IsAlwaysSatisfied();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed after the first load, so later reloads do not rerun Setup;
            // later changes arrive through the property callbacks.
            Loaded -= OnLoaded;
            Setup();
        }

        /// <summary>
        /// The same Setup runs for a new Property, which re-reads every metadata value rather than
        /// just the changed one.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyColumnHeader).Setup();
        }

        private static void OnPropertyContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyColumnHeader).Setup();
        }

        private static void OnPropertyConditionChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pc = d as PropertyColumnHeader;

            // The listener comes off the old condition before going onto the new one; String.Empty
            // subscribes to changes of every property name.
            if (e.OldValue is INotifyPropertyChanged)
            {
                PropertyChangedEventManager.RemoveListener((INotifyPropertyChanged)e.OldValue, pc, String.Empty);
            }
            if (e.NewValue is INotifyPropertyChanged)
            {
                PropertyChangedEventManager.AddListener((INotifyPropertyChanged)e.NewValue, pc, String.Empty);
            }
        }
    }
}
