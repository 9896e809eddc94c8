/*
 * Keeps a dictionary of derived items keyed by the source objects of an observed
 * INotifyCollectionChanged collection. Change events add, remove or rebuild entries, and
 * subclasses supply CreateItem to build each derived item. Enumeration yields only the derived
 * items, in dictionary order rather than source order. The base constructor subscribes but does
 * not fill the dictionary, so ReloadItems must be called, as the template subclass does in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LorsaRa.Common.Collections
{
    public abstract class SynchronizedCollectionBase<ItemType, CollectionType> : IEnumerable<ItemType>
        where CollectionType : INotifyCollectionChanged, System.Collections.IEnumerable
    {
        public SynchronizedCollectionBase(CollectionType observedCollection)
        {
            ValidationHelper.ValidateNonNullArgument((object)observedCollection, "observedCollection");

            _observedCollection = observedCollection;
            _observedCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCollectionChanged);

            // Stays empty until ReloadItems runs or the first Add or Replace event arrives.
            _list = new Dictionary<Object, ItemType>();
        }

        public CollectionType ObservedCollection
        {
            get { return _observedCollection; }
        }

        #region IEnumerable<ItemType> Members

        public IEnumerator<ItemType> GetEnumerator()
        {
            return _list.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.Values.GetEnumerator();
        }

        #endregion

        protected abstract ItemType CreateItem(object item);

        protected void ReloadItems()
        {
            // Clearing first means every derived item is discarded and built again, even for
            // sources that did not change.
            _list.Clear();

            foreach(object item in _observedCollection)
                _list[item] = CreateItem(item);
        }

        #region Internals

        private CollectionType _observedCollection;
        private Dictionary<Object, ItemType> _list;

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                        _list[item] = CreateItem(item);
                    break;

                // The dictionary keeps no source order, so a move has nothing to update.
                case NotifyCollectionChangedAction.Move:
                    // теоретически содержимое коллекции не должно меняться
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                        _list.Remove(item);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Old items are removed before new ones are added, so replacing an object with
                    // itself still yields a fresh derived item.
                    foreach (object item in e.OldItems)
                        _list.Remove(item);
                    foreach (object item in e.NewItems)
                        _list[item] = CreateItem(item);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset event carries no item lists, so the whole collection is read again.
                    ReloadItems();
                    break;
            }
        }

        #endregion
    }

    public class SynchronizedCollectionWithTemplateItem<ItemType, CollectionType> : SynchronizedCollectionBase<ItemType, CollectionType>
        where ItemType : ICloneable
        where CollectionType : INotifyCollectionChanged, System.Collections.IEnumerable
    {
        private ItemType _itemTemplate;

        public SynchronizedCollectionWithTemplateItem(CollectionType observedCollection, ItemType item)
            : base(observedCollection)
        {
            ValidationHelper.ValidateNonNullArgument((object)item, "item");

            _itemTemplate = item;

            // This call is needed because CreateItem uses _itemTemplate, which is not yet set
            // while the base constructor runs.
            ReloadItems();
        }

        protected override ItemType CreateItem(object item)
        {
            // The source item is ignored; every entry is a clone of the same template.
            return (ItemType)_itemTemplate.Clone();
        }
    }
}
