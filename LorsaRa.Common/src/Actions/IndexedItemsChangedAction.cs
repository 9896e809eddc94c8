/*
 * Records one indexed change to a list, described by an IndexedItemsChangedEventArgs<int> that
 * carries a single old value and a single new value, so it can be undone and redone. Undo applies
 * the inverse of the change kind to the sender cast as IList, and Redo applies the change again.
 * Both return false instead of acting for Reset, or for a Move on a list that cannot move items.
 * Equals compares against another action or a raw event, and MergeFrom folds consecutive Replace
 * events at one index into one step. Serialize writes three named values that the nested Activator
 * passes back to the constructor.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Diagnostics;
namespace LorsaRa.Common.Actions
{
    [DebuggerDisplay("{_eventArgs.Change}")]
    public class IndexedItemsChangedAction : IAction, ISerializable
    {
        /// <summary>
        /// The keys read here match the ones Serialize writes. Construction goes through the public
        /// constructor, so its null checks apply.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new IndexedItemsChangedAction(
                    name: data.GetPropertyValue<string>(nameof(Name)),
                    sender: data.GetPropertyValue(nameof(_sender)),
                    eventArgs: data.GetPropertyValue<Events.IndexedItemsChangedEventArgs<int>>(nameof(_eventArgs))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private Events.IndexedItemsChangedEventArgs<int> _eventArgs;
        private object _sender;
        private string _name;

        public IndexedItemsChangedAction(string name, object sender, Events.IndexedItemsChangedEventArgs<int> eventArgs)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            ValidationHelper.ValidateNonNullArgument(eventArgs, nameof(eventArgs));

            _sender = sender;
            _eventArgs = eventArgs;
            _name = name;
        }

        #region --IAction-- 

        public string Name => _name;
        public object Sender => _sender;

        /// <summary>
        /// Example: an Add of X at index 2 is undone by RemoveAt(2) if the list still has more than
        /// 2 items; otherwise the method returns false and the list is left untouched.
        /// </summary>
        public bool Undo()
        {
            var value = _sender as IList;
            switch (_eventArgs.Change)
            {
                case ItemsChanges.Add:
                    if (value.Count <= _eventArgs.NewIndex) return false;
                    value.RemoveAt(_eventArgs.NewIndex);
                    break;

                // Only an IMoveItemList can move items. The undo moves the item from NewIndex back
                // to OldIndex.
                case ItemsChanges.Move:
                    if (!(value is IMoveItemList)) return false;
                    (value as IMoveItemList).Move(_eventArgs.NewIndex, _eventArgs.OldIndex);
                    break;

                case ItemsChanges.Remove:
                    // Insert accepts an index equal to Count, so only positions past the end are
                    // rejected. With Count 4, index 4 re-inserts at the end but index 5 fails.
                    if (_eventArgs.OldIndex > value.Count) return false;
                    value.Insert(_eventArgs.OldIndex, _eventArgs.OldValue);
                    break;

                case ItemsChanges.Replace:
                    {
                        if (value.Count <= _eventArgs.NewIndex) return false;

                        // Writes back the value that stood at this index before the change.
                        value[_eventArgs.NewIndex] = _eventArgs.OldValue;
                        break;
                    }

                case ItemsChanges.Reset:
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reapplies the change in its original direction; the Move case goes from OldIndex to
        /// NewIndex, the reverse of Undo.
        /// </summary>
        public bool Redo()
        {
            var value = _sender as IList;
            var args = _eventArgs;
            switch (args.Change)
            {
                case ItemsChanges.Add:
                    value.Insert(args.NewIndex, args.NewValue);
                    break;

                case ItemsChanges.Move:
                    if (!(value is IMoveItemList)) return false;
                    (value as IMoveItemList).Move(_eventArgs.OldIndex, _eventArgs.NewIndex);
                    break;

                case ItemsChanges.Remove:
                    value.RemoveAt(args.OldIndex);
                    break;

                case ItemsChanges.Replace:
                    value[args.NewIndex] = args.NewValue;
                    break;

                case ItemsChanges.Reset:
                default:
                    return false;
            }
            return true;
        }

        public bool Equals(IAction otherAction)
        {
            // An action of another type yields two nulls. Since _sender is never null after
            // construction, the sender check returns false before args is used.
            return Equals((otherAction as IndexedItemsChangedAction)?._sender, (otherAction as IndexedItemsChangedAction)?._eventArgs);
        }

        #endregion --IAction-- 

        public bool Equals(object sender, Events.IndexedItemsChangedEventArgs<int> args)
        {
            // Senders are compared by reference, so an equal but distinct list counts as a
            // different sender.
            if (_sender != sender) return false;

            if (_eventArgs.Change != args.Change) return false;
            if (_eventArgs.NewIndex != args.NewIndex) return false;
            if (_eventArgs.OldIndex != args.OldIndex) return false;

            if (!Equals(args.OldValue, _eventArgs.OldValue)) return false;
            if (!Equals(args.NewValue, _eventArgs.NewValue)) return false;
            return true;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
            data.Add(_eventArgs, nameof(_eventArgs), SerializationType.Unknown);
            data.Add(_sender, nameof(_sender), SerializationType.Unknown);
        }

        /// <summary>
        /// Merges only when both events are Replace on the same sender and at the same index. The
        /// merged args keep the property name and the first old value and take the newest new
        /// value. Example: A→B then B→C at index 1 becomes A→C, so one Undo restores A.
        /// </summary>
        public bool MergeFrom(object sender, Events.IndexedItemsChangedEventArgs<int> args)
        {
            if (sender != _sender) return false;

            if (args.Change == ItemsChanges.Replace && _eventArgs.Change == ItemsChanges.Replace)
            {
                if (args.NewIndex == _eventArgs.NewIndex)
                {
                    _eventArgs = new IndexedItemsChangedEventArgs<int>(
                        propertyName: _eventArgs.PropertyName,
                        newValue: args.NewValue,
                        oldValue: _eventArgs.OldValue,
                        index: _eventArgs.NewIndex);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only Reset is reported as not undoable; every other change kind returns true.
        /// </summary>
        public static bool CanUndo(object sender, ItemsChanges change)
        {
            switch (change)
            {
                case ItemsChanges.Reset:
                    return false;
            }
            return true;
        }
    }
}
