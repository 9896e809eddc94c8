using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Specifications
{
    /// <summary>
    /// Defines generic group of specification areas.
    /// </summary>
    public class SpecificationAreasGroup<T> : SpecificationAreasBase,
        IChildrenWritable<T>,
        ISerializable
    {
        /// <summary>
        /// Holds the array passed to the constructor, not a copy, so changes through the caller's
        /// reference appear here. A clone made through SpecificationAreasBase.Clone shares this
        /// same array.
        /// </summary>
        private T[] _children = null;

        #region IChildren<T> IMPLEMENTATION
        /// <summary>
        /// Returns true if this instance contains child specifications in <see cref="Children"/>.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return _children.Length != 0;
            }
        }
        #endregion

        #region HELPERS
        /// <summary>
        /// Returns children.
        /// </summary>
        public IList<T> Children
        {
            get
            {
                // The array is exposed as IList<T>. Elements can be replaced, which writes into
                // the shared array, but Add and Remove throw NotSupportedException because arrays
                // have a fixed size.
                return _children;
            }
        }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="children">Child specifications.</param>
        public SpecificationAreasGroup(T[] children)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(children, nameof(children));

            //Set children.
            _children = children;
        }
        #endregion

        /// <summary>
        /// Jump when IChildren used with linq.
        /// </summary>
        IEnumerable<T> IChildren<T>.Children
        {
            get
            {
                return _children;
            }
        }

        #region ISerializable IMPLEMENTATION
        /// <summary>
        /// See <see cref="ISerializable.Serialize(ISerializationData)"/>.
        /// </summary>
        /// <param name="data">See <see cref="ISerializable.Serialize(ISerializationData)"/>.</param>
        public void Serialize(ISerializationData data)
        {
            // Written under the name "Children", which Activator.CreateObject reads back; both
            // must use the same name.
            data.AddArray(_children, nameof(Children), false);
        }

        /// <summary>
        /// Defines activator for this specificatio group.
        /// </summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// Returns false, children are set through constructor.
            /// </summary>
            public bool CanFillProperties => false;

            /// <summary>
            /// Activator.
            /// </summary>
            /// <param name="data">Data / constructor parameters.</param>
            /// <returns>Created specification area.</returns>
            public virtual object CreateObject(IDeserializationData data)
            {
                // A stored value that is not a T[] reaches the constructor as null through the as
                // cast.
                return new SpecificationAreasGroup<T>
                    (data.GetPropertyValue(nameof(Children)) as T[]);
            }

            /// <summary>
            /// Not supported, see <see cref="CanFillProperties"/>.
            /// </summary>
            /// <param name="data">Data containing parameters.</param>
            /// <param name="item">Item to fill.</param>
            public void FillProperties(IDeserializationData data, object item) { throw new NotSupportedException(); }
        }
        #endregion
    }
}
