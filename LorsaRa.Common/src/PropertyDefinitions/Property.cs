/*
 * Abstract PropertyBase that stores its owner type explicitly and reports it through GetOwnerType.
 * That type feeds the base class's IsValidOwner and Id. The OwnerType setter rejects null, so
 * every constructor validates the type it receives. The two-argument constructor uses the name as
 * the path and creates fresh metadata.
 */
using System;

namespace LorsaRa.Common.PropertyDefinitions
{
    public abstract class Property : PropertyBase
    {
        private Type _ownerType;

        /// <summary>
        /// base(metadata, name) uses name as both the name and the path.
        /// </summary>
        public Property(string name, Type ownerType, MetadataCollection metadata)
            : base(metadata, name)
        {
            this.OwnerType = ownerType;
        }

        public Property(string name, string path, Type ownerType, MetadataCollection metadata)
            : base(metadata, name, path)
        {
            this.OwnerType = ownerType;
        }

        public Property(string name, Type ownerType)
            : base(new MetadataCollection(), name, name)
        {
            this.OwnerType = ownerType;
        }

        #region PropertyBase

        protected override Type GetOwnerType()
        {
            // Read by PropertyBase.OwnerType, which drives IsValidOwner and the Id
            // "TypeName.Name".
            return _ownerType;
        }

        #endregion

        #region ...

        /// <exception cref="ArgumentNullException">
        /// It is <see langword="null"/>.
        /// </exception>
        public Type OwnerType
        {
            get { return _ownerType; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(OwnerType));
                _ownerType = value;
            }
        }

        #endregion
    }
}
