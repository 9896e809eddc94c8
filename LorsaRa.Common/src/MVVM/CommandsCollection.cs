/*
 * Exposes a list of relay commands so that each command can also be looked up by its Name as a
 * read-only ICommand property through TypeDescriptor. The ICustomTypeDescriptor methods report the
 * class's own metadata, except that GetProperties returns one Descriptor per command; each
 * Descriptor resolves its value by calling FirstOrDefault on the collection it is given. Every Add
 * overload appends the command and also its execute and canExecute delegates. This keeps a fixed
 * pairing between command index and handler index, which the copying and removing methods depend
 * on.
 */
using LorsaRa.Common.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LorsaRa.Common.MVVM
{
    public sealed class CommandsCollection : IEnumerable<RelayCommandBase>, ICustomTypeDescriptor
    {
        #region CTOR
        public CommandsCollection()
        {
            _commands = new List<RelayCommandBase>();
            _commandHandlers = new List<object>();
        }
        #endregion

        #region Inner class: Descriptor
        /// <summary>
        /// Holds only the command name, so one instance can serve every collection; the value is
        /// looked up anew on the component each time it is read.
        /// </summary>
        private class Descriptor : PropertyDescriptor
        {
            private string _name;

            private static Type _propertyType;
            private static Type _componentType;

            /// <summary>
            /// Shared by all collections and never emptied, so every command name ever described
            /// keeps its descriptor.
            /// </summary>
            private static Dictionary<string, Descriptor> _cache;

            static Descriptor()
            {
                _propertyType = typeof(ICommand);
                _componentType = typeof(CommandsCollection);

                _cache = new Dictionary<string, Descriptor>();
            }

            private Descriptor(string name) : base(name, null)
            {
                _name = name;
            }

            /// <summary>
            /// Returns the cached descriptor for a name or creates one; two collections that each
            /// contain "OK" receive the same Descriptor object.
            /// </summary>
            public static Descriptor Create(string commandName)
            {
                if (_cache.TryGetValue(commandName, out Descriptor descriptor))
                    return descriptor;

                descriptor = new Descriptor(commandName);
                _cache[commandName] = descriptor;
                return descriptor;
            }
            public override Type ComponentType => _componentType;
            public override bool IsReadOnly => true;
            public override Type PropertyType => _propertyType;
            public override bool CanResetValue(object component) => false;
            /// <summary>
            /// Resolves to the first command with that name, or null if the collection no longer
            /// holds one.
            /// </summary>
            public override object GetValue(object component) => (component as CommandsCollection).FirstOrDefault(_name);
            /// <summary>
            /// Reset and Set throw, which matches IsReadOnly being true and CanResetValue being
            /// false.
            /// </summary>
            public override void ResetValue(object component) => throw new NotSupportedException();
            public override void SetValue(object component, object value) => throw new NotSupportedException();
            public override bool ShouldSerializeValue(object component) => false;
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Insertion order matters: a command's index here fixes where its delegates sit in
        /// _commandHandlers.
        /// </summary>
        private List<RelayCommandBase> _commands;
        /// <summary>
        /// Two entries per command: execute at index 2i and canExecute at 2i+1. Every Add, Remove
        /// and Clear keeps these in step with _commands.
        /// </summary>
        private List<object> _commandHandlers;
        /// <summary>
        /// Filled by the first GetProperties call; only Clear sets it back to null.
        /// </summary>
        private PropertyDescriptorCollection _commandDescriptors;
        private static Type _commandsCollectionType = typeof(CommandsCollection);
        #endregion

        #region ICustomTypeDescriptor implementation
        /// <summary>
        /// Attributes, class name, converter, events and editor all come from the
        /// CommandsCollection type itself; only the property list is replaced by command names.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(_commandsCollectionType);
        }
        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(_commandsCollectionType);
        }
        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }
        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(_commandsCollectionType);
        }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(_commandsCollectionType);
        }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(_commandsCollectionType);
        }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(_commandsCollectionType, editorBaseType);
        }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(_commandsCollectionType, attributes);
        }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            // The filterless form forwards with a null attribute filter.
            return (this as ICustomTypeDescriptor).GetEvents(null);
        }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; the same command-name properties are returned
            // either way.
            return (this as ICustomTypeDescriptor).GetProperties();
        }
        /// <summary>
        /// Builds one descriptor per command, in list order, on the first call and reuses that
        /// collection afterwards. Example: with commands OK and Cancel, TypeDescriptor sees
        /// properties "OK" and "Cancel" of type ICommand, and reading "OK" calls
        /// FirstOrDefault("OK").
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            if (_commandDescriptors == null)
            {
                PropertyDescriptor[] descriptors = new PropertyDescriptor[_commands.Count];
                int i = 0;
                foreach (var command in _commands)
                    descriptors[i++] = Descriptor.Create(command.Name);
                _commandDescriptors = new PropertyDescriptorCollection(descriptors);
            }
            return _commandDescriptors;
        }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returns the collection itself, which is the component that Descriptor.GetValue
            // expects.
            return this;
        }
        #endregion

        #region IEnumerable<RelayCommand> implementation
        public IEnumerator<RelayCommandBase> GetEnumerator() => _commands.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _commands.GetEnumerator();

        #endregion

        #region Properties
        public int Count => _commands.Count;
        public RelayCommandBase this[int index] => _commands[index];
        #endregion

        #region Methods
        /// <summary>
        /// Appends the command, then execute, then canExecute, in that order, to keep the 2i / 2i+1
        /// pairing. Returns the new command.
        /// </summary>
        public RelayCommand Add(Action execute, Func<bool> canExecute, string name, string text, string description = null)
        {
            RelayCommand command = new RelayCommand(execute, canExecute, text, name, description);
            _commands.Add(command);
            _commandHandlers.Add(execute);
            _commandHandlers.Add(canExecute);
            return command;
        }
        /// <summary>
        /// Same as the Action overload, but execute returns a Task.
        /// </summary>
        public RelayCommand Add(Func<Task> execute, Func<bool> canExecute, string name, string text, string description = null)
        {
            RelayCommand command = new RelayCommand(execute, canExecute, text, name, description);
            _commands.Add(command);
            _commandHandlers.Add(execute);
            _commandHandlers.Add(canExecute);
            return command;
        }
        /// <summary>
        /// Parameterised form: execute takes a T and canExecute is a Predicate&lt;T&gt;.
        /// </summary>
        public RelayCommand<T> Add<T>(Action<T> execute, Predicate<T> canExecute, string name, string text, string description = null)
        {
            RelayCommand<T> command = new RelayCommand<T>(execute, canExecute, text, name, description);
            _commands.Add(command);
            _commandHandlers.Add(execute);
            _commandHandlers.Add(canExecute);
            return command;
        }
        public RelayCommand<T> Add<T>(Func<T, Task> execute, Predicate<T> canExecute, string name, string text, string description = null)
        {
            RelayCommand<T> command = new RelayCommand<T>(execute, canExecute, text, name, description);
            _commands.Add(command);
            _commandHandlers.Add(execute);
            _commandHandlers.Add(canExecute);
            return command;
        }
        /// <summary>
        /// Copies only the first command in the other collection whose Name matches, along with its
        /// delegates at 2i and 2i+1. The command object is shared, not cloned. If nothing matches,
        /// it adds nothing and returns null.
        /// </summary>
        public RelayCommandBase Add(CommandsCollection collection, string commandName)
        {
            for (int i = 0; i < collection._commands.Count; i++)
            {
                var command = collection._commands[i];
                if (command.Name == commandName)
                {
                    _commands.Add(command);
                    _commandHandlers.Add(collection._commandHandlers[i * 2]);
                    _commandHandlers.Add(collection._commandHandlers[i * 2 + 1]);
                    return command;
                }
            }
            return null;
        }
        /// <summary>
        /// Appends every command of the other collection in order, each with its delegate pair.
        /// </summary>
        public void Add(CommandsCollection collection)
        {
            for (int i = 0; i < collection._commands.Count; i++)
            {
                _commands.Add(collection._commands[i]);
                _commandHandlers.Add(collection._commandHandlers[i * 2]);
                _commandHandlers.Add(collection._commandHandlers[i * 2 + 1]);
            }
        }
        /// <summary>
        /// Removes only the first command with the name. Both removals use index 2i because the
        /// first one shifts canExecute down into that slot. Example: handlers [Ae, Ac, Be, Bc] and
        /// removing B (i = 1) gives [Ae, Ac, Bc], then [Ae, Ac].
        /// </summary>
        public bool Remove(string commandName)
        {
            for (int i = 0; i < _commands.Count; i++)
            {
                if (_commands[i].Name == commandName)
                {
                    _commands.RemoveAt(i);
                    _commandHandlers.RemoveAt(i * 2);
                    _commandHandlers.RemoveAt(i * 2);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Linear scan using ordinal string equality; the earliest match wins when names repeat,
        /// and null is returned when none match.
        /// </summary>
        public RelayCommandBase FirstOrDefault(string commandName)
        {
            for (int i = 0; i < _commands.Count; i++)
            {
                if (_commands[i].Name == commandName)
                    return _commands[i];
            }
            return null;
        }
        /// <summary>
        /// Also drops the cached descriptors, so the next GetProperties call rebuilds them from the
        /// current list.
        /// </summary>
        public void Clear()
        {
            _commands.Clear();
            _commandHandlers.Clear();
            _commandDescriptors = null;
        }
        public bool Contains(RelayCommandBase relayCommand)
        {
            return _commands.Contains(relayCommand);
        }
        /// <summary>
        /// Raises the event only on commands whose HandlesCanExecute is true.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            foreach (var command in _commands)
            {
                if (command.HandlesCanExecute)
                    command.FireCanExecuteChanged();
            }
        }
        #endregion
    }
}
