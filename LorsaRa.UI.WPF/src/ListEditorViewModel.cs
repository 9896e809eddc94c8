using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using LorsaRa.Common.Factories;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF
{
	/// <summary>Edits a list: Add appends an item made by ItemFactory, Remove takes out the given item.</summary>
	public class ListEditorViewModel : SimpleViewModelBase<IList>
	{
		private ICollectionView _itemsView;

		public IFactory ItemFactory { get; set; }

		/// <summary>False when the list raises no change notifications, so its view must be refreshed by hand.</summary>
		public bool ItemsNotifyChange => Model is INotifyCollectionChanged;

		public ICollectionView ItemsView => _itemsView;

		protected override void OnModelChanged(IList newValue, IList oldValue)
		{
			base.OnModelChanged(newValue, oldValue);
			_itemsView = newValue == null ? null : CollectionViewSource.GetDefaultView(newValue);
			OnPropertyChanged(nameof(ItemsView));
		}

		protected override void InitCommands()
		{
			Commands.AddAddCommand<object>(OnAdd);
			Commands.AddRemoveCommand<object>(OnRemove);
		}

		protected virtual void OnAdd(object parameter)
		{
			if (Model == null || ItemFactory == null || !ItemFactory.CanCreateObject)
				return;
			Model.Add(ItemFactory.CreateObject());
			if (!ItemsNotifyChange)
				ItemsView?.Refresh();
		}

		/// <summary>The parameter is an Item or an element of the list.</summary>
		protected virtual void OnRemove(object parameter)
		{
			if (Model == null)
				return;
			int index = parameter is Item item ? item.Index : Model.IndexOf(parameter);
			if (index < 0 || index >= Model.Count)
				return;
			Model.RemoveAt(index);
			if (!ItemsNotifyChange)
				ItemsView?.Refresh();
		}

		/// <summary>An element of the list with its position.</summary>
		public class Item
		{
			public Item(int index, object value)
			{
				Index = index;
				Value = value;
			}

			public int Index { get; }

			public object Value { get; }
		}
	}
}
