/*
 * Wraps two caller-supplied delegates as an undoable action, so arbitrary code can take part in an
 * undo history; Undo and Redo return whatever the delegates return.
 */
using LorsaRa.Common.XML;
using System;
namespace LorsaRa.Common.Actions
{
    public class DelegateAction : IAction, ISerializable
    {
        private string _name;
        private Func<bool> _undo;
        private Func<bool> _redo;
        public DelegateAction(string name, Func<bool> undo, Func<bool> redo)
        {
            ValidationHelper.ValidateNonNullArgument(undo, nameof(undo));
            ValidationHelper.ValidateNonNullArgument(redo, nameof(redo));

            _name = name;
            _undo = undo;
            _redo = redo;
        }

        #region --IAction-- 

        public string Name => _name;

        public bool Undo()
        {
            return _undo();
        }

        public bool Redo()
        {
            return _redo();
        }

        /// <summary>
        /// Always false, so Transaction.Add never drops this action as a repeat of the previous
        /// one.
        /// </summary>
        public bool Equals(IAction otherAction)
        {
            return false;
        }

        #endregion --IAction-- 

        /// <summary>
        /// Only the name is written; the delegates are not serialized.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
        }
    }
}
