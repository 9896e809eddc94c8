/*
 * Shows one value through a swappable data template and decides whether that template only
 * displays the value, edits it in place, or lets the user assign a new one. The control reads
 * three read-only flags to pick one of three context objects. It then picks a template for that
 * context, either from its own template properties or from the shared contextual template
 * selector, and binds the template part's Content to Value through ValueConverter. Most property
 * change callbacks go through Setup, and a counter-based deferral stops nested changes from
 * rebuilding the presenter while a setup is already running. The static helpers build the default
 * viewer and editor templates and register them in a ResourceDictionary under a context and a
 * value type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LorsaRa.Common;
using System.Printing;
using LorsaRa.UI.WPF.Containments;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Common.Conditions;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// The part is looked up in OnApplyTemplate; if a template does not provide it, setup never
    /// runs and no value is shown.
    /// </summary>
    [TemplatePart(Name = "ValuePresenter", Type = typeof(ContentPresenter))]
    public class ValueControl : Control
    {
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ValueTypeProperty;
        public static readonly DependencyProperty ValueConverterProperty;
        public static readonly DependencyProperty ViewerTemplateProperty;
        public static readonly DependencyProperty EditorTemplateProperty;
        public static readonly DependencyProperty AssigningEditorTemplateProperty;
        /// <summary>
        /// IsReadOnly, IsReadOnlyValueAccess and IsReadOnlyValue together choose the context in
        /// GetContext, and IsReadOnlyValueAccess also sets the mode of the Content binding.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty IsReadOnlyValueAccessProperty;
        public static readonly DependencyProperty IsReadOnlyValueProperty;
        /// <summary>
        /// The context is recomputed on every setup that is not skipped, so a value assigned from
        /// outside is replaced by the one GetContext derives.
        /// </summary>
        public static readonly DependencyProperty ContextProperty;
        /// <summary>
        /// NumberFormat is attached and inherited, so setting it on any ancestor reaches the
        /// TextBlock built by CreateNumberViewerTemplate.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty;
        public static readonly DependencyProperty ValidationRuleProperty;
        /// <summary>
        /// These three objects are compared by reference in GetValueTemplateProperty and also serve
        /// as keys for Helper.Add and for the selector instances, so callers must pass these exact
        /// objects.
        /// </summary>
        public static readonly object ViewerContext;
        public static readonly object EditorContext;
        public static readonly object AssigningEditorContext;
        /// <summary>
        /// This is created on the first DeferSetup call and then reused for the rest of the
        /// control's life.
        /// </summary>
        private DeferSetupHelper _deferSetupHelper;
        private ContentPresenter _valuePresenter;
        /// <summary>
        /// A value above zero makes SkipSetup true, so any Setup call made during a deferral
        /// returns at once.
        /// </summary>
        private int _skipSetupCount;

        static ValueControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueControl), new FrameworkPropertyMetadata(typeof(ValueControl)));
            // These must be assigned before ContextProperty is registered, because its default
            // metadata reads AssigningEditorContext; registering it earlier would give the
            // property a null default.
            ViewerContext = "Viewer";
            EditorContext = "Editor";
            AssigningEditorContext = "AssigningEditor";
            // The property binds two-way by default, so a binding on Value without an explicit
            // mode also receives edits made in the presenter.
            ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
            ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(System.Type), typeof(ValueControl), new FrameworkPropertyMetadata(OnValueTypeChanged));
            // The default converter passes values through on the way in and converts typed-back
            // values to the value's type on the way out. DisplayValue skips it.
            ValueConverterProperty = DependencyProperty.Register("ValueConverter", typeof(IValueConverter), typeof(ValueControl), new UIPropertyMetadata(Converter.Instance, OnDependencyPropertyChanged));
            ViewerTemplateProperty = DependencyProperty.Register("ViewerTemplate", typeof(DataTemplate), typeof(ValueControl), new UIPropertyMetadata(OnDependencyPropertyChanged));
            EditorTemplateProperty = DependencyProperty.Register("EditorTemplate", typeof(DataTemplate), typeof(ValueControl), new UIPropertyMetadata(OnDependencyPropertyChanged));
            AssigningEditorTemplateProperty = DependencyProperty.Register("AssigningEditorTemplate", typeof(DataTemplate), typeof(ValueControl), new UIPropertyMetadata(OnDependencyPropertyChanged));
            // Sharing the Helper property through AddOwner with Inherits lets a read-only flag set
            // on a containing element reach every ValueControl below it.
            IsReadOnlyProperty = Helper.IsReadOnlyProperty.AddOwner(typeof(ValueControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnDependencyPropertyChanged));
            IsReadOnlyValueAccessProperty = DependencyProperty.Register("IsReadOnlyValueAccess", typeof(bool), typeof(ValueControl), new UIPropertyMetadata(OnDependencyPropertyChanged));
            // The default of true means that, with IsReadOnlyValueAccess on, the control shows the
            // viewer until IsReadOnlyValue is cleared.
            IsReadOnlyValueProperty = DependencyProperty.Register("IsReadOnlyValue", typeof(bool), typeof(ValueControl), new UIPropertyMetadata(true, OnDependencyPropertyChanged));
            ContextProperty = DependencyProperty.Register("Context", typeof(object), typeof(ValueControl), new UIPropertyMetadata(AssigningEditorContext, OnDependencyPropertyChanged));
            NumberFormatProperty = DependencyProperty.RegisterAttached("NumberFormat", typeof(string), typeof(ValueControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
            // Changing this rule routes through OnDependencyPropertyChanged and causes the Content
            // binding to be rebuilt.
            ValidationRuleProperty = DependencyProperty.RegisterAttached("ValidationRule", typeof(ValidationRule), typeof(ValueControl), new PropertyMetadata(OnDependencyPropertyChanged));
            // This runs last because it uses AssigningEditorContext, which is assigned above.
            InitDefaultContextualTemplates();
        }
        public static string GetNumberFormat(DependencyObject obj)
        {
            return (string)obj.GetValue(NumberFormatProperty);
        }

        public static void SetNumberFormat(DependencyObject obj, string value)
        {
            obj.SetValue(NumberFormatProperty, value);
        }
        /// <summary>
        /// Reuses the given binding when there is one, but always overwrites its Path and sets its
        /// mode to OneWay.
        /// </summary>
        public static Binding SetupOneWayBinding(Binding binding = null, string path = null)
        {
            if (binding == null)
            {
                binding = new Binding();
            }
            binding.Path = new PropertyPath(path);
            binding.Mode = BindingMode.OneWay;
            return binding;
        }
        /// <summary>
        /// This builds on the one-way setup and then switches the mode. ValidatesOnExceptions turns
        /// conversion exceptions into validation errors, and NotifyOnSourceUpdated raises
        /// SourceUpdated after each write-back.
        /// </summary>
        public static Binding SetupTwoWayBinding(Binding binding = null, string path = "Value", UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.PropertyChanged)
        {
            binding = SetupOneWayBinding(binding, path);
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = updateSourceTrigger;
            binding.ValidatesOnExceptions = true;
            binding.NotifyOnSourceUpdated = true;
            return binding;
        }
        /// <summary>
        /// A two-way binding needs a path, so editors bind to the Content of the nearest ancestor
        /// ContentPresenter instead of to their data context. Writes to Content then flow through
        /// the presenter's binding built in Setup into Value. For example, a path of "Name" becomes
        /// "Content.Name", and a null or empty path becomes "Content".
        /// </summary>
        public static Binding CreateAssigningEditorBinding(string path = null, IValueConverter converter = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = "Content";
            }
            else
            {
                path = "Content." + path;
            }
            Binding result = ValueControl.SetupTwoWayBinding(null, path, UpdateSourceTrigger.PropertyChanged);
            // An ancestor level of 1 takes the closest ContentPresenter above the editor element,
            // which is the ValuePresenter when the template root sits directly in it.
            result.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContentPresenter), 1);
            result.Converter = converter;
            return result;
        }

        public event DependencyPropertyChangedEventHandler ValueChanged;
        public object Value
        {
            get
            {
                return this.GetValue(ValueControl.ValueProperty);
            }
            set
            {
                this.SetValue(ValueControl.ValueProperty, value);
            }
        }

        public System.Type ValueType
        {
            get
            {
                return (System.Type)this.GetValue(ValueControl.ValueTypeProperty);
            }
            set
            {
                this.SetValue(ValueControl.ValueTypeProperty, value);
            }
        }

        public IValueConverter ValueConverter
        {
            get
            {
                return (IValueConverter)this.GetValue(ValueControl.ValueConverterProperty);
            }
            set
            {
                this.SetValue(ValueControl.ValueConverterProperty, value);
            }
        }

        /// <summary>
        /// Used as the item when the fallback selector picks a template. When the identity
        /// converter is in place, it is skipped because its result would equal Value.
        /// </summary>
        public object DisplayValue
        {
            get
            {
                object result = this.Value;
                IValueConverter valueConverter = this.ValueConverter;
                if (valueConverter != null && valueConverter != ValueControl.Converter.Instance)
                {
                    // The culture comes from the control's Language, so template selection sees
                    // the value as it would be converted for display.
                    result = valueConverter.Convert(result, typeof(object), this, this.Language.GetEquivalentCulture());
                }
                return result;
            }
        }

        public DataTemplate ViewerTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ValueControl.ViewerTemplateProperty);
            }
            set
            {
                this.SetValue(ValueControl.ViewerTemplateProperty, value);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ValueControl.EditorTemplateProperty);
            }
            set
            {
                this.SetValue(ValueControl.EditorTemplateProperty, value);
            }
        }

        public DataTemplate AssigningEditorTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ValueControl.AssigningEditorTemplateProperty);
            }
            set
            {
                this.SetValue(ValueControl.AssigningEditorTemplateProperty, value);
            }
        }

        public object Context
        {
            get
            {
                return this.GetValue(ValueControl.ContextProperty);
            }
            set
            {
                this.SetValue(ValueControl.ContextProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)this.GetValue(ValueControl.IsReadOnlyProperty);
            }
            set
            {
                this.SetValue(ValueControl.IsReadOnlyProperty, value);
            }
        }

        public bool IsReadOnlyValueAccess
        {
            get
            {
                return (bool)this.GetValue(ValueControl.IsReadOnlyValueAccessProperty);
            }
            set
            {
                this.SetValue(ValueControl.IsReadOnlyValueAccessProperty, value);
            }
        }

        public bool IsReadOnlyValue
        {
            get
            {
                return (bool)this.GetValue(ValueControl.IsReadOnlyValueProperty);
            }
            set
            {
                this.SetValue(ValueControl.IsReadOnlyValueProperty, value);
            }
        }

        /// <summary>
        /// This stays null until OnApplyTemplate finds the part, and SkipSetup treats null as a
        /// reason to do nothing.
        /// </summary>
        public ContentPresenter ValuePresenter
        {
            get
            {
                return _valuePresenter;
            }
        }

        public ValidationRule ValidationRule
        {
            get
            {
                return (ValidationRule)GetValue(ValidationRuleProperty);
            }
            set
            {
                SetValue(ValidationRuleProperty, value);
            }
        }

        /// <summary>
        /// Default ValueConverter. ConvertBack needs the owning control as the converter parameter,
        /// which Setup supplies.
        /// </summary>
        public class Converter : IValueConverter
        {
            public static readonly Converter Instance = new Converter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }

            /// <summary>
            /// The target type is taken from ValueType, or else from the runtime type of the
            /// current Value. When both are null, the typed value is returned as it is. For
            /// example, with no ValueType and a current Value of int 5, a typed string is handed to
            /// TypeHelper.ConvertTo with typeof(int).
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                ValueControl vc = parameter as ValueControl;
                object oldValue = vc.Value;
                Type vt = vc.ValueType;
                if (vt == null && oldValue != null)
                {
                    vt = oldValue.GetType();
                }
                if (vt != null)
                {
                    value = TypeHelper.ConvertTo(value, vt);
                }
                return value;
            }
        }

        /// <summary>
        /// Uses T both as the type the template is registered for and as the type whose factories
        /// the editor offers.
        /// </summary>
        public static void AddAssigningEditorTemplate<T>(ResourceDictionary resources, DataTemplate editorTemplate = null, bool canRemoveValue = true, bool showInstanceActions = true)
        {
            ValueControl.AddAssigningEditorTemplate<T, T>(resources, editorTemplate, canRemoveValue, showInstanceActions);
        }

        /// <summary>
        /// T1 selects the registered type and the type the InstanceValueEditor template is built
        /// for. T2 selects the FactoryProvider whose factories fill the editor, so an editor for
        /// one type can create instances from another type's factories.
        /// </summary>
        public static void AddAssigningEditorTemplate<T1, T2>(ResourceDictionary resources, DataTemplate editorTemplate = null, bool canRemoveValue = true, bool showInstanceActions = true)
        {
            DataTemplate template = InstanceValueEditor.CreateTemplate<T1>(editorTemplate, canRemoveValue);
            template.VisualTree.SetValue(InstanceValueEditor.ShowInstanceActionsProperty, showInstanceActions);
            template.VisualTree.SetValue(InstanceValueEditor.InstanceFactoriesProperty, LorsaRa.Common.Factories.FactoryProvider<T2>.Instance.Factories);
            Helper.Add(resources, template, ValueControl.AssigningEditorContext, typeof(T1));
        }

        /// <summary>
        /// Takes the part from the new template and runs a full setup. The null property makes
        /// Setup rebuild both the binding and the template choice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _valuePresenter = GetTemplateChild("ValuePresenter") as ContentPresenter;
            Setup(null);
        }

        /// <summary>
        /// Shows the multi-culture value's Current text, left aligned, with no trimming.
        /// </summary>
        public static DataTemplate CreateDefaultMultiCultureStringViewerTemplate()
        {
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, SetupOneWayBinding(null, "Current"));
            textBlockFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Left);
            return new DataTemplate { VisualTree = textBlockFactory };
        }

        public static DataTemplate CreateDefaultMultiCultureStringViewerWithTrimmingTemplate()
        {
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, SetupOneWayBinding(null, "Current"));
            // Text is cut with an ellipsis and does not wrap, so the tooltip carries the full
            // Current text.
            textBlockFactory.SetBinding(TextBlock.ToolTipProperty, SetupOneWayBinding(null, "Current"));
            textBlockFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Left);
            textBlockFactory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.NoWrap);
            textBlockFactory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.WordEllipsis);
            return new DataTemplate { VisualTree = textBlockFactory };
        }

        /// <summary>
        /// The text box writes back through the presenter's Content, so edits reach Value. Gray is
        /// used for the default foreground, and acceptsReturn controls whether Enter inserts a new
        /// line.
        /// </summary>
        public static DataTemplate CreateDefaultStringTemplate(bool acceptsReturn = false)
        {
            DataTemplate result = Helper.CreateTemplate<string, TextBoxWithDefaultValue>(TextBoxWithDefaultValue.TextValueProperty, CreateAssigningEditorBinding());
            result.VisualTree.SetValue(TextBoxWithDefaultValue.DefaultForegroundProperty, System.Windows.Media.Brushes.Gray);
            result.VisualTree.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
            result.VisualTree.SetValue(TextBoxBase.AcceptsReturnProperty, acceptsReturn);
            return result;
        }
        public static void AddDefaultStringTemplate(ResourceDictionary resources)
        {
            Helper.Add(resources, CreateDefaultStringTemplate(), ValueControl.AssigningEditorContext, typeof(string));
        }

        /// <summary>
        /// Registers a formatted TextBlock as the viewer and a right-aligned text box as the
        /// assigning editor, both for every type in NumberTypes.
        /// </summary>
        public static void AddDefaultNumbersTemplate(ResourceDictionary resources, bool delayBindingUpdate = false, bool selectAllOnFocus = false)
        {
            DataTemplate template = CreateNumberViewerTemplate();
            Helper.Add(resources, template, ValueControl.ViewerContext, LorsaRa.Common.Helper.NumberTypes);
            FrameworkElementFactory textBoxFactory = new FrameworkElementFactory(typeof(TextBoxWithDefaultValue));
            // bindingOneWay holds the two-way binding from CreateAssigningEditorBinding. Only its
            // trigger changes when delayBindingUpdate is set.
            Binding bindingOneWay = ValueControl.CreateAssigningEditorBinding();
            if (delayBindingUpdate)
            {
                // prevents the source from being updated while typing but only after pressing enter or when losing focus.
                bindingOneWay.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

                // allow the user to press the enter key in order to edit text but update the binding immediately
                textBoxFactory.AddHandler(UIElement.KeyDownEvent, new System.Windows.Input.KeyEventHandler((object o, System.Windows.Input.KeyEventArgs e) =>
                {
                    // The handler gets the sender as a TextBox and pushes the pending text on
                    // Return. Marking the event handled keeps the key from reaching later
                    // handlers.
                    if (e.Key == System.Windows.Input.Key.Return)
                    {
                        System.Windows.Data.BindingExpression be = (o as TextBox).GetBindingExpression(TextBoxWithDefaultValue.TextValueProperty);
                        if (be != null)
                        {
                            be.UpdateSource();
                        }
                        e.Handled = true;
                    }
                }));
            }
            textBoxFactory.SetBinding(TextBoxWithDefaultValue.TextValueProperty, bindingOneWay);
            textBoxFactory.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Right);
            textBoxFactory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            // selectAllOnFocus is passed straight to TextBoxWithDefaultValue.
            textBoxFactory.SetValue(TextBoxWithDefaultValue.SelectAllOnFocusProperty, selectAllOnFocus);
            template = new DataTemplate { VisualTree = textBoxFactory };
            Helper.Add(resources, template, ValueControl.AssigningEditorContext, LorsaRa.Common.Helper.NumberTypes);
        }

        /// <summary>
        /// Formats the value using the NumberFormat inherited at the TextBlock itself; the
        /// RelativeSource Self binding below reads it there.
        /// </summary>
        public static DataTemplate CreateNumberViewerTemplate()
        {
            MultiBinding multiBinding = new MultiBinding()
            {
                Converter = new DelegateMultiConverter(
                    v =>
                    {
                        object val = v[0];
                        string numberFormat = v[1] as string;
                        IFormattable formattable = val as IFormattable;
                        // A format is applied only when the value is IFormattable and a format is
                        // set. The null provider means the current culture, so 3.14159 with "F2"
                        // gives "3.14" in an English culture. A null value yields null text.
                        if (formattable != null && numberFormat != null)
                        {
                            return formattable.ToString(numberFormat, null);
                        }
                        return val?.ToString();
                    })
            };
            multiBinding.Bindings.Add(SetupOneWayBinding());
            multiBinding.Bindings.Add(new Binding
            {
                RelativeSource = RelativeSource.Self,
                Path = new PropertyPath(NumberFormatProperty)
            });
            DataTemplate result = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, multiBinding);
            result.VisualTree.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            result.VisualTree.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            return result;
        }

        /// <summary>
        /// The viewer shows the bool as text through BoolToTextConverter, and the assigning editor
        /// is a right-aligned CheckBox bound through the presenter's Content.
        /// </summary>
        public static void AddCheckBoxBoolTemplate(ResourceDictionary resources)
        {
            Type type = typeof(bool);
            DataTemplate template = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty,
                new Binding
                {
                    Mode = BindingMode.OneWay,
                    Converter = Common.WPF.Converters.BoolToTextConverter.Instance
                });
            Helper.Add(resources, template, ValueControl.ViewerContext, type);
            FrameworkElementFactory checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, CreateAssigningEditorBinding());
            checkBoxFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            template = new DataTemplate { VisualTree = checkBoxFactory };
            Helper.Add(resources, template, ValueControl.AssigningEditorContext, type);
        }

        /// <summary>
        /// Unlike the registered variant, this binds IsChecked two-way to the given path on the
        /// data context, not through the ancestor presenter.
        /// </summary>
        public static DataTemplate CreateCheckBoxBoolTemplate(string path)
        {
            FrameworkElementFactory checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, SetupTwoWayBinding(null, path));
            checkBoxFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            return new DataTemplate { VisualTree = checkBoxFactory };
        }

        /// <summary>
        /// The combo box offers exactly true and false. One text template renders both its items
        /// and, registered a second time, the viewer.
        /// </summary>
        public static void AddComboBoxBoolTemplate(ResourceDictionary resources)
        {
            Type type = typeof(bool);
            DataTemplate subTemplate = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty,
                new Binding
                {
                    Mode = BindingMode.OneWay,
                    Converter = Common.WPF.Converters.BoolToTextConverter.Instance
                });
            DataTemplate template = Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, CreateAssigningEditorBinding());
            template.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, new[] { true, false });
            template.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, subTemplate);
            Helper.Add(resources, template, ValueControl.AssigningEditorContext, type);
            Helper.Add(resources, subTemplate, ValueControl.ViewerContext, type);
        }

        /// <summary>
        /// Registers a viewer only, showing the Current text of a ResourceValue&lt;string&gt;.
        /// </summary>
        public static void AddResourceValueTemplate(ResourceDictionary resources)
        {
            Type type = typeof(ResourceValue<string>);
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, SetupOneWayBinding(null, "Current"));
            textBlockFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Left);
            DataTemplate template = new DataTemplate { VisualTree = textBlockFactory };
            Helper.Add(resources, template, ValueControl.ViewerContext, type);
        }

        /// <summary>
        /// Registers the viewer for IMultiCulture&lt;string&gt;, an editor for both
        /// IMultiCulture&lt;string&gt; and ResourceValue&lt;string&gt;, and assigning editors for
        /// both types.
        /// </summary>
        public static void AddDefaultMultiCultureStringTemplate(ResourceDictionary resources, bool showDetailEditorButton = false, bool showInstanceActions = false, bool editCurrent = true, ValidationRule stringValidationRule = null, LorsaRa.Common.Factories.Factory<MultiCulture<string>> factory = null)
        {
            Type type = typeof(IMultiCulture<string>);
            DataTemplate template = CreateDefaultMultiCultureStringViewerTemplate();
            Helper.Add(resources, template, ValueControl.ViewerContext, type);
            // The same display-only template is reused as the editor-context template for
            // ResourceValue<string>.
            Helper.Add(resources, template, ValueControl.EditorContext, typeof(ResourceValue<string>));
            template = (showDetailEditorButton ? MultiCultureStringViewModel.GetDefaultView() : MultiCultureStringViewModel.GetSimpleView());
            // Each hosted view gets a new MultiCultureStringViewModel built from the factory and
            // the model. editCurrent is passed negated.
            template = template.CreateViewHostTemplate<MultiCulture<string>>(CreateAssigningEditorBinding(), (host, m) => new MultiCultureStringViewModel(factory, m, !editCurrent));
            Helper.Add(resources, template, ValueControl.EditorContext, type);
            // With instance actions, the editor is wrapped in an InstanceValueEditor; without
            // them, it is registered directly as the assigning editor.
            if (showInstanceActions)
            {
                ValueControl.AddAssigningEditorTemplate<IMultiCulture<string>>(resources, template, canRemoveValue: true, showInstanceActions: showInstanceActions);
            }
            else
            {
                Helper.Add(resources, template, ValueControl.AssigningEditorContext, type);
            }
            // The ResourceValue<string> assigning editor uses the default inner template but
            // offers the IMultiCulture<string> factories.
            ValueControl.AddAssigningEditorTemplate<ResourceValue<string>, IMultiCulture<string>>(resources, null, canRemoveValue: true, showInstanceActions: showInstanceActions);
        }
        /// <summary>
        /// Builds the same hosted editor as the registering method above, without adding it to any
        /// dictionary.
        /// </summary>
        public static DataTemplate CreateDefaultMultiCultureStringTemplate(bool showDetailEditorButton = false, bool editCurrent = true, LorsaRa.Common.Factories.Factory<MultiCulture<string>> factory = null)
        {
            DataTemplate template = (showDetailEditorButton ? MultiCultureStringViewModel.GetDefaultView() : MultiCultureStringViewModel.GetSimpleView());
            return template.CreateViewHostTemplate<MultiCulture<string>>(CreateAssigningEditorBinding(), (host, m) => new MultiCultureStringViewModel(factory, m, !editCurrent));
        }

        /// <summary>
        /// The editor-context template for Uri binds two-way to a "Uri" path on the data context.
        /// The IUri assigning editor always allows removing the value and shows instance actions.
        /// </summary>
        public static void AddDefaultIUriTemplate(ResourceDictionary resources)
        {
            DataTemplate template = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Uri, LorsaRa.Common.UriEditorViewModel>(null, SetupTwoWayBinding(null, "Uri"));
            Helper.Add(resources, template, ValueControl.EditorContext, typeof(Uri));
            ValueControl.AddAssigningEditorTemplate<LorsaRa.Common.IUri>(resources, null, canRemoveValue: true, showInstanceActions: true);
        }

        /// <summary>
        /// Unlike the IUri variant, this edits a plain Uri in the assigning-editor context, bound
        /// through the presenter's Content.
        /// </summary>
        public static void AddDefaultUriTemplate(ResourceDictionary resources)
        {
            DataTemplate template = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Uri, LorsaRa.Common.UriEditorViewModel>(null, CreateAssigningEditorBinding());
            Helper.Add(resources, template, ValueControl.AssigningEditorContext, typeof(Uri));
        }

        /// <summary>
        /// Each hosted view gets an IntervalEditorViewModel&lt;T&gt; for the model and the given
        /// converter. The editor is registered for IIntervalWritable&lt;T&gt;, and an
        /// InstanceValueEditor is registered as its assigning editor.
        /// </summary>
        public static void AddDefaultIntervalTemplate<T>(ResourceDictionary resources, DataTemplate view, IValueConverter converter = null)
        {
            DataTemplate template = view.CreateViewHostTemplate<IIntervalWritable<T>>(CreateAssigningEditorBinding(), (LorsaRa.UI.WPF.MVVM.ViewHost host, IIntervalWritable<T> m) => new IntervalEditorViewModel<T>() { Model = m, ValueConverter = converter });
            Helper.Add(resources, template, ValueControl.EditorContext, typeof(IIntervalWritable<T>));
            ValueControl.AddAssigningEditorTemplate<IIntervalWritable<T>>(resources, null, true, true);
        }

        /// <summary>
        /// The combo box writes the selection through the presenter's Content. Its items come from
        /// another item's "AvailableOutputColors" property, and each item is shown as text through
        /// EnumToTextConverter.
        /// </summary>
        public static DataTemplate CreateOutputColorTemplate()
        {
            DataTemplate result = Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.CreateAssigningEditorBinding());
            result.VisualTree.SetBinding(ItemsControl.ItemsSourceProperty, PropertyDefinitions.PropertyControl.CreateOtherItemPropertyBinding("AvailableOutputColors"));
            Binding textBlockBinding = new Binding();
            textBlockBinding.Mode = BindingMode.OneWay;
            textBlockBinding.Converter = LorsaRa.Common.WPF.Converters.EnumToTextConverter.Create<OutputColor>(
                name => new ResourceValue<string>(name),
                "OutputColor_Unknown");
            DataTemplate valueTemplate = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, textBlockBinding);
            result.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, valueTemplate);
            return result;
        }

        /// <summary>
        /// Builds two qualified interval editors from one shared view: one assigns
        /// Interval&lt;T&gt; values, and one edits the Containment of a
        /// ContainmentCondition&lt;T&gt;. Both carry the same quality and display quality.
        /// </summary>
        public static void AddQualifiedIntervalTemplate<T>(ResourceDictionary resources, IValueConverter converter, IQuality quality, IQuality displayQuality)
        {
            // Under unit tests the method does nothing, because the lookup below goes through
            // Application.Current.
            if (LorsaRa.Common.ApplicationInfo.IsUnitTest)
            {
                return;
            }
            // FindResource throws when the key cannot be found.
            DataTemplate template = System.Windows.Application.Current.FindResource(new ComponentResourceKey(typeof(ValueControl), "DefaultIntervalView")) as DataTemplate;
            DataTemplate template2 = template.CreateViewHostTemplate<IIntervalWritable<T>, QualifiedIntervalEditor<T>>(ValueControl.CreateAssigningEditorBinding(), m => new QualifiedIntervalEditor<T>.QualifiedIntervalModel()
            {
                ValueConverter = converter,
                Model = m
            });
            template2.VisualTree.SetValue(QualifiedIntervalEditor<T>.QualityProperty, quality);
            template2.VisualTree.SetValue(QualifiedIntervalEditor<T>.DisplayQualityProperty, displayQuality);
            Helper.Add(resources, template2, ValueControl.AssigningEditorContext, typeof(Interval<T>));
            // This second editor binds two-way to the data context's Containment instead of to the
            // presenter's Content.
            template2 = template.CreateViewHostTemplate<IIntervalWritable<T>, QualifiedIntervalEditor<T>>(new Binding("Containment") { Mode = BindingMode.TwoWay }, m => new QualifiedIntervalEditor<T>.QualifiedIntervalModel()
            {
                ValueConverter = converter,
                Model = m
            });
            template2.VisualTree.SetValue(QualifiedIntervalEditor<T>.QualityProperty, quality);
            template2.VisualTree.SetValue(QualifiedIntervalEditor<T>.DisplayQualityProperty, displayQuality);
            // Helper.Add is called here without a context, so this template is registered with
            // only its DataType set.
            template2.DataType = typeof(ContainmentCondition<T>);
            Helper.Add(resources, template2);
        }

        /// <summary>
        /// Derived controls can add further reasons to skip setup. When overriding, keep the base
        /// conditions, because both Setup paths rely on the presenter being present.
        /// </summary>
        protected virtual bool SkipSetup
        {
            get
            {
                return _valuePresenter == null || _skipSetupCount > 0;
            }
        }

        /// <summary>
        /// With IsReadOnly the result is Viewer. Otherwise, when IsReadOnlyValueAccess is false the
        /// result is AssigningEditor. When it is true, the result is Editor only if IsReadOnlyValue
        /// is false, and Viewer otherwise.
        /// </summary>
        protected object GetContext()
        {
            object result = ValueControl.ViewerContext;
            if (!IsReadOnly)
            {
                if (IsReadOnlyValueAccess)
                {
                    if (!IsReadOnlyValue)
                    {
                        result = ValueControl.EditorContext;
                    }
                }
                else
                {
                    result = ValueControl.AssigningEditorContext;
                }
            }
            return result;
        }

        /// <summary>
        /// A template set on the control for this context wins. Otherwise the shared selector for
        /// the context chooses one from DisplayValue, with this control as the container.
        /// </summary>
        protected DataTemplate SelectValueTemplate(object context)
        {
            DependencyProperty property = ValueControl.GetValueTemplateProperty(context);
            DataTemplate result = null;
            result = (GetValue(property) as DataTemplate);
            if (result == null)
            {
                ContextualDataTemplateSelector selector = ContextualDataTemplateSelector.Instances[context, true];
                object displayValue = this.DisplayValue;
                result = selector.SelectTemplate(displayValue, this);
            }
            return result;
        }

        /// <summary>
        /// Setting Context fires its own change callback. The deferral makes that nested Setup
        /// return, so the presenter is configured once, by the call below.
        /// </summary>
        protected void Setup(DependencyProperty property)
        {
            if (SkipSetup)
            {
                return;
            }
            using (DeferSetup())
            {
                object context = GetContext();
                Context = context;
                Setup(_valuePresenter, property);
            }
            // This runs after the deferral has ended, so the presenter's Content is refreshed from
            // Value with the new binding and converter.
            SynchronizeConvertedValue(true);
        }

        /// <summary>
        /// Every call raises the skip counter by one and returns the same helper. Each call must be
        /// matched by exactly one Dispose. For example, nested calls take the count from 0 to 1 to
        /// 2, and the two disposals bring it back to 0.
        /// </summary>
        protected IDisposable DeferSetup()
        {
            if (_deferSetupHelper == null)
            {
                _deferSetupHelper = new DeferSetupHelper(this);
            }
            else
            {
                _deferSetupHelper.Suppress();
            }
            return _deferSetupHelper;
        }

        /// <summary>
        /// When fromValue is true, the presenter's Content is refreshed from Value; when false,
        /// Content is pushed back into Value. Nothing happens without a presenter or a Content
        /// binding.
        /// </summary>
        protected void SynchronizeConvertedValue(bool fromValue)
        {
            if (_valuePresenter == null)
            {
                return;
            }
            System.Windows.Data.BindingExpression be = BindingOperations.GetBindingExpression(_valuePresenter, ContentPresenter.ContentProperty);
            if (be == null)
            {
                return;
            }
            if (fromValue)
            {
                be.UpdateTarget();
                return;
            }
            be.UpdateSource();
        }

        /// <summary>
        /// A new value triggers setup only when a different template may be needed. For example,
        /// going from 3 to 5 keeps the template, while going from 3 to "x", or from null to 3,
        /// re-runs Setup. If both values count as null, the flag keeps its true value and Setup
        /// also runs.
        /// </summary>
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            bool flag = !SkipSetup;
            if (flag)
            {
                bool flag2 = TypeHelper.IsNull(e.NewValue);
                if (flag2 ^ TypeHelper.IsNull(e.OldValue))
                {
                    flag = true;
                }
                else if (!flag2)
                {
                    flag = (e.NewValue.GetType() != e.OldValue.GetType());
                }
                if (flag)
                {
                    Setup(e.Property);
                }
            }
            // The event is raised even while setup is skipped or deferred, so listeners also see
            // value changes caused by coercion in OnValueTypeChanged.
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }


        /// <summary>
        /// Uses reference comparison, so any object other than the three static contexts, even an
        /// equal string built at run time, throws.
        /// </summary>
        protected static DependencyProperty GetValueTemplateProperty(object context)
        {
            if (context == ValueControl.ViewerContext)
            {
                return ValueControl.ViewerTemplateProperty;
            }
            if (context == ValueControl.EditorContext)
            {
                return ValueControl.EditorTemplateProperty;
            }
            if (context == ValueControl.AssigningEditorContext)
            {
                return ValueControl.AssigningEditorTemplateProperty;
            }
            throw new ArgumentException(string.Format("Context {0} is unknown.", context), "context");
        }

        /// <summary>
        /// All DeferSetup calls share one instance, which only adjusts the owner's counter. Its
        /// constructor counts the first deferral, and Suppress counts each later one.
        /// </summary>
        private class DeferSetupHelper : IDisposable
        {
            private ValueControl _owner;

            public DeferSetupHelper(ValueControl owner)
            {
                _owner = owner;
                owner._skipSetupCount++;
            }

            public void Dispose()
            {
                _owner._skipSetupCount--;
            }

            public void Suppress()
            {
                _owner._skipSetupCount++;
            }
        }

        /// <summary>
        /// A single callback serves most properties. It passes the changed property on, so the
        /// private Setup can decide between rebinding and only re-selecting the template.
        /// </summary>
        protected static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueControl).Setup(e.Property);
        }

        private void Setup(ContentPresenter valuePresenter, DependencyProperty property)
        {
            // Two decisions are made here. The first is whether the Content binding must be
            // rebuilt. That happens on a full setup (null property), on a change that alters the
            // binding mode, converter or validation, or when no binding exists yet. The second is
            // whether the template must be re-selected, which happens on any rebuild or on a change
            // to the value, its type, the context, the value's writability or a template.
            bool flag = property == null || property == ValueControl.IsReadOnlyProperty || property == ValueControl.IsReadOnlyValueAccessProperty || property == ValueControl.ValidationRuleProperty || property == ValueControl.ValueConverterProperty || valuePresenter.GetBindingExpression(ContentPresenter.ContentProperty) == null;
            bool flag2 = flag || (property == ValueControl.ValueProperty || property == ValueControl.ValueTypeProperty || property == ValueControl.ContextProperty || property == ValueControl.IsReadOnlyValueProperty || property == ValueControl.ViewerTemplateProperty || property == ValueControl.EditorTemplateProperty || property == ValueControl.AssigningEditorTemplateProperty);
            if (flag)
            {
                // Source is the control itself. With IsReadOnlyValueAccess the binding is OneWay,
                // so editors inside the presenter cannot write back to Value.
                Binding binding = new Binding("Value")
                {
                    Source = this,
                    Mode = (IsReadOnlyValueAccess ? BindingMode.OneWay : BindingMode.TwoWay)
                };
                IValueConverter valueConverter = ValueConverter;
                if (valueConverter != null)
                {
                    binding.Converter = valueConverter;
                    // The control is passed as the parameter so that Converter.ConvertBack can
                    // read the current Value and ValueType.
                    binding.ConverterParameter = this;
                }
                valuePresenter.SetBinding(ContentPresenter.ContentProperty, binding);
            }
            if (flag2)
            {
                // Uses the Context value that Setup has just assigned from GetContext.
                valuePresenter.ContentTemplate = SelectValueTemplate(Context);
            }
        }

        /// <summary>
        /// Only the assigning-editor selector is given this option; the viewer and editor selectors
        /// keep their default.
        /// </summary>
        private static void InitDefaultContextualTemplates()
        {
            ContextualDataTemplateSelector.Instances[ValueControl.AssigningEditorContext, true].TryStringTemplateIfTypeIsConvertibleFromString = true;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueControl).OnValueChanged(e);
        }

        /// <summary>
        /// The default type change and the coercion run while setup is deferred, so a Value changed
        /// by coercion does not rebuild the presenter. The single Setup afterwards re-selects the
        /// template for the new type.
        /// </summary>
        private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueControl owner = (d as ValueControl);
            using (owner.DeferSetup())
            {
                ContextualDataTemplateSelector.SetDefaultType(owner, (Type)e.NewValue);
                owner.CoerceValue(ValueControl.ValueProperty);
            }
            owner.Setup(e.Property);
        }

    }
}
