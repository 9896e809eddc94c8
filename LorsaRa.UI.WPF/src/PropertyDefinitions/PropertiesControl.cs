/*
 * Shows the properties of its Value as a sorted, optionally grouped collection view and moves
 * keyboard focus among the generated property editors. The property list comes either from
 * ValueProperties set directly or from a ValuePropertyProvider asked for PropertiesOf(Value). The
 * guard flags keep these two sources exclusive: setting ValueProperties from outside detaches the
 * provider, and a provider change clears a list it generated. Changes to Value, ValueProperties,
 * the comparer, ShowGroups or UseRowGroups rebuild ValuePropertiesView through Helper.CreateView.
 * Focus requests are retried through a System.Timers.Timer, marshalled back to the dispatcher, and
 * retried again once the ItemsControl has generated its containers.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.WPF;
using LorsaRa.UI.WPF.Colors;
using LorsaRa.UI.WPF.UserSettings;
using LorsaRa.UI.WPF.WeakEvent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
  /// <summary>
  /// Tells design tools which target type each style-valued property expects.
  /// </summary>
  [StyleTypedProperty(Property = "ValuePropertyContainerStyle", StyleTargetType = typeof (PropertiesControl))]
  [StyleTypedProperty(Property = "ValuePropertiesContainerStyle", StyleTargetType = typeof (ItemsControl))]
  public class PropertiesControl : ValueControl, IWeakEventListener
  {
    /// <summary>
    /// Defaults to true, and changing it rebuilds the view through
    /// RegeneratePropertiesViewCallback.
    /// </summary>
    public static readonly DependencyProperty ShowGroupsProperty = DependencyProperty.Register(nameof (ShowGroups), typeof (bool), typeof (PropertiesControl), new UIPropertyMetadata(true, new PropertyChangedCallback(RegeneratePropertiesViewCallback)));
    public static readonly DependencyProperty PropertyHeaderTemplateProperty = DependencyProperty.Register(nameof (PropertyHeaderTemplate), typeof (DataTemplate), typeof (PropertiesControl));
    /// <summary>
    /// The change callback moves the weak-event listener from the old provider to the new one and
    /// regenerates the property list.
    /// </summary>
    public static readonly DependencyProperty ValuePropertyProviderProperty = DependencyProperty.Register(nameof (ValuePropertyProvider), typeof (IPropertyProvider), typeof (PropertiesControl), new UIPropertyMetadata(new PropertyChangedCallback(OnValuePropertyProviderChanged)));
    public static readonly DependencyProperty ValuePropertyContainerStyleProperty = DependencyProperty.Register(nameof (ValuePropertyContainerStyle), typeof (Style), typeof (PropertiesControl));
    /// <summary>
    /// The change callback detaches the provider when the list is written from outside, and then
    /// rebuilds the view.
    /// </summary>
    public static readonly DependencyProperty ValuePropertiesProperty = DependencyProperty.Register(nameof (ValueProperties), typeof (IEnumerable<IProperty>), typeof (PropertiesControl), new UIPropertyMetadata(new PropertyChangedCallback(OnValuePropertiesChanged)));
    /// <summary>
    /// Assigned in the static constructor from the read-only key registered there, so only the
    /// private setter can write it.
    /// </summary>
    public static readonly DependencyProperty ValuePropertiesViewProperty;
    public static readonly DependencyProperty ValuePropertiesComparerProperty = DependencyProperty.Register(nameof (ValuePropertiesComparer), typeof (PropertiesComparer), typeof (PropertiesControl), new PropertyMetadata(new PropertyChangedCallback(OnValuePropertiesComparerChanged)));
    public static readonly DependencyProperty ValuePropertiesContainerStyleProperty = DependencyProperty.Register(nameof (ValuePropertiesContainerStyle), typeof (Style), typeof (PropertiesControl));
    public static readonly DependencyProperty ValuePropertiesContainerRowGroupStyleProperty = DependencyProperty.Register(nameof (ValuePropertiesContainerRowGroupStyle), typeof (GroupStyle), typeof (PropertiesControl));
    public static readonly DependencyProperty ValuePropertiesContainerGroupStyleProperty = DependencyProperty.Register(nameof (ValuePropertiesContainerGroupStyle), typeof (GroupStyle), typeof (PropertiesControl));
    public static readonly DependencyProperty PropertyHeaderColumnStyleProperty = DependencyProperty.Register(nameof (PropertyHeaderColumnStyle), typeof (Style), typeof (PropertiesControl));
    public static readonly DependencyProperty PropertyValueColumnStyleProperty = DependencyProperty.Register(nameof (PropertyValueColumnStyle), typeof (Style), typeof (PropertiesControl));
    /// <summary>
    /// Matched against IProperty.Name when the first focus target is chosen; it has no change
    /// callback, so changing it later does not move focus.
    /// </summary>
    public static readonly DependencyProperty FocusOnPropertyNameProperty = DependencyProperty.Register(nameof (FocusOnPropertyName), typeof (string), typeof (PropertiesControl), new PropertyMetadata((PropertyChangedCallback) null));
    public static readonly DependencyProperty FocusOnLoadedProperty = DependencyProperty.Register(nameof (FocusOnLoaded), typeof (bool), typeof (PropertiesControl), new PropertyMetadata(false));
    /// <summary>
    /// Read by SeparatorVisibilityConverter; when false, the last item's separator is collapsed.
    /// </summary>
    public static readonly DependencyProperty ShowLastSeparatorProperty = DependencyProperty.Register(nameof (ShowLastSeparator), typeof (bool), typeof (PropertiesControl), new PropertyMetadata(true));
    public static readonly DependencyProperty VerticalSeparatorVisibilityProperty = DependencyProperty.Register(nameof (VerticalSeparatorVisibility), typeof (Visibility), typeof (PropertiesControl), new PropertyMetadata(Visibility.Visible));
    /// <summary>
    /// Any value other than Visible is returned for every item by SeparatorVisibilityConverter and
    /// overrides ShowLastSeparator.
    /// </summary>
    public static readonly DependencyProperty HorizontalSeparatorVisibilityProperty = DependencyProperty.Register(nameof (HorizontalSeparatorVisibility), typeof (Visibility), typeof (PropertiesControl), new PropertyMetadata(Visibility.Visible));
    public static readonly DependencyProperty PropertyValuesHorizontalAlignmentProperty = DependencyProperty.Register(nameof (PropertyValuesHorizontalAlignment), typeof (HorizontalAlignment), typeof (PropertiesControl), new PropertyMetadata(HorizontalAlignment.Stretch));
    /// <summary>
    /// Rebuilds the view when changed, and makes ItemDataTemplateSelector use the vertical template
    /// for properties that carry RowGroup metadata.
    /// </summary>
    public static readonly DependencyProperty UseRowGroupsProperty = DependencyProperty.Register(nameof (UseRowGroups), typeof (bool), typeof (PropertiesControl), new UIPropertyMetadata(false, new PropertyChangedCallback(RegeneratePropertiesViewCallback)));
    private static readonly DependencyPropertyKey ValuePropertiesViewPropertyKey;
    public static ComponentResourceKey GroupStyleKey = new ComponentResourceKey(typeof (PropertiesControl), "GroupStyle");
    public static ComponentResourceKey RowGroupStyleKey = new ComponentResourceKey(typeof (PropertiesControl), "RowGroupStyle");
    public static ComponentResourceKey WrappingGroupStyleKey = new ComponentResourceKey(typeof (PropertiesControl), "WrappingGroupStyle");
    /// <summary>
    /// Looked up by the first constructor call and then shared by every later instance.
    /// </summary>
    private static Style DefaultValuePropertiesContainerStyle;
    /// <summary>
    /// True only while ValueProperties holds a list produced by the provider;
    /// OnValuePropertiesChanged resets it on every write.
    /// </summary>
    private bool _hasGeneratedValueProperties;
    /// <summary>
    /// Re-entrancy guard that is set while GenerateValueProperties writes ValueProperties, so that
    /// write neither recurses nor detaches the provider.
    /// </summary>
    private bool _skipGenerateValueProperties;
    /// <summary>
    /// Set while a provider change clears the generated list, so OnValuePropertiesChanged keeps the
    /// provider that was just assigned.
    /// </summary>
    private bool _skipClearValuePropertiesProvider;
    /// <summary>
    /// Taken from the template's ItemsControl in OnApplyTemplate; while it is null or not started,
    /// delayed focus requests do nothing.
    /// </summary>
    private ItemContainerGenerator _itemContainerGenerator;
    /// <summary>
    /// Pending focus target: it is kept when a focus attempt fails so a later retry can use it, and
    /// cleared once a focusable child is found.
    /// </summary>
    private IProperty _focusedProperty;
    /// <summary>
    /// At most one delayed focus timer exists per control; each new request disposes the previous
    /// one.
    /// </summary>
    private Timer _timer;
    /// <summary>
    /// Sentinel meaning "the first property in the view"; it is also the lock object that every
    /// instance shares for timer access.
    /// </summary>
    private static IProperty _tmpFirstProperty = new EmptyProperty();

    static PropertiesControl()
    {
      // Makes the theme style keyed by this type apply to the control.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (PropertiesControl), new FrameworkPropertyMetadata(typeof (PropertiesControl)));
      PropertiesControl.ValuePropertiesViewPropertyKey = DependencyProperty.RegisterReadOnly("ValuePropertiesView", typeof (ICollectionView), typeof (PropertiesControl), (PropertyMetadata) null);
      PropertiesControl.ValuePropertiesViewProperty = PropertiesControl.ValuePropertiesViewPropertyKey.DependencyProperty;
    }

    public PropertiesControl()
    {
      // The resource is resolved with this control's FindResource and cached statically; if the
      // found resource is not a Style, the cache stays null and the lookup runs again for the next
      // instance.
      if (PropertiesControl.DefaultValuePropertiesContainerStyle == null)
        PropertiesControl.DefaultValuePropertiesContainerStyle = this.FindResource(new ComponentResourceKey(typeof (ColorPicker), "PropertiesControlTreeViewItemStyle")) as Style;
      this.ValuePropertiesContainerStyle = PropertiesControl.DefaultValuePropertiesContainerStyle;
      // OnLoaded unsubscribes itself, so focus-on-load runs only for the first Loaded event.
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
      // The selector keeps a reference to this control so it can read UseRowGroups for each item.
      this.ItemTemplateSelector = new PropertiesControl.ItemDataTemplateSelector(this);
    }

    public DataTemplate PropertyHeaderTemplate
    {
      get
      {
        return (DataTemplate) this.GetValue(PropertiesControl.PropertyHeaderTemplateProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.PropertyHeaderTemplateProperty, value);
      }
    }

    public IPropertyProvider ValuePropertyProvider
    {
      get
      {
        return (IPropertyProvider) this.GetValue(PropertiesControl.ValuePropertyProviderProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertyProviderProperty, value);
      }
    }

    public Style ValuePropertyContainerStyle
    {
      get
      {
        return (Style) this.GetValue(PropertiesControl.ValuePropertyContainerStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertyContainerStyleProperty, value);
      }
    }

    public IEnumerable<IProperty> ValueProperties
    {
      get
      {
        return (IEnumerable<IProperty>) this.GetValue(PropertiesControl.ValuePropertiesProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertiesProperty, value);
      }
    }

    public ICollectionView ValuePropertiesView
    {
      get
      {
        return (ICollectionView) this.GetValue(PropertiesControl.ValuePropertiesViewProperty);
      }
      private set
      {
        this.SetValue(PropertiesControl.ValuePropertiesViewPropertyKey, value);
      }
    }

    public PropertiesComparer ValuePropertiesComparer
    {
      get
      {
        return (PropertiesComparer) this.GetValue(PropertiesControl.ValuePropertiesComparerProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertiesComparerProperty, value);
      }
    }

    public Style ValuePropertiesContainerStyle
    {
      get
      {
        return (Style) this.GetValue(PropertiesControl.ValuePropertiesContainerStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertiesContainerStyleProperty, value);
      }
    }

    public GroupStyle ValuePropertiesContainerGroupStyle
    {
      get
      {
        return (GroupStyle) this.GetValue(PropertiesControl.ValuePropertiesContainerGroupStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertiesContainerGroupStyleProperty, value);
      }
    }

    public GroupStyle ValuePropertiesContainerRowGroupStyle
    {
      get
      {
        return (GroupStyle) this.GetValue(PropertiesControl.ValuePropertiesContainerRowGroupStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ValuePropertiesContainerRowGroupStyleProperty, value);
      }
    }

    public Style PropertyHeaderColumnStyle
    {
      get
      {
        return (Style) this.GetValue(PropertiesControl.PropertyHeaderColumnStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.PropertyHeaderColumnStyleProperty, value);
      }
    }

    public Style PropertyValueColumnStyle
    {
      get
      {
        return (Style) this.GetValue(PropertiesControl.PropertyValueColumnStyleProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.PropertyValueColumnStyleProperty, value);
      }
    }

    public bool ShowGroups
    {
      get
      {
        return (bool) this.GetValue(PropertiesControl.ShowGroupsProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ShowGroupsProperty, value);
      }
    }

    public bool UseRowGroups
    {
      get
      {
        return (bool) this.GetValue(PropertiesControl.UseRowGroupsProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.UseRowGroupsProperty, value);
      }
    }

    public bool FocusOnLoaded
    {
      get
      {
        return (bool) this.GetValue(PropertiesControl.FocusOnLoadedProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.FocusOnLoadedProperty, value);
      }
    }

    public string FocusOnPropertyName
    {
      get
      {
        return (string) this.GetValue(PropertiesControl.FocusOnPropertyNameProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.FocusOnPropertyNameProperty, value);
      }
    }

    public bool ShowLastSeparator
    {
      get
      {
        return (bool) this.GetValue(PropertiesControl.ShowLastSeparatorProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.ShowLastSeparatorProperty, value);
      }
    }

    public Visibility VerticalSeparatorVisibility
    {
      get
      {
        return (Visibility) this.GetValue(PropertiesControl.VerticalSeparatorVisibilityProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.VerticalSeparatorVisibilityProperty, value);
      }
    }

    public Visibility HorizontalSeparatorVisibility
    {
      get
      {
        return (Visibility) this.GetValue(PropertiesControl.HorizontalSeparatorVisibilityProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.HorizontalSeparatorVisibilityProperty, value);
      }
    }

    public HorizontalAlignment PropertyValuesHorizontalAlignment
    {
      get
      {
        return (HorizontalAlignment) this.GetValue(PropertiesControl.PropertyValuesHorizontalAlignmentProperty);
      }
      set
      {
        this.SetValue(PropertiesControl.PropertyValuesHorizontalAlignmentProperty, value);
      }
    }

    /// <summary>
    /// Get-only, and assigned once in the constructor.
    /// </summary>
    public PropertiesControl.ItemDataTemplateSelector ItemTemplateSelector { get; }

    /// <summary>
    /// Returns false and leaves _focusedProperty set if there is no target, no matching
    /// PropertyControl or no focusable child inside it; this lets
    /// OnItemContainerGeneratorStatusChanged or the timer try again later.
    /// </summary>
    public bool FocusOnPropertyPresenter(IProperty property)
    {
      this._focusedProperty = property;
      // The sentinel is replaced in _focusedProperty by the view's first item, or by null when
      // there is no view.
      if (this._focusedProperty == PropertiesControl._tmpFirstProperty)
      {
        if (this.ValuePropertiesView != null)
          this._focusedProperty = this.ValuePropertiesView.FirstOrDefault<IProperty>(null);
        else
          this._focusedProperty = null;
      }
      if (this._focusedProperty == null)
        return false;
      PropertyControl propertyControl = this.FindPropertyControl(property);
      if (TypeHelper.IsNull<PropertyControl>(propertyControl))
        return false;
      Control control = Helper.FindFocusableChild(propertyControl);
      if (TypeHelper.IsNull<Control>(control))
        return false;
      // Cleared before Focus is called, so a pending retry will not focus again even if Focus
      // returns false.
      this._focusedProperty = null;
      return control.Focus();
    }

    /// <summary>
    /// Matches by Id with string.Equals, so a different IProperty instance with the same Id is
    /// still found; a null Id on both sides also counts as equal.
    /// </summary>
    public PropertyControl FindPropertyControl(IProperty property)
    {
      if (property == null)
        return null;
      Predicate<DependencyObject> leafFilter = new Predicate<DependencyObject>((DependencyObject p) => p is PropertyControl);
      foreach (PropertyControl propertyControl in this.AllChildrenWithLeafFilter(leafFilter).OfType<PropertyControl>())
      {
        IProperty child = propertyControl.GetValue(PropertyControl.PropertyProperty) as IProperty;
        if (child != null && string.Equals(child.Id, property.Id))
          return propertyControl;
      }
      return null;
    }

    /// <summary>
    /// Cancels any earlier pending request and then tries at once. A timer is armed only if that
    /// first try fails after the generator has started. If the property is null or the generator is
    /// missing or not started, the method returns with _focusedProperty still set, so the
    /// generator's status change can retry.
    /// </summary>
    public void FocusOnPropertyPresenterWithDelay(IProperty property, double delay = 100)
    {
      // The lock is static because Elapsed runs on a thread-pool thread while requests come from
      // the UI thread.
      lock (PropertiesControl._tmpFirstProperty)
      {
        if (this._timer != null)
        {
          this._timer.Stop();
          this._timer.Elapsed -= new ElapsedEventHandler(this.OnTimerElapsed);
          this._timer.Dispose();
          this._timer = null;
        }
        this._focusedProperty = property;
        if (property == null || this._itemContainerGenerator == null || this._itemContainerGenerator.Status == GeneratorStatus.NotStarted || this.FocusOnPropertyPresenter(this._focusedProperty))
          return;
        // The delay is in milliseconds, 100 by default; OnTimerElapsed disposes the timer at its
        // first tick.
        this._timer = new Timer()
        {
          Interval = delay
        };
        this._timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
        this._timer.Start();
      }
    }

    /// <summary>
    /// Picks the target: the sentinel when there is no view yet, otherwise the first item, or the
    /// first item whose Name equals FocusOnPropertyName. For a view of [A, B, C], a name of "B"
    /// gives B and a name of "Z" falls back to A. An empty view gives null, and the delayed call
    /// then does nothing.
    /// </summary>
    public void FocusOnFirstOrGivenPropertyPresenterWithDelay()
    {
      IProperty prop = PropertiesControl._tmpFirstProperty;
      if (this.ValuePropertiesView != null)
      {
        prop = this.ValuePropertiesView.FirstOrDefault<IProperty>(null);
        if (!string.IsNullOrEmpty(this.FocusOnPropertyName))
        {
          prop = this.ValuePropertiesView.FirstOrDefault<IProperty>(prop, new Predicate<IProperty>[1]
          {
            new Predicate<IProperty>((IProperty p) => p.Name == this.FocusOnPropertyName)
          });
        }
      }
      this.FocusOnPropertyPresenterWithDelay(prop, 100.0);
    }

    /// <summary>
    /// Walks up from the keyboard-focused element to the nearest PropertyControl ancestor; it
    /// returns null when focus is not on a FrameworkElement or has no such ancestor.
    /// </summary>
    public IProperty GetFocusedProperty()
    {
      FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
      if (focusedElement == null)
        return null;
      PropertyControl propertyControl = LorsaRa.UI.WPF.Helper.FindParent<PropertyControl>(focusedElement);
      if (propertyControl == null)
        return null;
      return propertyControl.Property;
    }

    public bool MoveFocusToNextPropertyPresenter()
    {
      IProperty focusedProperty = this.GetFocusedProperty();
      if (focusedProperty == null)
        return false;
      ListCollectionView collectionView = this.ValuePropertiesView as ListCollectionView;
      if (collectionView == null)
        return false;
      // With Count 3, focus on index 2 returns false; focus on index 0 moves to index 1. A
      // property not in the view gives -1, so focus moves to item 0.
      int index1 = collectionView.IndexOf(focusedProperty);
      if (index1 >= collectionView.Count - 1)
        return false;
      int index2 = index1 + 1;
      return this.FocusOnPropertyPresenter(collectionView.GetItemAt(index2) as IProperty);
    }

    /// <summary>
    /// An explicitly set list takes priority over the provider: it only rebuilds the view.
    /// Otherwise the provider is asked for PropertiesOf(Value). An empty result counts as none and
    /// clears ValueProperties.
    /// </summary>
    public void GenerateValueProperties()
    {
      if (this._skipGenerateValueProperties)
        return;
      if (!this._hasGeneratedValueProperties)
      {
        if (this.ValueProperties != null)
        {
          this.RegenerateValuePropertiesView();
          return;
        }
      }
      try
      {
        this._skipGenerateValueProperties = true;
        IEnumerable<IProperty> valueProperties = null;
        IPropertyProvider valuePropertyProvider = this.ValuePropertyProvider;
        if (valuePropertyProvider != null)
        {
          object obj = this.Value;
          if (obj != null)
          {
            valueProperties = valuePropertyProvider.PropertiesOf(obj);
            if (valueProperties != null && !valueProperties.Any<IProperty>())
              valueProperties = null;
          }
        }
        if (valueProperties != null)
          this.ValueProperties = valueProperties;
        else
          this.ClearValue(PropertiesControl.ValuePropertiesProperty);
        // Must come after the write above, because the change callback resets the flag to false.
        this._hasGeneratedValueProperties = valueProperties != null;
      }
      finally
      {
        this._skipGenerateValueProperties = false;
      }
    }

    /// <summary>
    /// The provider raises this weak event when its property list must be recomputed; any other
    /// manager type is rejected with an exception.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof (PropertyProviderNeedDoPropertiesOfWeakEventManager))
      {
        this.GenerateValueProperties();
        return true;
      }
      throw new InvalidOperationException(string.Format("No weak event listener defined for weak event manager of {0} type", managerType));
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The template must contain a direct ItemsControl child, or FindDirectVisualChild returns
      // null and the next line throws.
      ItemsControl itemsControl = this.FindDirectVisualChild<ItemsControl>();
      this._itemContainerGenerator = itemsControl.ItemContainerGenerator;
      // If containers already exist, no subscription is needed; otherwise
      // OnItemContainerGeneratorStatusChanged retries any pending focus once generation finishes.
      if (this._itemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
        return;
      this._itemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerGeneratorStatusChanged);
    }

    /// <summary>
    /// After regenerating, the provider's weak-event registration moves from the old Value to the
    /// new one; this happens only when the values implement INotifyPropertyChanged and the provider
    /// implements IRegisterWeakEventProvider.
    /// </summary>
    protected override void OnValueChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnValueChanged(e);
      this.GenerateValueProperties();
      IRegisterWeakEventProvider provider = this.ValuePropertyProvider as IRegisterWeakEventProvider;
      this.RegisterSubprovidersEvents(e.OldValue as INotifyPropertyChanged, provider, false);
      this.RegisterSubprovidersEvents(e.NewValue as INotifyPropertyChanged, provider, true);
    }

    /// <summary>
    /// If an explicit list is still set, GenerateValueProperties keeps it and the new provider
    /// supplies nothing until that list is cleared.
    /// </summary>
    protected virtual void OnValuePropertyProviderChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue != null)
        PropertyProviderNeedDoPropertiesOfWeakEventManager.AddListener(e.NewValue as IPropertyProvider, this);
      if (e.OldValue != null)
        PropertyProviderNeedDoPropertiesOfWeakEventManager.RemoveListener(e.OldValue as IPropertyProvider, this);
      // Clearing fires OnValuePropertiesChanged, which resets _hasGeneratedValueProperties and
      // sees _skipClearValuePropertiesProvider, so the provider just assigned survives.
      if (this._hasGeneratedValueProperties && !this._skipGenerateValueProperties)
      {
        this._skipClearValuePropertiesProvider = true;
        this.ClearValue(PropertiesControl.ValuePropertiesProperty);
        this._skipClearValuePropertiesProvider = false;
      }
      // The current Value's subprovider registrations move from the old provider to the new one
      // before the list is regenerated.
      INotifyPropertyChanged newValue = this.Value as INotifyPropertyChanged;
      this.RegisterSubprovidersEvents(newValue, e.OldValue as IRegisterWeakEventProvider, false);
      this.RegisterSubprovidersEvents(newValue, e.NewValue as IRegisterWeakEventProvider, true);
      this.GenerateValueProperties();
    }

    /// <summary>
    /// Every write marks the list as not provider-generated. Only a write made from outside both
    /// guard flags sets the provider to null, and that in turn runs OnValuePropertyProviderChanged.
    /// </summary>
    protected virtual void OnValuePropertiesChanged(DependencyPropertyChangedEventArgs e)
    {
      this._hasGeneratedValueProperties = false;
      if (!this._skipGenerateValueProperties && !this._skipClearValuePropertiesProvider)
        this.ValuePropertyProvider = null;
      this.RegenerateValuePropertiesView();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // The initial build happens only when Value and a non-empty ValueProperties are both
      // present.
      this.RegenerateValuePropertiesView(true);
    }

    /// <summary>
    /// Does nothing before IsInitialized. When no focus request is pending and the old view has
    /// items, the property under keyboard focus is remembered. That property is refocused if the
    /// rebuilt view contains it; otherwise FocusOnLoaded decides whether to focus the first or
    /// named property.
    /// </summary>
    private void RegenerateValuePropertiesView(bool onlyIfInitialized = false)
    {
      if (!this.IsInitialized)
        return;
      object obj = this.Value;
      IEnumerable<IProperty> valueProperties = this.ValueProperties;
      if (onlyIfInitialized && (obj == null || valueProperties.IsNullOrEmpty<IProperty>()))
        return;
      bool flag = this._focusedProperty == null;
      if (flag && !this.ValuePropertiesView.IsNullOrEmpty())
        this._focusedProperty = this.GetFocusedProperty();
      // The view is built from the list, comparer, Value, this control's absolute path, ShowGroups
      // and UseRowGroups.
      this.ValuePropertiesView = Helper.CreateView(valueProperties, this.ValuePropertiesComparer, obj, this.GetAbsoluteControlPath(), false, this.ShowGroups, this.UseRowGroups, true);
      if (this.ValuePropertiesView == null)
        return;
      if (flag && this._focusedProperty != null && this.ValuePropertiesView.Contains(this._focusedProperty))
        this.FocusOnPropertyPresenterWithDelay(this._focusedProperty, 100.0);
      else if (this.FocusOnLoaded)
        this.FocusOnFirstOrGivenPropertyPresenterWithDelay();
    }

    /// <summary>
    /// Does nothing if either the value or the provider is null.
    /// </summary>
    private void RegisterSubprovidersEvents(INotifyPropertyChanged value, IRegisterWeakEventProvider provider, bool register)
    {
      if (value == null || provider == null)
        return;
      if (register)
        provider.RegisterWeakEvent(value);
      else
        provider.UnRegisterWeakEvent(value);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.Loaded -= new RoutedEventHandler(this.OnLoaded);
      if (!this.FocusOnLoaded)
        return;
      this.FocusOnFirstOrGivenPropertyPresenterWithDelay();
    }

    /// <summary>
    /// Runs on a thread-pool thread: the timer is disposed under the shared lock, and the focus
    /// attempt is posted to the UI thread. _focusedProperty is read here, so the posted call
    /// receives the target as it stood at this moment.
    /// </summary>
    private void OnTimerElapsed(object sender, EventArgs e)
    {
      lock (PropertiesControl._tmpFirstProperty)
      {
        if (this._timer != null)
        {
          this._timer.Elapsed -= new ElapsedEventHandler(this.OnTimerElapsed);
          this._timer.Dispose();
        }
        this._timer = null;
      }
      this.Dispatcher.BeginInvoke((Delegate) new Action<object>((object prop) => this.FocusOnPropertyPresenter(prop as IProperty)), new object[1]
      {
        this._focusedProperty
      });
    }

    /// <summary>
    /// Unsubscribes at the first ContainersGenerated status, so a pending focus target is retried
    /// at most once per generator subscription.
    /// </summary>
    private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
    {
      if (this._itemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        return;
      this._itemContainerGenerator.StatusChanged -= new EventHandler(this.OnItemContainerGeneratorStatusChanged);
      if (this._focusedProperty == null)
        return;
      this.FocusOnPropertyPresenterWithDelay(this._focusedProperty, 100.0);
    }

    /// <summary>
    /// These properties are registered on PropertiesControl, so d is an instance of it or of a
    /// subclass.
    /// </summary>
    private static void OnValuePropertyProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as PropertiesControl).OnValuePropertyProviderChanged(e);
    }

    private static void OnValuePropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as PropertiesControl).OnValuePropertiesChanged(e);
    }

    /// <summary>
    /// Shared by ShowGroups and UseRowGroups.
    /// </summary>
    private static void RegeneratePropertiesViewCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as PropertiesControl).RegenerateValuePropertiesView();
    }

    /// <summary>
    /// A new comparer rebuilds the view so its sort order applies.
    /// </summary>
    private static void OnValuePropertiesComparerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as PropertiesControl).RegenerateValuePropertiesView();
    }

    /// <summary>
    /// Looks up both templates in the application resources on every call. When UseRowGroups is
    /// true, each item is expected to be an IProperty, and the vertical template is returned for
    /// items with RowGroup metadata.
    /// </summary>
    public class ItemDataTemplateSelector : DataTemplateSelector
    {
      public static object PropertyHorizontalTemplateKey = new ComponentResourceKey(typeof (PropertiesControl), "PropertyHorizontalTemplate");
      public static object PropertyVerticalTemplateKey = new ComponentResourceKey(typeof (PropertiesControl), "PropertyVerticalTemplate");
      private PropertiesControl _propertiesControl;

      public ItemDataTemplateSelector(PropertiesControl propertiesControl)
      {
        // A null control is rejected here, so SelectTemplate can read it without a check.
        ValidationHelper.ValidateNonNullArgument((object) propertiesControl, nameof (propertiesControl));
        this._propertiesControl = propertiesControl;
      }

      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
        if (this._propertiesControl.UseRowGroups && LorsaRa.Common.Metadata.RowGroup[(item as IProperty).Metadata] != null)
          return Application.Current.FindResource(PropertiesControl.ItemDataTemplateSelector.PropertyVerticalTemplateKey) as DataTemplate;
        return Application.Current.FindResource(PropertiesControl.ItemDataTemplateSelector.PropertyHorizontalTemplateKey) as DataTemplate;
      }
    }

    /// <summary>
    /// True gives PropertiesControlRowTemplate2, false gives PropertiesControlRowTemplate1, and a
    /// non-bool value gives null; the conversion is one-way.
    /// </summary>
    public class ItemTemplateConverter : IValueConverter
    {
      public static readonly PropertiesControl.ItemTemplateConverter Instance = new PropertiesControl.ItemTemplateConverter();

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
        if (!(value is bool))
          return null;
        if ((bool) value)
          return Application.Current.FindResource(new ComponentResourceKey(typeof (PropertiesControl), "PropertiesControlRowTemplate2"));
        return Application.Current.FindResource(new ComponentResourceKey(typeof (PropertiesControl), "PropertiesControlRowTemplate1"));
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Expects the item in values[0] and the owning PropertiesControl in values[1], and falls back
    /// to Visible when either is missing.
    /// </summary>
    public class SeparatorVisibilityConverter : IMultiValueConverter
    {
      public static readonly PropertiesControl.SeparatorVisibilityConverter Instance = new PropertiesControl.SeparatorVisibilityConverter();

      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
        if (values == null || values.Length < 2)
          return Visibility.Visible;
        object obj = values[0];
        PropertiesControl propertiesControl = values[1] as PropertiesControl;
        if (TypeHelper.IsNull<object>(obj) || TypeHelper.IsNull<PropertiesControl>(propertiesControl))
          return Visibility.Visible;
        // The checks run in this order: a non-Visible HorizontalSeparatorVisibility wins, then
        // ShowLastSeparator. For a view of [A, B, C] with ShowLastSeparator false, C gets
        // Collapsed while A and B get Visible.
        if (propertiesControl.HorizontalSeparatorVisibility != Visibility.Visible)
          return propertiesControl.HorizontalSeparatorVisibility;
        if (propertiesControl.ShowLastSeparator)
          return Visibility.Visible;
        ListCollectionView valuePropertiesView = propertiesControl.ValuePropertiesView as ListCollectionView;
        if (valuePropertiesView == null)
          return Visibility.Visible;
        int count = valuePropertiesView.Count;
        if (valuePropertiesView.GetItemAt(count - 1) == obj)
          return Visibility.Collapsed;
        return Visibility.Visible;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
        throw new NotSupportedException();
      }
    }
  }
}
