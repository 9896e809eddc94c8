/*
 * Event arguments that wrap a child's event so a parent can raise it as one of its own. The
 * child's property name is prefixed with the parent's property name. The combined name is built on
 * first read and cached. Set replaces all fields and clears the cache, so the nested Pool can
 * reuse objects.
 */
using System;
using System.ComponentModel;

namespace LorsaRa.Common.Events
{
    public class SubPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        private object _sender;
        private System.EventArgs _arguments;
        private string _parentPropertyName;
        private string _propertyName;
        /// <summary>
        /// The base receives an empty name because PropertyName is overridden and computed from the
        /// parent name and arguments.
        /// </summary>
        public SubPropertyChangedEventArgs(string propertyName, object sender, System.EventArgs arguments)
            : base(string.Empty)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");
            _sender = sender;
            _arguments = arguments;
            _parentPropertyName = propertyName;
        }

        public object Sender { get { return _sender; } }
        public System.EventArgs Arguments { get { return _arguments; } }
        public bool HasPropertyArguments { get { return _arguments is System.ComponentModel.PropertyChangedEventArgs; } }
        public System.ComponentModel.PropertyChangedEventArgs PropertyArguments
        {
            get { return _arguments as System.ComponentModel.PropertyChangedEventArgs; }
        }

        public string ParentPropertyName { get { return _parentPropertyName; } }
        /// <summary>
        /// Built once and cached until Set clears it.
        /// </summary>
        public override string PropertyName { get {
            if (_propertyName == null)
                _propertyName = GetPropertyName(ParentPropertyName, _arguments);
            return _propertyName;
        } }

        /// <summary>
        /// Example: parent "Address" with child arguments named "City" gives "Address.City".
        /// Arguments of another EventArgs type give "Address.", and null arguments throw.
        /// </summary>
        protected static string GetPropertyName(string propertyName, System.EventArgs arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            var pc = arguments as System.ComponentModel.PropertyChangedEventArgs;
            if (pc != null)
                return propertyName + "." + pc.PropertyName;
            return propertyName + '.';
        }

        public void Set(string parentPropertyName, object sender, System.EventArgs e)
        {
            _parentPropertyName = parentPropertyName;
            _sender = sender;
            _arguments = e;
            _propertyName = null;
        }

        /// <summary>
        /// Stack of reusable instances: Rent takes the most recently recycled one, or builds a new
        /// one when the stack is empty.
        /// </summary>
        public class Pool
        {
            private System.Collections.Generic.List<SubPropertyChangedEventArgs> _pool = new System.Collections.Generic.List<SubPropertyChangedEventArgs>();

            public SubPropertyChangedEventArgs Rent(string parentPropertyName, object sender, System.EventArgs args)
            {
                if (_pool.Count > 0)
                {
                    var result = _pool[_pool.Count - 1];
                    _pool.RemoveAt(_pool.Count - 1);
                    result.Set(parentPropertyName, sender, args);
                    return result;
                }
                return new SubPropertyChangedEventArgs(parentPropertyName, sender, args);
            }
            public void Recycle(SubPropertyChangedEventArgs args)
            {
                // References are cleared before pooling, so a pooled object does not keep the
                // sender or arguments alive. Reading PropertyName on it then throws.
                args.Set(null, null, null);
                _pool.Add(args);
            }
        }
    }
}
