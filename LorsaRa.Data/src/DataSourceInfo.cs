/*
 * Describes a data source by multi-culture name, description and version, with the version
 * defaulting to 1.0 and never allowed to be null.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.PropertyDefinitions;
    using System;

    public class DataSourceInfo : ItemWithNameDescription<DataSourceInfo>
    {
        private Version _version = new Version(1, 0);

        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                // A null version is rejected, so readers of Version can rely on a value being
                // there.
                ValidationHelper.ValidateNonNullArgument(value, "Version");
                _version = value;
            }
        }

        public DataSourceInfo Clone()
        {
            // The base Clone result is narrowed to DataSourceInfo; through Item<T>.DoClone the
            // copy gets a new Id.
            return base.Clone() as DataSourceInfo;
        }
    }
}
