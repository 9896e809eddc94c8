/*
 * Edits an enum Value by presenting each enum member as a UIItem in a collection view and writing
 * selection changes back through those items. A OneTime binding from Value through
 * EnumToUIItemsConverter builds the item list. OnValueChanged reruns that binding only when the
 * value's runtime type changes, and otherwise just refreshes selection state. For flag enums each
 * item toggles its own member in Value, while for other enums selecting an item replaces Value.
 * ValueToItem maps values to display items in both directions.
 */
using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.UI.WPF
{
	public class EnumEditor
		: Control,
			INotifyPropertyChanged
	{
		#region IsValueFlags

		/// <summary>
		/// Identifies the <see cref="IsValueFlags"/> dependency property.
		/// </summary>
		public static DependencyProperty IsValueFlagsProperty;

		/// <summary>
		/// Gets or sets the IsValueFlags property.
		/// This dependency property
		/// indicates if the enum wraps flag values.
		/// </summary>
		public bool IsValueFlags
		{
			get { return (bool)GetValue(IsValueFlagsProperty); }
			set { SetValue(IsValueFlagsProperty, value); }
		}

		#endregion

		#region Value

		/// <summary>
		/// Identifies the <see cref="Value"/> dependency property.
		/// </summary>
		public static DependencyProperty ValueProperty;

		/// <summary>
		/// Gets or sets the Value property.
		/// This dependency property
		/// indicates the enum value.
		/// </summary>
		public Enum Value
		{
			get { return (Enum)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		#endregion

		#region ItemTemplate

		/// <summary>
		/// Identifies the <see cref="ItemTemplate"/> dependency property.
		/// </summary>
		public static DependencyProperty ItemTemplateProperty;

		/// <summary>
		/// Gets or sets the ItemTemplate property.
		/// This dependency property indicates
		/// the item template of the enum editor.
		/// </summary>
		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		#endregion

		#region ValueToItem

		/// <summary>
		/// Identifies the <see cref="ValueToItem"/> dependency property.
		/// </summary>
		public static DependencyProperty ValueToItemProperty;

		/// <summary>
		/// Gets or sets the ValueToItem property.
		/// This dependency property indicates the
		/// dictionary from value to an item to be displayed.
		/// </summary>
		public Dictionary<Enum, object> ValueToItem
		{
			get { return GetValue(ValueToItemProperty) as Dictionary<Enum, object>; }
			set { SetValue(ValueToItemProperty, value); }
		}

		#endregion

		#region ItemPredicate

		/// <summary>
		/// Identifies the <see cref="ItemPredicate"/> dependency property.
		/// </summary>
		public static DependencyProperty ItemPredicateProperty;
		
		/// <summary>
		/// Gets or sets the ItemPredicate property.
		/// This dependency property indicates the
		/// predicate for filtering the values of the enum.
		/// </summary>
		public Predicate<Enum> ItemPredicate
		{
			get { return GetValue(ItemPredicateProperty) as Predicate<Enum>; }
			set { SetValue(ItemPredicateProperty, value); }
		}

		#endregion

		#region View

		public ListCollectionView View
		{
			get { return _viewSource.View as ListCollectionView; }
		}

		#endregion //View

		#region Sorting

		/// <summary>
		/// Gets SortDescriptions.
		/// Can be used for setting up the order and grouping of items to be displayed.
		/// </summary>
		public SortDescriptionCollection SortDescriptions
		{
			get
			{
				return _viewSource.SortDescriptions;
			}
		}

		#endregion //Sorting

		#region public
		#region Constructors

		static EnumEditor()
		{
			ValueProperty =
					DependencyProperty.Register("Value",
							typeof(Enum), typeof(EnumEditor),
							new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
			ItemTemplateProperty =
					DependencyProperty.Register("ItemTemplate",
							typeof(DataTemplate), typeof(EnumEditor));
			IsValueFlagsProperty =
					DependencyProperty.Register("IsValueFlags",
							typeof(bool), typeof(EnumEditor));
			ValueToItemProperty =
					DependencyProperty.Register("ValueToItem",
							typeof(Dictionary<Enum, object>), typeof(EnumEditor));
			ItemPredicateProperty =
					DependencyProperty.Register("ItemPredicate",
							typeof(Predicate<Enum>), typeof(EnumEditor));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(EnumEditor), new FrameworkPropertyMetadata(typeof(EnumEditor)));
		}

		/// <summary>
		/// Binds the view source's Source to Value through the converter, with this editor as the
		/// parameter. Because the binding is OneTime, the items are rebuilt only when GenerateItems
		/// forces UpdateTarget. The derived Unitialized class passes false, so its ValueToItem
		/// starts null.
		/// </summary>
		protected EnumEditor(bool initValueToItem)
		{
			_viewSource = new CollectionViewSource();

			Binding binding = new Binding(nameof(Value));
			binding.Source = this;
			binding.Converter = EnumToUIItemsConverter.Instance;
			binding.ConverterParameter = this;
			binding.Mode = BindingMode.OneTime;
			BindingOperations.SetBinding(_viewSource, CollectionViewSource.SourceProperty, binding);

			if (initValueToItem)
				ValueToItem = new Dictionary<Enum, object>();
		}

		public EnumEditor()
			: this(true)
		{
		}

		#endregion //Constructors
		#region Methods

		/// <summary>
		/// Looks the value up in ValueToItem and falls back to the value itself when there is no
		/// map or no entry. An unmapped member is therefore displayed through its own ToString.
		/// </summary>
		public object Convert(Enum value)
		{
			object item;
			Dictionary<Enum, object> valueToItem = ValueToItem;
			if (valueToItem == null || !valueToItem.TryGetValue(value, out item))
				item = value;
			return item;
		}

		/// <summary>
		/// Reverses Convert(Enum) by scanning ValueToItem for the first entry whose item equals the
		/// argument. With no match the argument is cast to Enum, which throws InvalidCastException
		/// for a non-enum object.
		/// </summary>
		public Enum Convert(object item)
		{
			Dictionary<Enum, object> valueToItem = ValueToItem;
			if (valueToItem != null)
			{
				foreach (KeyValuePair<Enum, object> entry in valueToItem)
				{
					if (object.Equals(entry.Value, item))
						return entry.Key;
				}
			}

			return (Enum)item;
		}

		#endregion //Methods
		#region Events

		/// <summary>
		/// This event is fired when the View property changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion //Events
		#endregion //public
		#region ---------- private -----------
		#region Fields

		private CollectionViewSource _viewSource;

		#endregion //Fields
		#region Methods

		/// <summary>
		/// Recomputes IsValueFlags from the new value first, because the converter and
		/// UIItem.IsSelected both read it.
		/// </summary>
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EnumEditor editor = d as EnumEditor;

			Type oldType = null;
			Type newType = null;

			if (e.OldValue != null)
				oldType = e.OldValue.GetType();

			if (e.NewValue != null)
			{
				newType = e.NewValue.GetType();
				editor.IsValueFlags = TypeHelper.IsFlags(e.NewValue as Enum);
			}
			else
				editor.IsValueFlags = false;

			// A change of runtime type, including to or from null, rebuilds the items. For
			// example, Red to Blue of the same enum only resyncs the selection, while null to Red
			// rebuilds.
			if (newType != oldType)
				editor.GenerateItems();
			else if (editor.View != null)
			{
				ComboBoxEx selector = Helper.FindChild<ComboBoxEx>(editor, false);
				if (selector != null)
				{
					// The loop casts each element to UIItem, so the combo box found in the
					// template must be bound to this editor's items.
					foreach (UIItem item in selector.ItemsSource)
					{
						if (item.Value.Equals(editor.Value))
						{
							selector.SelectedItem = item;
							break;
						}
					}
				}

				// Every item raises IsSelected, so all bindings to it re-query against the new
				// Value.
				foreach (UIItem item in editor.View)
					item.OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// Forces the OneTime Source binding to run the converter again with the current Value,
		/// which yields fresh UIItems and so a new View. PropertyChanged for View is then raised so
		/// that bindings to View pick it up.
		/// </summary>
		private void GenerateItems()
		{
			BindingExpressionBase bindingExpression = BindingOperations.GetBindingExpressionBase(_viewSource, CollectionViewSource.SourceProperty);
			bindingExpression.UpdateTarget();

			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("View"));
		}

		#endregion //Methods
		#region UIItem

		/// <summary>
		/// Stores only its editor and one enum member, so IsSelected and Item are always computed
		/// from the editor's current Value and ValueToItem.
		/// </summary>
		private class UIItem
			: INotifyPropertyChanged,
				ISelectedWritable
		{
			#region Events

			public event PropertyChangedEventHandler PropertyChanged;

			#endregion //Events
			#region Constructors

			public UIItem(EnumEditor editor, Enum value)
			{
				_editor = editor;
				_value = value;
			}

			#endregion //Constructors
			#region Properties

			public EnumEditor Editor
			{
				get { return _editor; }
			}

			public Enum Value
			{
				get { return _value; }
			}

			/// <summary>
			/// In flags mode, selection is decided by TypeHelper.IsSet on Editor.Value and this
			/// member; otherwise the item is selected only when it equals Value.
			/// </summary>
			public bool IsSelected
			{
				get
				{
					bool result;

					if (Editor.IsValueFlags)
						result = TypeHelper.IsSet(Editor.Value, Value);
					else
						result = object.Equals(Editor.Value, Value);

					return result;
				}
				// Clearing a non-flags item does nothing, so single-choice mode changes Value only
				// when another item is selected. In flags mode both true and false go through
				// TypeHelper.Set.
				set
				{
					if (Editor.IsValueFlags)
						Editor.Value = TypeHelper.Set(Editor.Value, Value, value);
					else if (value)
						Editor.Value = Value;
				}
			}

			public object Item
			{
				get { return Editor.Convert(Value); }
			}

			#endregion //Properties
			#region Methods

			public string Text
			{
				get { return ToString(); }
			}

			public override string ToString()
			{
				return Item.ToString();
			}

			#endregion //Methods

			#region ---------- private -----------

			#region Fields

			private EnumEditor _editor;
			private Enum _value;

			#endregion //Fields

			#region Methods

			internal void OnPropertyChanged(string propertyName)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			#endregion //Methods

			#endregion //private
		}

		#endregion //UIItem

		#region EnumToUIItemsConverter

		/// <summary>
		/// Returns null for a null Value, leaving no view. Otherwise it lists every member of the
		/// value's enum type that passes ItemPredicate.
		/// </summary>
		private class EnumToUIItemsConverter : IValueConverter
		{
			#region Constructors

			public EnumToUIItemsConverter()
			{
			}

			#endregion //Constructors
			#region Fields

			public static readonly EnumToUIItemsConverter Instance = new EnumToUIItemsConverter();

			#endregion //Fields

			#region Methods

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (value == null)
					return null;

				EnumEditor editor = parameter as EnumEditor;

				Predicate<Enum> predicate = editor.ItemPredicate;

				List<UIItem> items = new List<UIItem>();

				if (editor != null)
				{
					foreach (Enum valueItem in Enum.GetValues(value.GetType()))
					{
						if (predicate == null || predicate(valueItem))
						{
							// In flags mode, members whose numeric value is 0 are skipped. For
							// example, with None=0, Read=1 and Write=2, only Read and Write get
							// items.
							if (!(editor.IsValueFlags && System.Convert.ToInt64(valueItem) == 0))
								items.Add(new UIItem(editor, valueItem));
						}
					}
				}

				return items;
			}

			/// <summary>
			/// The source binding is OneTime, so no value is ever converted back.
			/// </summary>
			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				throw new NotSupportedException();
			}

			#endregion //Methods
		}

		#endregion //EnumToUIItemsConverter
		#endregion //private
		#region Unitialized

		/// <summary>
		/// Leaves ValueToItem null instead of creating an empty dictionary; until one is set,
		/// Convert returns values unchanged.
		/// </summary>
		public class Unitialized
							: EnumEditor
		{
			#region public
			#region Constructors

			public Unitialized()
				: base(false)
			{
			}

			#endregion //Constructors
			#endregion //public
		}

		#endregion //Unitialized
	}
}
