/*
 * Wraps an existing context with an enabled flag that raises a property-change notification when
 * it flips, while Id and Name pass straight through to the wrapped context. Serialize writes the
 * wrapped context and the flag under the property names "Context" and "IsEnabled". The nested
 * Activator reads those same names back to rebuild the wrapper in one step, so renaming a property
 * on only one side stops restoring from working.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Contexts
{
    public class EnableableContext<T> : NotifyPropertyChange, IEnableableContext<T>, ISerializable
    {
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new EnableableContext<T>(
                    (IContext<T>)data.GetPropertyValue("Context"),
                    (bool)data.GetPropertyValue("IsEnabled"));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        IContext<T> _context;
        bool _isEnabled;

        public EnableableContext(IContext<T> context, bool isEnabled = true)
        {
            ValidationHelper.ValidateNonNullArgument(context, nameof(context));
            _context = context;
            _isEnabled = isEnabled;
        }

        public IContext<T> Context
        {
            get { return _context; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The setter call is skipped when the value is unchanged, so a no-op assignment
                // fires no notification.
                if (_isEnabled != value)
                    this.SetValue(nameof(IsEnabled), value, ref _isEnabled, false);
            }
        }

        #region IContext<T>

        public T Id
        {
            get { return _context.Id; }
        }

        public string Name
        {
            get { return _context.Name; }
        }
        #endregion

        public override string ToString()
        {
            // Prefixes the wrapped context's text with '+' when enabled and '-' when not. For
            // example, a disabled context named Sales gives "- Sales".
            return $"{(IsEnabled ? '+' : '-')} {_context}";
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_context, "Context", SerializationType.Unknown);
            data.AddValueType(_isEnabled, "IsEnabled");
        }

        public bool Equals(IId<T> other)
        {
            if (other == null)
                return false;

            if (object.ReferenceEquals(this, other))
                return true;

            // Equality depends on Id alone, so two wrappers with the same Id are equal even when
            // their IsEnabled flags differ. GetHashCode matches this by hashing only Id.
            return EqualityComparer<T>.Default.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IId<T>);
        }

        public override int GetHashCode()
        {
            if (Id == null)
                return 0;

            return Id.GetHashCode();
        }
    }
}
