/*
 * Groups actions into one undoable step. Undo runs the stored actions from last to first and Redo
 * from first to last, so each action sees the state its neighbours left. Add skips an action that
 * equals the last one stored. The nested Activator rebuilds a transaction from the name and action
 * list that Serialize writes.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace LorsaRa.Common.Actions
{
    [DebuggerDisplay("{_name} : Count = {ActionsCount}")]
    public class Transaction : IAction, ISerializable
    {
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new Transaction(
                    name: data.GetPropertyValue<string>(nameof(Name)),
                    actions: data.GetPropertyValue<List<IAction>>(nameof(_actions))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private string _name;
        private List<IAction> _actions;

        /// <summary>
        /// Keeps the given list itself rather than a copy; the Activator uses this constructor to
        /// restore a deserialized list.
        /// </summary>
        private Transaction(string name, List<IAction> actions)
        {
            _name = name;
            _actions = actions;
        }
        public Transaction(string name)
        {
            _name = name;
            _actions = new List<IAction>();
        }

        #region --IAction-- 

        public string Name => _name;

        /// <summary>
        /// An empty transaction reports failure. After one action fails, every remaining action is
        /// still attempted, and the result is false if any of them returned false. Example: with A,
        /// B and C stored, Undo runs C, then B, then A.
        /// </summary>
        public bool Undo()
        {
            if (_actions.Count == 0) return false;
            var result = true;
            for (var i = _actions.Count - 1; i >= 0; i--)
            {
                if (!_actions[i].Undo()) result = false;
            }
            return result;
        }

        public bool Redo()
        {
            if (_actions.Count == 0) return false;
            var result = true;
            foreach (var action in _actions)
            {
                if (!action.Redo()) result = false;
            }
            return result;
        }

        /// <summary>
        /// Equal only when both transactions hold the same number of actions and these are pairwise
        /// equal in the same order.
        /// </summary>
        public bool Equals(IAction otherAction)
        {
            var transaction = otherAction as Transaction;
            if (transaction == null) return false;

            if (ActionsCount != transaction.ActionsCount) return false;
            for (var i = 0; i < _actions.Count; i++)
            {
                if (!_actions[i].Equals(transaction._actions[i])) return false;
            }
            return true;
        }

        #endregion --IAction-- 

        public void Insert(int index, IAction action)
        {
            _actions.Insert(index, action);
        }

        /// <summary>
        /// Consecutive duplicates, as judged by the last action's Equals, are dropped; Insert does
        /// no such check.
        /// </summary>
        public void Add(IAction action)
        {
            if (_actions.Count == 0)
            {
                _actions.Add(action);
                return;
            }

            if (!_actions.Last().Equals(action))
            {
                _actions.Add(action);
            }
        }

        /// <summary>
        /// Offset 0 is the last action; with three actions, offset 1 reads index 1. Returns null
        /// when the offset reaches past the first action or when the action found is not a T.
        /// </summary>
        internal T GetActionFromTheEnd<T>(int offset = 0) where T : class, IAction
        {
            if (offset >= _actions.Count) return null;
            return _actions[_actions.Count - offset - 1] as T;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
            data.Add(_actions, nameof(_actions), SerializationType.Unknown);
        }

        public int ActionsCount => _actions.Count;
    }
}
