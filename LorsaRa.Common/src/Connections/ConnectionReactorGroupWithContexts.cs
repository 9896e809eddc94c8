/*
 * A connection reactor group that carries an array of string-keyed contexts. Assigning a new array
 * records it through SetValue and passes it to every child that accepts contexts.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.Contexts;
using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
    public class ConnectionReactorGroupWithContexts:ConnectionReactorGroup, IHaveContextsWritable<string>
    {
        private IContext<string>[] _contexts;

        public IContext<string>[] Contexts {
            get { return _contexts; }
            set
            {
                // The check compares references, so assigning the same array after changing its
                // elements does not propagate again.
                if (_contexts == value)
                    return;
                SetContexts(value);
            }
        }

        public override void RegisterEventHandlers()
        {
            base.RegisterEventHandlers();
            // Called after the base registration so that changes in the contexts array are
            // reported under "Contexts".
            RegisterSubChange(true, _contexts, "Contexts");
        }

        protected virtual void SetContexts(IContext<string>[] value)
        {
            SetValue("Contexts", value, _contexts, () => _contexts = value, true);
            foreach (var r in Children)
                if (r is IHaveContextsWritable<string>)
                    (r as IHaveContextsWritable<string>).Contexts = value;
        }
    }
}
