/*
 * Control that shows and edits one property value of an item. Both Item and Property must have
 * been assigned before SetupFrom reads the property's metadata: value type, read-only flags,
 * number format, templates, validation and resources. It then binds ValueControl.Value to the
 * item. A property with a bindable path becomes a binding to Item.<path>. Any other property goes
 * through ItemPropertyValue, which uses the IProperty indexer with an optional converter, and a
 * weak PropertyChanged listener refreshes that binding. Static factories keyed by value type
 * supply default double and int templates.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public class PropertyControl : ValueControl, IWeakEventListener
    {
        /// <summary>
        /// A new Item reruns setup depending on _needsSetupAfterItemChange and
        /// SetupAfterItemChange; see OnItemChanged.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register(nameof(Item), typeof(object), typeof(PropertyControl),
                new UIPropertyMetadata(OnItemChanged));

        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register(nameof(Property), typeof(IProperty), typeof(PropertyControl),
                new UIPropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty PropertyToolTipTemplateProperty =
            DependencyProperty
                .Register(nameof(PropertyToolTipTemplate), typeof(DataTemplate), typeof(PropertyControl));

        /// <summary>
        /// Inherited attached flag, true by default, so every item change reruns setup. A container
        /// can set it to false so that directly bound properties skip the rebuild when only the
        /// item is replaced.
        /// </summary>
        public static readonly DependencyProperty SetupAfterItemChangeProperty =
            DependencyProperty.RegisterAttached(nameof(SetupAfterItemChange), typeof(bool),
                typeof(DependencyObject),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        static PropertyControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyControl), new FrameworkPropertyMetadata(typeof(PropertyControl)));

            // Default editor factories are keyed by exact value type; only double and int have
            // entries, and metadata can override them per property.
            PropertyEditorTemplateFactories = new Dictionary<Type, Func<DataTemplateInput, DataTemplate>>();
            PropertyEditorTemplateFactories[typeof(double)] = (DataTemplateInput i) => Helper.CreateUpDownDoubleEditorTemplate(i, true);
            PropertyEditorTemplateFactories[typeof(int)] = (DataTemplateInput i) => Helper.CreateUpDownIntEditorTemplate(i);

            CreateDoublePropertyViewerTemplate = Helper.CreateDoubleViewerTemplate;
            CreateIntPropertyViewerTemplate = Helper.CreateDoubleViewerTemplate;
        }

        public static bool SetupAfterItemChange(DependencyObject control)
        {
            return (bool)control.GetValue(SetupAfterItemChangeProperty);
        }

        public static void SetSetupAfterItemChange(DependencyObject control, bool value)
        {
            control.SetValue(SetupAfterItemChangeProperty, value);
        }

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public IProperty Property
        {
            get => (IProperty)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }

        public DataTemplate PropertyToolTipTemplate
        {
            get => (DataTemplate)GetValue(PropertyToolTipTemplateProperty);
            set => SetValue(PropertyToolTipTemplateProperty, value);
        }

        /// <summary>
        /// Used as the owner for every metadata lookup in SetupFrom, so metadata can depend on the
        /// parent of a sub-property.
        /// </summary>
        public object SubPropertyParentValue =>
            LorsaRa.Common.PropertyDefinitions.Helper.GetSubPropertyParentValue(Item, Property);

        /// <summary>
        /// Bridge used when the property cannot be bound by path: it reads and writes the value
        /// through the IProperty indexer.
        /// </summary>
        public object ItemPropertyValue
        {
            get
            {
                var i = Item;

                // An item or property that is still missing gives null instead of a lookup.
                if (i == null)
                    return null;

                var p = Property;

                if (p == null)
                    return null;

                var valueConverter = LorsaRa.Common.WPF.Metadata.ValueConverter.GetValue(p.Metadata, Item);

                // A converter from the property's metadata turns the raw value into the displayed
                // value, and the setter applies ConvertBack before writing.
                if (valueConverter != null)
                    return valueConverter.Convert(p[i], typeof(object), null, CultureInfo.CurrentCulture);

                return p[i];
            }
            set
            {
                var i = Item;
                var p = Property;

                var valueConverter = LorsaRa.Common.WPF.Metadata.ValueConverter.GetValue(p.Metadata, Item);

                if (valueConverter != null)
                    p[i] = valueConverter.ConvertBack(value, typeof(object), null, CultureInfo.CurrentCulture);
                else
                    p[i] = value;
            }
        }

        /// <summary>
        /// Events on background threads are ignored, and true is returned in every case. Only
        /// changes that the property reports as relevant refresh the Value binding. UpdateTarget
        /// makes it read ItemPropertyValue again, because that property raises no change
        /// notification of its own.
        /// </summary>
        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (Thread.CurrentThread.IsBackground)
                return true;

            var p = Property;

            if (p != null && p.ShouldUpdateItemPropertyValue(e))
            {
                var bindingExpr = BindingOperations.GetBindingExpression(this, PropertyControl.ValueProperty);

                if (bindingExpr != null)
                    bindingExpr.UpdateTarget();
            }

            return true;
        }

        /// <summary>
        /// Binds to the Item of the nearest PropertyControl ancestor; path "Name" becomes
        /// "Item.Name", one way.
        /// </summary>
        public static Binding CreateOtherItemPropertyBinding(string path, IValueConverter converter = null)
        {
            return new Binding($"Item.{path}")
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PropertyControl), 1),
                Converter = converter
            };
        }

        /// <summary>
        /// Binds to the target element itself; the converter walks up to the enclosing
        /// PropertiesControl and reads the DynamicProperties entry named by path. It returns null
        /// when there is no such parent, the value is not DynamicProperties, or path is empty.
        /// </summary>
        public static Binding CreateOtherItemPropertyBinding2(string path, IValueConverter converter = null)
        {
            return new Binding()
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new DelegateConverter((object v) =>
                {
                    if (!(v is UIElement ue))
                        return null;

                    if (!(WPF.Helper.FindParent<PropertiesControl>(ue) is PropertiesControl pc))
                        return null;

                    if (pc.Value is DynamicProperties && !string.IsNullOrEmpty(path))
                        return (pc.Value as DynamicProperties)[path];

                    return null;
                })
            };
        }

        public static Dictionary<Type, Func<DataTemplateInput, DataTemplate>> PropertyEditorTemplateFactories { get; private set; }

        public static Func<DataTemplateInput, DataTemplate> CreateDoublePropertyViewerTemplate { get; set; }

        public static Func<DataTemplateInput, DataTemplate> CreateIntPropertyViewerTemplate { get; set; }

        /// <summary>
        /// The base setup waits until Item and Property have each been assigned at least once, even
        /// if only to null.
        /// </summary>
        protected override bool SkipSetup =>
            base.SkipSetup || !_itemSet || !_propertySet;

        protected void SetupFromProperty()
        {
            SetupFrom(Item, Property);
        }

        protected virtual void SetupFrom(object item, IProperty property)
        {
            // DeferSetup holds back the base setup while the many dependent properties change, and
            // Setup(null) then runs once after the block.
            using (DeferSetup())
            {
                // Without a usable item and property, the control is reset to a read-only state
                // with no templates, tooltip or validation.
                if (item == null || property == null || !property.IsValidOwner(item))
                {
                    ValueType = null;
                    IsReadOnlyValueAccess = true;
                    IsReadOnlyValue = true;
                    this.ClearValue(ValueControl.NumberFormatProperty);
                    this.ViewerTemplate = null;
                    this.EditorTemplate = null;
                    this.AssigningEditorTemplate = null;
                    this.ToolTip = null;
                    this.ValidationRule = null;
                }
                else
                {
                    MetadataCollection metadata = property.Metadata;
                    object owner = this.SubPropertyParentValue;
                    // The context is this control's absolute path, so metadata values can differ
                    // by where the control sits.
                    string context = UserSettings.Helper.GetAbsoluteControlPath(this);

                    Type valueType = LorsaRa.Common.PropertyDefinitions.Helper.ValueTypeSafe(property, item);

                    // A value type of object is treated as unknown, so no number templates or
                    // type-based editor are chosen for it.
                    if (valueType == typeof(object))
                        valueType = null;

                    ValueType = valueType;

                    bool isReadOnlyValueAccess;
                    Binding valueBinding;

                    // A path ending in "." is handled like having no path. A bindable path such as
                    // "Name" becomes "Item.Name" with this control as source, so a new Item
                    // rebinds by itself and no setup is needed after an item change.
                    if (property.Path != null && !property.Path.EndsWith("."))
                    {
                        valueBinding = LorsaRa.Common.WPF.Helper.ToValueBinding(property, item, context, out isReadOnlyValueAccess);

                        if (valueBinding.Path != null)
                        {
                            valueBinding.Path.Path = "Item." + valueBinding.Path.Path;
                            valueBinding.Source = this;
                        }

                        _needsSetupAfterItemChange = false;
                    }
                    else
                    {
                        isReadOnlyValueAccess = LorsaRa.Common.PropertyDefinitions.Helper
                            .IsReadOnlyValueAccessSafe(property, item, context);

                        // The fallback binds to ItemPropertyValue, one-way when the value is
                        // read-only. Such a binding does not see item changes by itself, hence the
                        // flag and the listener below.
                        valueBinding = new Binding
                        {
                            Source = this,
                            Path = new PropertyPath(nameof(ItemPropertyValue)),
                            Mode = isReadOnlyValueAccess ? BindingMode.OneWay : BindingMode.TwoWay
                        };

                        _needsSetupAfterItemChange = true;

                        if (item is INotifyPropertyChanged)
                        {
                            // Removing before adding keeps one subscription when setup reruns for
                            // the same item.
                            PropertyChangedEventManager.RemoveListener(item as INotifyPropertyChanged, this, string.Empty);
                            PropertyChangedEventManager.AddListener(item as INotifyPropertyChanged, this, string.Empty);
                        }
                    }

                    ValidationRule validationRule;
                    // A value validator from metadata wins over a ValidationRule from metadata.
                    // The chosen rule is attached to the binding and also kept in ValidationRule.
                    IValueValidator validator = LorsaRa.Common.Metadata.ValueValidator.GetValue(metadata, owner, context);

                    if (validator != null)
                        validationRule = new ValidatorValidationRule(validator);
                    else
                        validationRule = LorsaRa.Common.WPF.Metadata.ValidationRule.GetValue(metadata, owner, context);

                    if (validationRule != null)
                        valueBinding.ValidationRules.Add(validationRule);

                    this.ValidationRule = validationRule;

                    this.IsReadOnlyValueAccess = isReadOnlyValueAccess;

                    // A missing metadata value counts as not read-only.
                    this.IsReadOnlyValue = LorsaRa.Common.Metadata.IsReadOnlyValue.GetValue(metadata, owner, context).GetValueOrDefault();

                    var isReadOnly = LorsaRa.Common.Metadata.IsReadOnly.GetValue(metadata, owner, context);

                    // Metadata is applied only while the control is not already read-only, so a
                    // read-only control stays read-only whatever metadata says.
                    if (!IsReadOnly && isReadOnly.HasValue)
                        IsReadOnly = isReadOnly.Value;

                    // The number format is looked up without the context, unlike the other
                    // metadata values.
                    string numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, owner);

                    if (numberFormat != null)
                        ValueControl.SetNumberFormat(this, numberFormat);
                    else
                        this.ClearValue(ValueControl.NumberFormatProperty);

                    // Templates from metadata are set first, so the number defaults below only
                    // fill gaps they leave.
                    this.ViewerTemplate = LorsaRa.Common.WPF.Metadata.ViewerTemplate.GetValue(metadata, owner, context);
                    this.EditorTemplate = LorsaRa.Common.WPF.Metadata.EditorTemplate.GetValue(metadata, owner, context);
                    this.AssigningEditorTemplate = LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate.GetValue(metadata, owner, context);

                    this.SetupTemplatesForNumberProperty(property, metadata, owner, valueType, context);

                    // The binding is set only after validation and templates are configured.
                    this.SetBinding(ValueControl.ValueProperty, valueBinding);
                    // The property's display name becomes the default text shown by
                    // TextBoxWithDefaultValue.
                    this.SetValue(TextBoxWithDefaultValue.DefaultTextProperty, LorsaRa.Common.Metadata.Name.GetValue(metadata, owner, context));

                    // Resources are looked up with a null owner, unlike the other lookups.
                    ResourceDictionary res = LorsaRa.Common.WPF.Metadata.Resources.GetValue(metadata, null, context);

                    if (res != null)
                    {
                        // This control is marked as the ContextualDataTemplateSelector scope
                        // before its resources receive the metadata entries.
                        ContextualDataTemplateSelector.SetScope(this, this);

                        foreach (var key in res.Keys)
                            this.Resources[key] = res[key];
                    }
                }
            }

            Setup(null);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The tooltip is reassigned on each hover because setup can clear it.
            this.ToolTip = PropertyToolTipPresenter;
        }

        private ContentPresenter PropertyToolTipPresenter
        {
            get
            {
                // Built once on first use; its bindings to Property and PropertyToolTipTemplate
                // carry later changes.
                if (_propertyToolTipPresenter == null)
                {
                    _propertyToolTipPresenter = new ContentPresenter();
                    _propertyToolTipPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Property)) { Source = this });
                    _propertyToolTipPresenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding(nameof(PropertyToolTipTemplate)) { Source = this });
                }

                return _propertyToolTipPresenter;
            }
        }

        private static void OnItemChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            PropertyControl pi = d as PropertyControl;

            // Set even when the new item is null, so an assignment of null still counts toward
            // SkipSetup.
            pi._itemSet = true;

            // Only the old item loses its listener here; a new item gains one in SetupFrom when
            // the property needs it.
            if (e.OldValue is INotifyPropertyChanged) {
                PropertyChangedEventManager.RemoveListener(e.OldValue as INotifyPropertyChanged, pi, string.Empty);
            }

            if (pi._propertySet) {
                // The first real item after null always triggers setup. Otherwise setup reruns
                // when the value goes through ItemPropertyValue or the inherited flag asks for it.
                if (e.OldValue == null || pi._needsSetupAfterItemChange || SetupAfterItemChange(pi)) {
                    pi.SetupFromProperty();
                }
            }
        }

        private static void OnPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {

            PropertyControl pi = d as PropertyControl;

            // Setup waits for Item; when Item is already assigned, a new property rebuilds
            // everything.
            pi._propertySet = true;

            if (pi._itemSet)
            {
                pi.SetupFromProperty();
            }
        }

        private void SetupTemplatesForNumberProperty(
            IProperty property, MetadataCollection metadata, object owner, Type valueType, string context)
        {
            // The ShowQuality flag is read from this control as a QualifiedValueEditor attached
            // value and passed to double templates only.
            bool showQuality = (bool)GetValue(QualifiedValueEditor.ShowQualityProperty);

            if (valueType == typeof(double))
            {
                // A default viewer is created only when metadata gave none and the factory is set;
                // int viewers always pass false for showing quality.
                if (this.ViewerTemplate == null && CreateDoublePropertyViewerTemplate != null)
                    this.ViewerTemplate = CreateDoublePropertyViewerTemplate(new DataTemplateInput(property, owner, context, showQuality, false));
            }
            else if (valueType == typeof(int))
            {
                if (this.ViewerTemplate == null && CreateIntPropertyViewerTemplate != null)
                    this.ViewerTemplate = CreateIntPropertyViewerTemplate(new DataTemplateInput(property, owner, context, false, false));
            }

            // An editor is chosen only for a writable value of known type without an explicit one.
            // The metadata allocator comes first, then the type dictionary, so other types without
            // an allocator get no editor.
            if (this.AssigningEditorTemplate == null && valueType != null && !this.IsReadOnlyValueAccess)
            { 
                Func<DataTemplateInput, DataTemplate> createEditorTemplate = null;

                createEditorTemplate = Metadata.EditorTemplateAllocator.GetValue(property.Metadata, owner, context);

                if (createEditorTemplate == null)
                {
                    PropertyEditorTemplateFactories.TryGetValue(valueType, out createEditorTemplate);
                }

                if (createEditorTemplate != null)
                    this.AssigningEditorTemplate = createEditorTemplate(new DataTemplateInput(
                        property, owner, context, showQuality, false));
            }
        }

        /// <summary>
        /// True when the value is bound through ItemPropertyValue, where a new item must trigger
        /// setup again.
        /// </summary>
        private bool _needsSetupAfterItemChange;

        private ContentPresenter _propertyToolTipPresenter;

        /// <summary>
        /// These two flags gate SkipSetup and the change callbacks until both dependency properties
        /// have been assigned.
        /// </summary>
        private bool _itemSet;
        private bool _propertySet;
    }
}
