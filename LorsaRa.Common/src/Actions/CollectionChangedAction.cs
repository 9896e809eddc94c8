/*
 * Records one change to a list, described by a NotifyCollectionChangedEventArgs, so it can be
 * undone and redone. The constructor keeps the sender and the event args. Undo applies the inverse
 * of the recorded change to the sender cast as IList, and Redo applies the change again. Both
 * return false instead of acting for Reset, or for a Move when the list cannot move items. Equals
 * detects a repeat of the same event, and MergeFrom folds consecutive replacements at one index
 * into a single step. Serialize writes three named values that the nested Activator reads back
 * through the public constructor.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
namespace LorsaRa.Common.Actions
{
    [DebuggerDisplay("{_eventArgs.Action}")]
    public class CollectionChangedAction : IAction, ISerializable
    {
        /// <summary>
        /// The keys read here match the ones Serialize writes. Because the object is built through
        /// the public constructor, a stored Reset change is rejected here as well.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new CollectionChangedAction(
                    name: data.GetPropertyValue<string>(nameof(Name)),
                    sender: data.GetPropertyValue(nameof(_sender)),
                    eventArgs: data.GetPropertyValue<NotifyCollectionChangedEventArgs>(nameof(_eventArgs))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private NotifyCollectionChangedEventArgs _eventArgs;
        private object _sender;
        private string _name;

        public CollectionChangedAction(string name, object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            ValidationHelper.ValidateNonNullArgument(eventArgs, nameof(eventArgs));
            // A Reset carries no items or indices to restore, so it is refused at construction.
            if (eventArgs.Action == NotifyCollectionChangedAction.Reset) throw new ArgumentException("Reset action is not supported.", nameof(eventArgs));
            _sender = sender;
            _eventArgs = eventArgs;
            _name = name;
        }

        #region --IAction-- 

        public string Name => _name;
        public object Sender => _sender;

        /// <summary>
        /// Each branch uses only the first item, so one action stands for a single-item change.
        /// Example: an Add of X at index 3 is undone by RemoveAt(3) if the list still has more than
        /// 3 items; otherwise the method returns false and leaves the list alone.
        /// </summary>
        public bool Undo()
        {
            var value = _sender as IList;
            switch (_eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (value.Count <= _eventArgs.NewStartingIndex) return false;
                    value.RemoveAt(_eventArgs.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Only an IMoveItemList can move items. The undo moves the item from
                    // NewStartingIndex back to OldStartingIndex.
                    if (!(value is IMoveItemList)) return false;
                    (value as IMoveItemList).Move(_eventArgs.NewStartingIndex, _eventArgs.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Insert accepts an index equal to Count, so only indices past the end are
                    // rejected. With Count 4, index 4 re-inserts at the end but index 5 fails.
                    if (_eventArgs.OldStartingIndex > value.Count) return false;
                    value.Insert(_eventArgs.OldStartingIndex, _eventArgs.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        if (value.Count <= _eventArgs.NewStartingIndex) return false;

                        value[_eventArgs.NewStartingIndex] = _eventArgs.OldItems[0];
                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                default:
                    return false;
            }
            return true;
        }

        public bool Redo()
        {
            var value = _sender as IList;
            switch (_eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    value.Insert(_eventArgs.NewStartingIndex, _eventArgs.NewItems[0]);
                    break;

                case NotifyCollectionChangedAction.Move:
                    if (!(value is IMoveItemList)) return false;
                    (value as IMoveItemList).Move(_eventArgs.OldStartingIndex, _eventArgs.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    value.RemoveAt(_eventArgs.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    value[_eventArgs.NewStartingIndex] = _eventArgs.NewItems[0];
                    break;

                case NotifyCollectionChangedAction.Reset:
                default:
                    return false;
            }
            return true;
        }

        public bool Equals(IAction otherAction)
        {
            // When otherAction is not a CollectionChangedAction, both arguments become null. Since
            // _sender is never null after construction, the sender check returns false first and
            // args is never dereferenced.
            return Equals((otherAction as CollectionChangedAction)?._sender, (otherAction as CollectionChangedAction)?._eventArgs);
        }

        #endregion --IAction-- 

        public bool Equals(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (_sender != sender) return false;

            if (_eventArgs.Action != args.Action) return false;
            if (_eventArgs.NewStartingIndex != args.NewStartingIndex) return false;
            if (_eventArgs.OldStartingIndex != args.OldStartingIndex) return false;

            // Because == binds tighter than !=, this compares the two null tests, so it fails when
            // exactly one side has a NewItems list.
            if (_eventArgs.NewItems == null != (args.NewItems == null)) return false;
            if (_eventArgs.OldItems == null != (args.OldItems == null)) return false;

            if (_eventArgs.NewItems != null)
            {
                if (!Collections.Helper.AreEqual(_eventArgs.NewItems, args.NewItems, EqualityComparer<object>.Default.Equals)) return false;
            }

            if (_eventArgs.OldItems != null)
            {
                if (!Collections.Helper.AreEqual(_eventArgs.OldItems, args.OldItems, EqualityComparer<object>.Default.Equals)) return false;
            }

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
        /// result keeps the original old item and takes the newest new item. Example: A→B then B→C
        /// at index 2 becomes A→C, so one Undo restores A.
        /// </summary>
        public bool MergeFrom(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (sender != _sender) return false;

            if (args.Action == NotifyCollectionChangedAction.Replace && _eventArgs.Action == NotifyCollectionChangedAction.Replace)
            {
                if (args.NewStartingIndex == _eventArgs.NewStartingIndex)
                {
                    _eventArgs = new NotifyCollectionChangedEventArgs(action: NotifyCollectionChangedAction.Replace,
                                                                      newItem: args.NewItems[0],
                                                                      oldItem: _eventArgs.OldItems[0],
                                                                      index: _eventArgs.NewStartingIndex);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only Reset is reported as not undoable; every other change kind returns true.
        /// </summary>
        public static bool CanUndo(object sender, NotifyCollectionChangedAction action)
        {
            switch (action)
            {
                case NotifyCollectionChangedAction.Reset:
                    return false;
            }
            return true;
        }
    }
}
