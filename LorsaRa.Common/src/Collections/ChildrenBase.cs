using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Base class for <see cref="IChildren{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ChildrenBase<T> : Events.NotifyPropertyChange, IChildren<T>, System.IFormattable
    {
        /// <summary>
        /// Derived classes supply the collection through ChildrenInternal, and both this property
        /// and Children read it on every call.
        /// </summary>
        public bool HasChildren
        {
            get { return !ChildrenInternal.IsNullOrEmpty(); }
        }

        public IEnumerable<T> Children
        {
            get { return ChildrenInternal; }
        }

        /// <summary>
        /// Returns the <see cref="Children"/> collection.
        /// </summary>
        protected abstract IEnumerable<T> ChildrenInternal { get; }

        /// <summary>
        /// Returns string representation of the <see cref="Children"/> collection.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            // Formatting is handed to ToText on the children. The parameterless ToString passes
            // null for both the format and the provider.
            return Children.ToText(format, formatProvider);
        }

        /// <summary>
        /// Returns debug friendly string representation of the <see cref="Children"/> collection.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(null, null);
        }
    }
}
