/*
 * A control that lets the user toggle individual text decorations on or off in one shared
 * TextDecorations collection. Its constructor multi-binds a CollectionViewSource to
 * AvailableTextDecorations and IsSimple, and a converter turns these into a list of UIItem
 * wrappers exposed through View. Each UIItem computes its selection from the selector's
 * TextDecorations and changes it by assigning a new collection. That assignment then raises
 * IsSelected on every item in View. When the available list is observable, its changes re-run the
 * binding to rebuild the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using LorsaRa.Common;
using LorsaRa.UI.WPF.Properties;

namespace LorsaRa.UI.WPF
{
  public class TextDecorationSelector : Control
  {
    /// <summary>
    /// Default choices, in this order, each taken as the single entry of a predefined WPF
    /// collection. This static array is the shared default value of AvailableTextDecorations for
    /// every instance.
    /// </summary>
    public static TextDecoration[] DefaultTextDecorations =
      new TextDecoration[]
      {
        System.Windows.TextDecorations.Underline[0],
        System.Windows.TextDecorations.Baseline[0],
        System.Windows.TextDecorations.Strikethrough[0],
        System.Windows.TextDecorations.OverLine[0]
      };

    /// <summary>
    /// Makes the control pick up the theme style keyed by its own type.
    /// </summary>
    static TextDecorationSelector()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TextDecorationSelector), new FrameworkPropertyMetadata(typeof(TextDecorationSelector)));
    }

    /// <summary>
    /// Two-way by default, so a binding on TextDecorations gets the new collection each time an
    /// item is toggled.
    /// </summary>
    public static DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextDecorationSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextDecorationsChanged));

    /// <summary>
    /// The change callback moves the CollectionChanged subscription to the new list; the
    /// constructor's multibinding separately rebuilds the items.
    /// </summary>
    public static DependencyProperty AvailableTextDecorationsProperty = DependencyProperty.Register("AvailableTextDecorations", typeof(IEnumerable<TextDecoration>), typeof(TextDecorationSelector), new PropertyMetadata(DefaultTextDecorations, OnAvailableTextDecorationsChanged));

    /// <summary>
    /// AddOwner shares the same property identity as FontWeightSelector.IsSimple.
    /// </summary>
    public static DependencyProperty IsSimpleProperty = IsSimpleProperty = FontWeightSelector.IsSimpleProperty.AddOwner(typeof(TextDecorationSelector));

    public static DependencyProperty ItemTemplateProperty = ItemsControl.ItemTemplateProperty.AddOwner(typeof(TextDecorationSelector));

    /// <summary>
    /// ConverterParameter is this control, because the converter needs the owner to create items
    /// and reads owner.IsSimple directly. The IsSimple binding is there so that toggling it re-runs
    /// the converter. Either input changing replaces the view's source with a fresh item list.
    /// </summary>
    public TextDecorationSelector()
    {
      this._viewSource = new CollectionViewSource();
      MultiBinding multiBinding = new MultiBinding();
      multiBinding.Converter = TextDecorationCollectionToUIItemsConverter.Instance;
      multiBinding.ConverterParameter = this;
      Binding binding = new Binding("AvailableTextDecorations");
      binding.Source = this;
      multiBinding.Bindings.Add(binding);
      binding = new Binding("IsSimple");
      binding.Source = this;
      multiBinding.Bindings.Add(binding);
      BindingOperations.SetBinding(this._viewSource, CollectionViewSource.SourceProperty, multiBinding);
    }

    #region Dependency Property Wrappers

    public TextDecorationCollection TextDecorations
    {
      get
      {
        return (TextDecorationCollection)GetValue(TextDecorationsProperty);
      }

      set
      {
        SetValue(TextDecorationsProperty, value);
      }
    }

    public IEnumerable<TextDecoration> AvailableTextDecorations
    {
      get
      {
        return (IEnumerable<TextDecoration>)GetValue(AvailableTextDecorationsProperty);
      }

      set
      {
        SetValue(AvailableTextDecorationsProperty, value);
      }
    }

    public bool IsSimple
    {
      get
      {
        return (bool)GetValue(IsSimpleProperty);
      }

      set
      {
        SetValue(IsSimpleProperty, value);
      }
    }

    public DataTemplate ItemTemplate
    {
      get
      {
        return (DataTemplate)GetValue(ItemTemplateProperty);
      }

      set
      {
        SetValue(ItemTemplateProperty, value);
      }
    }
    #endregion // Dependency Property Wrappers

    #region Additional Properties

    /// <summary>
    /// Null until the multibinding has produced a source; for the List of UIItem the converter
    /// returns, the view is a ListCollectionView.
    /// </summary>
    public ListCollectionView View
    {
      get
      {
        return this._viewSource.View as ListCollectionView;
      }
    }

    /// <summary>
    /// Convert looks a decoration up here first, so content placed in this map replaces the
    /// generated TextBlock.
    /// </summary>
    public Dictionary<TextDecoration, object> ValueToItem
    {
      get
      {
        return this._valueToItem;
      }
    }

    private Dictionary<TextDecoration, object> _valueToItem = new Dictionary<TextDecoration, object>();

    #endregion // Additional Properties

    #region UIItem Class

    /// <summary>
    /// Holds no selection state of its own. Selection is read from and written to the owning
    /// selector's TextDecorations.
    /// </summary>
    public class UIItem : INotifyPropertyChanged, ISelectedWritable, ISelected
    {
      public UIItem(TextDecorationSelector selector, TextDecoration value)
      {
        this._selector = selector;
        this._value    = value;
        // A one-entry collection, so a template can draw the decoration on sample text.
        this._valueCollection = new TextDecorationCollection() { value };
      }

      public TextDecorationSelector Selector
      {
        get
        {
          return this._selector;
        }
      }

      public TextDecoration Value
      {
        get
        {
          return this._value;
        }
      }

      public TextDecorationCollection ValueCollection
      {
        get
        {
          return this._valueCollection;
        }
      }

      public bool IsSelected
      {
        get
        {
          TextDecorationCollection target = this.Selector.TextDecorations;
          return (target != null && target.Contains(this.Value));
        }
        // Never changes the existing collection in place. It builds a new one and assigns it, so
        // the dependency property sees a new value and its change callback runs. For example,
        // deselecting Underline from {Underline, Strikethrough} copies the collection and leaves
        // {Strikethrough}.
        set
        {
          // Returning early when nothing changes keeps a repeated true from adding the same
          // decoration twice.
          if (this.IsSelected == value)
          {
            return;
          }

          TextDecorationCollection collection = this.Selector.TextDecorations;

          if (value)
          {
            if (collection == null)
            {
              collection = new TextDecorationCollection();
            }
            else
            {
              collection = new TextDecorationCollection(collection);
            }
            collection.Add(this.Value);
          }
          else if (collection != null)
          {
            // An empty collection, or one holding only this decoration, becomes null rather than
            // an empty collection.
            if (collection.Count == 0 || 
              (collection.Count == 1 && collection[0] == this.Value))
            {
              collection = null;
            }
            else
            {
              collection = new TextDecorationCollection(collection);
              collection.Remove(this.Value);
            }
              
          }

          // This assignment triggers OnTextDecorationsChanged, which raises IsSelected on every
          // item, including this one.
          this.Selector.TextDecorations = collection;
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Called by the selector when TextDecorations changes, since IsSelected is computed on each
      /// read.
      /// </summary>
      internal void OnPropertyChanged(string propertyName)
      {
        if (this.PropertyChanged != null)
        {
          this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }

      public object Item
      {
        get
        {
          // Asks the selector for display content on every read.
          return this.Selector.Convert(this.Value);
        }
      }

      public string Text
      {
        get
        {
          return this.ToString();
        }
      }

      public override string ToString()
      {
        return this.Item.ToString();
      }

      private TextDecoration _value;
      private TextDecorationCollection _valueCollection;
      private TextDecorationSelector _selector;
    }

    #endregion // UIItem Class

    #region TextDecorationCollectionToUIItemsConverter Class

    public class TextDecorationCollectionToUIItemsConverter : IMultiValueConverter
    {
      public static readonly TextDecorationCollectionToUIItemsConverter Instance = new TextDecorationCollectionToUIItemsConverter();

      /// <summary>
      /// values[0] is the available list; the IsSimple value is read from the owner instead of
      /// values[1]. Null is returned when either input is missing. In simple mode the result is a
      /// single Underline item, whatever the list holds. With the defaults and IsSimple false, it
      /// is four items in DefaultTextDecorations order.
      /// </summary>
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        IEnumerable<TextDecoration> availableTextDecorations = values[0] as IEnumerable<TextDecoration>;

        TextDecorationSelector owner = parameter as TextDecorationSelector;

        if (availableTextDecorations == null || owner == null)
        {
          return null;
        }

        List<UIItem> items = new List<UIItem>();
        if (owner.IsSimple)
        {
          items.Add(new UIItem(owner, System.Windows.TextDecorations.Underline[0]));
        }
        else
        {
          foreach (TextDecoration value in availableTextDecorations)
          {
            items.Add(new UIItem(owner, value));
          }
        }

        return items;
      }

      /// <summary>
      /// Only one-way use is supported.
      /// </summary>
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotSupportedException();
      }
    }
    #endregion // TextDecorationCollectionToUIItemsConverter Class

    #region Content Conversion

    /// <summary>
    /// Maps each of the four locations to its localized resource string; any other value yields
    /// null.
    /// </summary>
    public static string ToString(TextDecorationLocation value)
    {
      string text = null;
      switch (value)
      {
        case TextDecorationLocation.Baseline:
          text = Properties.Resources.TextDecorationSelector_Baseline;
          break;

        case TextDecorationLocation.OverLine:
          text = Properties.Resources.TextDecorationSelector_OverLine;
          break;

        case TextDecorationLocation.Strikethrough:
          text = Properties.Resources.TextDecorationSelector_Strikethrough;
          break;

        case TextDecorationLocation.Underline:
          text = Properties.Resources.TextDecorationSelector_Underline;
          break;
      }
      return text;
    }

    /// <summary>
    /// Without a map entry, builds a bold TextBlock showing the first letter of the location name,
    /// drawn with that decoration and with a localized tooltip. For example, Strikethrough gives
    /// "S" struck through.
    /// </summary>
    public object Convert(TextDecoration value)
    {
      object item;
      if (!this.ValueToItem.TryGetValue(value, out item))
      {
        // for now, we create text blocks to represent items
        item = new TextBlock()
        {
          // create a textdecorations collection with the one decoration we are converting
          TextDecorations = new TextDecorationCollection() { value },
          // add a single character
          Text = value.Location.ToString().Substring(0,1),
          // make bold   
          FontWeight = FontWeights.Bold,
          // tooltip for aiding purpose
          ToolTip = ToString(value.Location)
        };
      }

      return item;
    }
    #endregion // Content Conversion

    #region Change Handling

    /// <summary>
    /// Tells every item's bindings to re-read IsSelected against the new collection. Before the
    /// view exists there are no items to notify.
    /// </summary>
    private static void OnTextDecorationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TextDecorationSelector owner = d as TextDecorationSelector;
      if (owner.View != null)
      {
        foreach (UIItem item in owner.View)
        {
          item.OnPropertyChanged("IsSelected");
        }
      }
    }

    /// <summary>
    /// Moves the handler from the old list to the new one, so only the current list's changes
    /// trigger regeneration. Lists without INotifyCollectionChanged are not watched.
    /// </summary>
    private static void OnAvailableTextDecorationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TextDecorationSelector owner = d as TextDecorationSelector;

      INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
      if (oldCollection != null)
      {
        oldCollection.CollectionChanged -= owner.OnAvailableTextDecorationsChanged;
      }

      INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
      if (newCollection != null)
      {
        newCollection.CollectionChanged += owner.OnAvailableTextDecorationsChanged;
      }
    }

    /// <summary>
    /// In simple mode the list contents do not affect the single item, so no rebuild is needed.
    /// </summary>
    private void OnAvailableTextDecorationsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (!this.IsSimple)
      {
        this.GenerateItems();
      }
    }
    #endregion // Change Handling

    #region Items Generation

    /// <summary>
    /// Re-reads the multibinding's sources, which re-runs the converter and replaces the view's
    /// source with new UIItem objects.
    /// </summary>
    private void GenerateItems()
    {
      BindingExpressionBase viewBinding = BindingOperations.GetBindingExpressionBase(this._viewSource, CollectionViewSource.SourceProperty);
      viewBinding.UpdateTarget();
    }
    #endregion // Items Generation

    #region Data Members

    /// <summary>
    /// Created in the constructor and owns the bound Source; View reads from it.
    /// </summary>
    private CollectionViewSource _viewSource;
    #endregion // Data Members
  }
}
