using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class SubProperty : PropertyBase
    {
        #region Data Members

        IProperty _parent;
        IProperty _child;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the class to the specified parent and child.
        /// </summary>
        /// <param name="parent">The parent for the subproperty.</param>
        /// <param name="child">The child for the sub property.</param>
        /// <param name="metadata">Optional metadata for the property. If null, the metadata for the child will be used.</param>
        public SubProperty(IProperty parent, IProperty child, MetadataCollection metadata = null) : base(metadata ?? child.Metadata, CombineName(parent.Name, child.Name), CombinePath(parent.Path, child.Path))
        {
            Set(parent, child);
        }

        #endregion

        /// <summary>
        /// Gets and sets the parent for this sub-property.
        /// </summary>
        /// <exception cref="ArgumentNullException">Attempt to set the parent to null.</exception>
        /// <remarks>
        /// The new parent must not be <see langword="null"/>. The current child is validated again
        /// with <see cref="ValidateChild"/>; if that fails, the previous parent is restored.
        /// Getting the parent cannot throw exception.
        /// </remarks>
        public IProperty Parent
        {
            get => _parent;
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Parent));
                IProperty oldParent = _parent;
                _parent = value;
                // Only an existing child is re-checked; during construction and inside Set the
                // child is null, so this step is skipped.
                var oldChild = Child;
                if (oldChild != null)
                {
                    try
                    {
                        ValidateChild(oldChild);
                    }
                    catch
                    {
                        // Revert the parent value
                        _parent = oldParent;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the child for this sub-property.
        /// </summary>
        /// <remarks>
        /// The new child is validated with <see cref="ValidateChild"/> before it is stored.
        /// </remarks>
        public IProperty Child
        {
            get => _child;
            set
            {
                ValidateChild(value);
                _child = value;
            }
        }

        /// <summary>
        /// Sets the parent and the child atomically.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        public void Set(IProperty parent, IProperty child)
        {
            IProperty oldParent = _parent;
            IProperty oldChild = _child;
            // Clearing the child first stops the Parent setter from re-checking the previous child
            // against the new parent; the new child is checked when Child is assigned below.
            _child = null; // Works around validation problem with parent setting
            try
            {
                Parent = parent;
                Child = child;
            }
            catch
            {
                // Revert both
                _parent = oldParent;
                _child = oldChild;
                throw;
            }
        }

        #region Public Methods 

        /// <inheritdoc cref="IProperty.IsValidOwner"/>
        /// <remarks>
        /// Returns the same <see cref="IProperty.IsValidOwner"/> of the parent (for the same owner), ANDed
        /// with the <see cref="IProperty.IsValidOwner"/> of the child, passing the value obtained by
        /// calling the subproperty of the parent passing the specified owner. 
        /// </remarks>
        public override bool IsValidOwner(object owner)
        {
            // The child is asked about the object the parent yields for this owner, not about the
            // owner itself.
            return Parent.IsValidOwner(owner) && Child.IsValidOwner(Parent[owner]);
        }

        public override bool ShouldUpdateItemPropertyValue(EventArgs e)
        {
            return Child.ShouldUpdateItemPropertyValue(e);
        }

        public override object Clone()
        {
            SubProperty retVal = base.Clone() as SubProperty;
            // Only the child is cloned here; the parent reference comes from the base clone.
            retVal._child = _child.Clone() as IProperty;
            return retVal;
        }

        #endregion

        #region ISerializable

        public void Serialize(ISerializationData data)
        {
            data.Add(_parent, "Parent", SerializationType.Unknown);
            data.Add(_child, "Child", SerializationType.Unknown);
        }

        public class Activator : IObjectActivator
        {
            /// <summary>
            /// The object is fully built in CreateObject, so FillProperties is never needed.
            /// </summary>
            public bool CanFillProperties => false;

            public object CreateObject(IDeserializationData data)
            {
                // The constructor reads the child's metadata and both names before Set runs, so a
                // missing or mistyped "Child" entry fails there rather than in validation.
                return new SubProperty(data.GetPropertyValue("Parent") as IProperty, data.GetPropertyValue("Child") as IProperty);
            }
            
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        /// <summary>
        /// Override to add further checks; an exception thrown here makes the Parent, Child and Set
        /// setters restore their earlier values.
        /// </summary>
        protected virtual void ValidateChild(IProperty child)
        {
            ValidationHelper.ValidateNonNullArgument(child, nameof(Child));
        }

        protected override Type GetOwnerType()
        {
            // The sub-property is applied to the same kind of owner as its parent.
            return Parent.OwnerType;
        }
        protected override Type GetValueType(object owner)
        {
            if (owner == null)
            {
                // With no owner there is no intermediate object, so the child reports its type for
                // a null owner.
                return Child.ValueType(null);
            }
            owner = Parent[owner];
            return Child.ValueType(owner);
        }

        protected override bool GetIsReadOnly(object owner)
        {
            owner = Parent[owner];
            return Child.IsReadOnly(owner);
        }

        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            if (throwExceptionIfNotFound)
            {
                owner = Parent[owner];
                value = Child[owner];
            }
            else
            {
                // Here a missing intermediate object counts as "not found" rather than an error,
                // and both null and missing parent values end here.
                owner = Parent[owner, null];
                if (owner == null)
                {
                    value = null;
                    return false;
                }
                // Passing this as the fallback gives a marker that no real value can equal, so a
                // missing child value is told apart from a stored null.
                value = Child[owner, this];
                if (value == this)
                {
                    value = null;
                    return false;
                }
            }
            return true;
        }

        protected override object GetDefaultValue(object owner)
        {
            owner = Parent[owner];
            return Child.DefaultValue(owner);
        }

        protected override void SetValue(object owner, object value)
        {
            owner = Parent[owner];
            Child[owner] = value;
        }

        static string CombinePath(string parent, string child)
        {
            if (parent == null || child == null)
            {
                // A null path on either side leaves the whole path unknown, so it becomes null
                // rather than a partial string such as "a.".
                return null; // Unable to calculate full path
            }
            return parent + '.' + child;
        }

        static string CombineName(string parent, string child)
        {
            return parent + '.' + child;
        }
    }
}
