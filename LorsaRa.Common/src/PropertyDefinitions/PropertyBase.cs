/*
 * Base implementation of IProperty holding metadata, name and path. Its public members delegate to
 * protected abstract hooks that subclasses implement. Reads go through either the defaulting
 * indexer, which asks the hook not to throw, or the single-argument indexer, which asks it to
 * throw. Writes check IsReadOnly before calling SetValue. Id, which ToString returns, is built
 * from the owner type name and Name.
 */
using System;

using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    public abstract class PropertyBase : IdBase<string>, IProperty
    {
        private MetadataCollection _metadata;

        public PropertyBase(MetadataCollection metadata, string nameAndPath)
        {
            ValidationHelper.ValidateNonNullArgument(metadata, nameof(metadata));
            // Name and path are the same string here, so both are required to be non-empty.
            ValidationHelper.ValidateNonNullOrEmptyArgument(nameAndPath, nameof(nameAndPath));
            _metadata = metadata;
            this.Name = nameAndPath;
            this.Path = nameAndPath;
        }

        public PropertyBase(MetadataCollection metadata, string name, string path)
        {
            ValidationHelper.ValidateNonNullArgument(metadata, nameof(metadata));
            // Only the name is checked, so path may be null, as Owner passes.
            ValidationHelper.ValidateNonNullOrEmptyArgument(name, nameof(Name));
            _metadata = metadata;
            this.Name = name;
            this.Path = path;
        }

        #region IProperty

        public string Name { get; private set; }
        public string Path { get; private set; }

        public Type OwnerType { get { return GetOwnerType(); } }

        /// <exception cref="ArgumentNullException">
        /// It is <see langword="null"/>.
        /// </exception>
        public MetadataCollection Metadata
        {
            get { return _metadata; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(value));
                _metadata = value;
            }
        }

        public object this[object owner, object defaultValue]
        {
            get
            {
                // Returns defaultValue when the hook reports failure. Whether exceptions are
                // swallowed depends on the subclass; PropertyWithDescriptorBase returns false for
                // any exception.
                if (GetValue(owner, out var result, false))
                    return result;
                else
                    return defaultValue;
            }
        }

        public object this[object owner]
        {
            get
            {
                // The return value is ignored, because with the flag set a failed read is expected
                // to throw from the hook.
                GetValue(owner, out var result, true);
                return result;
            }
            set
            {
                // The read-only check runs first, so SetValue is never reached for a read-only
                // owner.
                if (IsReadOnly(owner))
                    throw new NotSupportedException(this + " is read only.");
                SetValue(owner, value);
            }
        }

        /// <summary>
        /// Type.IsInstanceOfType returns false for null, so a null owner is invalid unless a
        /// subclass overrides this.
        /// </summary>
        public virtual bool IsValidOwner(object owner) => OwnerType.IsInstanceOfType(owner);

        public Type ValueType(object owner) => GetValueType(owner);

        public bool IsReadOnly(object owner) => GetIsReadOnly(owner);

        public object DefaultValue(object owner) => GetDefaultValue(owner);

        #endregion

        #region IProperty (non-interface)

        protected abstract Type GetOwnerType();
        protected abstract Type GetValueType(object owner);
        protected abstract bool GetIsReadOnly(object owner);
        protected abstract bool GetValue(object owner, out object value, bool throwExceptionIfNotFound);
        protected abstract object GetDefaultValue(object owner);
        protected abstract void SetValue(object owner, object value);

        #endregion

        #region base

        public override string ToString() => this.Id;

        /// <returns>
        /// A <see cref="PropertyBase"/> (maybe "detached" according to <see cref="Metadata"/>)
        /// </returns>
        public virtual object Clone()
        {
            // MemberwiseClone shares all fields. The metadata is replaced by a copy so later
            // metadata edits on the clone do not reach the original.
            var result = MemberwiseClone() as PropertyBase;
            if (_metadata != null)
                result._metadata = this.Metadata.Clone();
            return result;
        }

        #endregion

        public virtual bool ShouldUpdateItemPropertyValue(EventArgs e) => false;

        #region ...

        /// <summary>
        /// Example: OwnerType System.Drawing.Point and Name "X" give "Point.X". Owner gives
        /// "Object.Owner".
        /// </summary>
        protected override string GetId() => string.Format("{0}.{1}", OwnerType.Name, Name);

        #endregion
    }
}
