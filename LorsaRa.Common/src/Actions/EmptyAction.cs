/*
 * Stands in for a step in which nothing changed: Undo and Redo do nothing and report success. The
 * nested Activator restores it from the single name that Serialize writes.
 */
using LorsaRa.Common.XML;
using System;
namespace LorsaRa.Common.Actions
{
    /// <summary>
    /// This action is only intended to mark and empty action where no action was performed
    /// </summary>
    public class EmptyAction : IAction, ISerializable
    {
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new EmptyAction(
                    name: data.GetPropertyValue<string>(nameof(Name))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private string _name;

        public EmptyAction(string name)
        {
            _name = name;
        }

        #region --IAction-- 
        public string Name => _name;

        /// <summary>
        /// Returning true keeps a Transaction that contains this action from reporting failure.
        /// </summary>
        public bool Undo()
        {
            return true;
        }

        public bool Redo()
        {
            return true;
        }

        /// <summary>
        /// Any two EmptyAction instances are equal regardless of name, so Transaction.Add keeps
        /// only the first of consecutive empty actions.
        /// </summary>
        public bool Equals(IAction otherAction)
        {
            return otherAction is EmptyAction;
        }

        #endregion --IAction-- 

        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
        }
    }
}
